/*
 * A clickable bottle on the map. Map3D gives it a click callback, the camera and its position
 * index. The coin and key animations are sent from its world position through the camera's map
 * panel.
 */
using System;
using UnityEngine;

public class MapBottle : MonoBehaviour
{
    public GameObject bottleSprite;

    public int positionIndex { get; private set; }

    private Action<MapBottle> onClick;
    private MapCamera mapCamera;

    public void Initialize(Action<MapBottle> onClick, MapCamera mapCamera, int positionIndex)
    {
        this.onClick = onClick;
        this.mapCamera = mapCamera;
        this.positionIndex = positionIndex;
    }

    public void AnimateCoins(int amount, Action<int> onFinished)
    {
        mapCamera.mapPanel.SendBottleCoins(transform.position, amount, onFinished);
    }

    public void AnimateKeys(int amount, Action<int> onFinished)
    {
        mapCamera.mapPanel.SendBottleKeys(transform.position, amount, onFinished);
    }

    private void OnMouseUpAsButton()
    {
        // Clicks are ignored when the camera reports an invalid gesture or gestures are disabled.
        // Otherwise the owner's callback runs, then the bottle destroys itself.
        if (!mapCamera.ValidGesture || mapCamera.GesturesDisabled)
        {
            return;
        }
        
        onClick.SafeInvoke(this);
        Destroy(gameObject);
    }
}
