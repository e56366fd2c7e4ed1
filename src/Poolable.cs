/*
 * Per-instance ownership record for pooled objects: TakenBy and ReturnedBy track who holds the
 * object and log misuse, such as a double take or a return by someone other than the owner,
 * without stopping it. Both are virtual so derived components can add their own reset logic.
 */
using UnityEngine;

public class Poolable : MonoBehaviour
{
	public object owner { get; private set; }
	public int initialPoolSize;

	/// <summary>
	/// Set by PoolManager when the instance is built; TakenBy reads its scale.
	/// </summary>
	internal GameObject prefab;

	//
	// Allow pooling the object by overriding these functions
	//

	public virtual void TakenBy(object newOwner)
	{
		if (taken)
		{
			// Logged only; the new owner still replaces the old one.
			Debug.LogError("Pool: " + name + " taken by " + newOwner + " while still owned by " + owner);
		}

		if (newOwner == null)
		{
			Debug.LogError("Pool: " + name + " taken by owner who is null");
		}
		owner = newOwner;
		taken = true;
		// Restores the prefab's scale, undoing any scaling done during the previous use.
		gameObject.transform.localScale = prefab.transform.localScale;
	}

	public virtual void ReturnedBy(object returningOwner)
	{
		if (!taken)
		{
			Debug.LogError("Pool: " + name + " returned by " + returningOwner + " but it was not even taken!");
		}
		// A mismatch is logged but ownership is still cleared.
		if (!IsOwner(returningOwner))
		{
			Debug.LogError("Pool: " + name + " returned by " + returningOwner + " but it was owned by " + owner);
		}

		owner = null;
		taken = false;
	}

	public virtual void ChangeOwner(object newOwner)
	{
		owner = newOwner;
	}

	public bool IsOwner(object possibleOwner)
	{
		// Both operands are typed object, so this compares references.
		return (possibleOwner == owner);
	}

	private bool taken;

	public bool IsTaken()
	{
		return taken;
	}
}
