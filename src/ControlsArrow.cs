using PlayerPhysics;
using UnityEngine;

// The steering arrow on the bird: it shows while the player steers, points at the controller's target, grows with
// the throttle and reddens as the speed limit is pushed; a tutorial can override its colour.
public class ControlsArrow : MonoBehaviour
{
	public Color normalColor = Color.white;
	public Color limitColor = Color.red;
	public Color overrideColor = Color.green;
	public bool overrideArrowColor;

	private IArrowDataProvider provider;
	private SpriteRenderer arrowRenderer;
	private bool visible = true;

	private void Start()
	{
		provider = GetComponentInParent<AbstractPhysicsController>();
		arrowRenderer = GetComponentInChildren<SpriteRenderer>();
	}

	public void SetVisible(bool visible)
	{
		this.visible = visible;
	}

	private void LateUpdate()
	{
		bool show = visible && provider != null && provider.ShowArrow;
		if (arrowRenderer != null)
		{
			arrowRenderer.enabled = show;
		}
		if (!show)
		{
			return;
		}
		transform.rotation = Quaternion.FromToRotation(Vector3.right, provider.BirdSpaceTarget);
		transform.localScale = Vector3.one * Mathf.Max(0.2f, provider.CurrentForceMultiplier);
		if (arrowRenderer != null)
		{
			arrowRenderer.color = overrideArrowColor ? overrideColor : Color.Lerp(normalColor, limitColor, provider.SpeedLimitFactor);
		}
	}
}
