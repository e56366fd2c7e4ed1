using UnityEngine;

// The large dialog frame; its contents come from a prefab, its title from whoever opens it.
public class BigDialog : MonoBehaviour
{
	public UILabel titleLabel;

	public void SetTitle(TextKey title)
	{
		titleLabel.GetComponent<TextHandler>().Key = title;
	}
}
