/*
 * Coins count into one group per owner: each RegisterToGroup under the same owner enlarges its
 * group, each collection counts toward it, and the last raises CoinGroupCollected with the group
 * size.
 */
using System.Collections.Generic;
using State;

// A coin. The coins one segment places form a group; collecting every coin of a group raises CoinGroupCollected.
public class CoinCollectible : GenericCollectible
{
	private class Group
	{
		public int size;
		public int collected;
	}

	private static readonly Dictionary<object, Group> openGroups = new Dictionary<object, Group>();
	private Group group;

	public override Type CollectibleType
	{
		get { return Type.Coin; }
	}

	public void RegisterToGroup()
	{
		if (!openGroups.TryGetValue(owner, out group))
		{
			group = new Group();
			openGroups[owner] = group;
		}
		group.size++;
	}

	public override void Collected()
	{
		SingletonManager.StateManager.TriggerEvent(GameEventType.CollectCoin);
		SingletonManager.StateManager.GoalManager.TrackCollection(Type.Coin);
		if (group != null && ++group.collected == group.size)
		{
			// Three registered coins raise the event with 3 on the third collection; removing the
			// group lets the owner's next coins start a new one.
			openGroups.Remove(owner);
			SingletonManager.StateManager.TriggerEvent(new ValueEvent<int>(GameEventType.CoinGroupCollected, group.size));
		}
		group = null;
	}

	public override void ReturnedBy(object returningOwner)
	{
		Group open;
		// Removes the owner's open group only if it is this coin's own, so coins registered later
		// under that owner start a new group.
		if (group != null && openGroups.TryGetValue(returningOwner, out open) && open == group)
		{
			openGroups.Remove(returningOwner);
		}
		group = null;
		base.ReturnedBy(returningOwner);
	}
}
