using UnityEngine;

// Greys a button out and stops it taking clicks, or gives it back.
public class ButtonDisabler : MonoBehaviour
{
	public float disabledAlpha = 0.5f;

	public void Enable()
	{
		SetEnabled(true);
	}

	public void Disable()
	{
		SetEnabled(false);
	}

	private void SetEnabled(bool enable)
	{
		Collider buttonCollider = GetComponent<Collider>();
		if (buttonCollider != null)
			buttonCollider.enabled = enable;
		foreach (UIWidget widget in GetComponentsInChildren<UIWidget>(true))
			widget.alpha = enable ? 1f : disabledAlpha;
	}
}
