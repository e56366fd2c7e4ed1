using UnityEngine;

// A counter of coins or keys shown on a label.
public class CollectableCount : MonoBehaviour
{
	public UILabel label;

	public void SetValue(int value)
	{
		label.text = value.ToString();
	}
}
