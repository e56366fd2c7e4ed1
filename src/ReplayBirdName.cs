/*
 * Pins a label 1.5 units above a bird by projecting through the main camera to screen space, then
 * back through the UI camera; it removes itself once the bird is destroyed.
 */
using UnityEngine;

public class ReplayBirdName : MonoBehaviour
{
	public Transform birdTransform;

	public void Update()
	{
		if (birdTransform == null)
		{
			Object.Destroy(base.gameObject);
			return;
		}
		Vector3 pos = SingletonManager.MainCamera.WorldToScreenPoint(birdTransform.position + Vector3.up * 1.5f);
		Vector3 vector = UICamera.currentCamera.ScreenToWorldPoint(pos);
		Vector3 localPosition = base.transform.parent.InverseTransformPoint(vector);
		localPosition.z = 10f;
		base.transform.localPosition = localPosition;
	}
}
