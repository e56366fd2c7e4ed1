using UnityEngine;

// The mark on the distance meter at the best distance flown on this level (possibly by another profile).
public class DistanceMeterMilestone : MonoBehaviour
{
	public UIWidget bar;
	public UILabel label;

	public void Show(bool show)
	{
		gameObject.SetActive(show);
	}

	public void UpdatePosition(float bestDistance, float targetDistance)
	{
		float fraction = targetDistance > 0f ? Mathf.Clamp01(bestDistance / targetDistance) : 0f;
		Vector3 position = transform.localPosition;
		position.x = bar.transform.localPosition.x + (fraction - 0.5f) * bar.width;
		transform.localPosition = position;
		if (label != null)
		{
			label.text = Language.GetFormattedDistance(Mathf.RoundToInt(bestDistance));
		}
	}
}
