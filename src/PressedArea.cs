/*
 * NGUI widget for the touch tutorial that anchors itself to the UI camera and publishes its screen
 * rectangle and a fade distance as global shader values. NGUI's OnPress sets the pressed flag.
 * configurationUpdated re-runs the anchoring, and TouchArea calls UpdateShader each frame while
 * this object is active.
 */
using JetBrains.Annotations;
using UnityEngine;
using State;

public class PressedArea : MonoBehaviour
{
    public float safetyMargin = 0.25f;

    [HideInInspector]
    public bool pressed;

    // Use this for initialization
    [UsedImplicitly]
    void Start()
    {
        Shader.SetGlobalFloat("_TouchTutorialFadeOutDistance", safetyMargin);
        pressed = false;
        UpdateAnchors();
        Messenger.configurationUpdated += UpdateAnchors;
    }

    private void UpdateAnchors()
    {
        UITexture texture = GetComponent<UITexture>();
        if (PlatformInfo.IsSmallDisplay)
        {
            // Small displays keep a 125-unit top inset instead of 425, so the area covers more of
            // the screen.
            texture.SetAnchor(UICamera.currentCamera.gameObject, 75, 50, -75, -125);
        }
        else
        {
            texture.SetAnchor(UICamera.currentCamera.gameObject, 75, 50, -75, -425);
        }

        Vector3[] corners = GetComponent<UIWidget>().worldCorners;
        // worldCorners[0] and [2] are the bottom-left and top-right corners, packed as (minX,
        // minY, maxX, maxY).
        Shader.SetGlobalVector("_TouchTutorialRectangle", new Vector4(corners[0].x, corners[0].y, corners[2].x, corners[2].y));
    }

    /// <summary>
    /// Updates the pressed flag of the PressedArea.
    /// </summary>
    /// <param name="press">If set to <c>true</c> press.</param>
    [UsedImplicitly]
    void OnPress(bool press)
    {
        this.pressed = press;
    }

    [UsedImplicitly]
    void OnDestroy()
    {
        Messenger.configurationUpdated -= UpdateAnchors;
    }

    public void UpdateShader()
    {
        // x carries real time, unaffected by time scaling, and y a sine of it cycling 8 radians
        // per second for shader animation.
        Shader.SetGlobalVector("_RealTime", new Vector4(RealTime.time, Mathf.Sin(RealTime.time * 8)));
    }
}
