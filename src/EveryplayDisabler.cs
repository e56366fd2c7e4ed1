using UnityEngine;

// This script removes the Everyplay camera and restores the UI camera's masks.
// To use, simply place a script in any first scene in the game, so it would be active throughout the game.
public class EveryplayDisabler : MonoBehaviour
{
	public Camera UICamera;

	void Awake()
	{
		// Acts only on the object tagged EveryplayCamera and then destroys it.
		if (gameObject.tag == "EveryplayCamera")
		{
			// Restore UICamera's cull mask and event mask
			if (UICamera != null)
			{
				UICamera.cullingMask = 1 << LayerMask.NameToLayer("Everyplay UI") | 1 << LayerMask.NameToLayer("Everyplay UI Front") | 1 << LayerMask.NameToLayer("UI Layer");
				// Events exclude the Front layer, which is still drawn.
				UICamera.GetComponent<UICamera>().eventReceiverMask = 1 << LayerMask.NameToLayer("Everyplay UI") | 1 << LayerMask.NameToLayer("UI Layer");
			}

			Destroy(gameObject);
		}
	}
}
