// Stand-in for NGUI's UICamera (NGUI is not available here): the static queries the game makes; the UI camera is the Camera beside the first UICamera.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public static int currentTouchID = -1;
    public LayerMask eventReceiverMask = -1;

    public static Camera mainCamera
    {
        get
        {
            UICamera uiCamera = FindObjectOfType<UICamera>();
            return uiCamera != null ? uiCamera.GetComponent<Camera>() : null;
        }
    }

    public static Camera currentCamera
    {
        get { return mainCamera; }
    }

    public static int touchCount
    {
        get { return Input.touchCount; }
    }
}
