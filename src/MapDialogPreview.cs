/*
 * Controls the look of a level preview in the map dialog. A locked preview gets a grey overlay,
 * visible chains and frozen animations. The chains are tinted blue with the blue lock, or grey
 * with the grey lock. The tint and animation switches walk the whole hierarchy recursively,
 * starting with the given object itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapDialogPreview : MonoBehaviour
{
    public List<LevelPreviewItem> previewItems;
    public List<Transform> previewBackgrounds;
    public List<Transform> previewGradients;
    public Transform previewWind;
    public Transform previewBirds;
    public GameObject greyPanel;
    public GameObject chains;
    public GameObject greyLock;
    public GameObject blueLock;

    private static Color blueChain = new Color(0.13725491f, 0.36862746f, 0.78431374f);
    private static Color greyChain = new Color(0.627451f, 0.627451f, 0.627451f);

    void Awake()
    {
        // The chains start hidden until LockPreview(true) shows them.
        chains.transform.parent.gameObject.SetActive(false);
    }

    public void LockPreview(bool locked)
    {
        greyPanel.SetActive(locked);
        chains.transform.parent.gameObject.SetActive(locked);
        // Animations run only on unlocked previews; locking disables every UITweener and
        // BalloonAnimate component on this object and its children.
        SetTweenerAnimations(gameObject, !locked);
        SetBalloonAnimations(gameObject, !locked);
    }

    public void SetChain(bool enabled)
    {
        greyLock.SetActive(!enabled);
        blueLock.SetActive(enabled);
        // Every UISprite under the chains object, including the one on the object itself, gets the
        // same colour.
        SetChainColor(chains.gameObject, enabled ? blueChain : greyChain);
    }

    private void SetChainColor(GameObject obj, Color color)
    {
        if (obj.GetComponent<UISprite>())
        {
            obj.GetComponent<UISprite>().color = color;
        }

        foreach (Transform child in obj.transform)
        {
            // Depth-first recursion, so grandchildren and deeper descendants are tinted too.
            SetChainColor(child.gameObject, color);
        }
    }

    private void SetTweenerAnimations(GameObject obj, bool state)
    {
        if (obj.GetComponent<UITweener>())
        {
            UITweener[] tweener = obj.GetComponents<UITweener>();
            foreach (UITweener tween in tweener)
            {
                tween.enabled = state;
            }
        }

        foreach (Transform child in obj.transform)
        {
            SetTweenerAnimations(child.gameObject, state);
        }
    }

    private void SetBalloonAnimations(GameObject obj, bool state)
    {
        if (obj.GetComponent<BalloonAnimate>())
        {
            obj.GetComponent<BalloonAnimate>().enabled = state;
        }

        foreach (Transform child in obj.transform)
        {
            SetBalloonAnimations(child.gameObject, state);
        }
    }
}
