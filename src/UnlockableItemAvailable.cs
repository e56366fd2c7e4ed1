using JetBrains.Annotations;
using UnityEngine;

// A "new" badge on a menu button: shown while the progress holds a newly affordable item of its kind.
public class UnlockableItemAvailable : MonoBehaviour
{
	public enum ItemType
	{
		Birds,
		Levels
	}

	public ItemType itemType;
	public GameObject badge;

	[UsedImplicitly]
	private void Update()
	{
		bool available = SingletonManager.Progress.IsNewItemAvailable(itemType);
		if (badge.activeSelf != available)
			badge.SetActive(available);
	}
}
