/*
 * Initialize must run first: it fills the properties, subscribes to level unlocks and calls
 * UpdateIcon, which subclasses implement together with Reveal, UnlockLevel and the click handler.
 * An unlock message for this icon's level reaches UnlockLevel, and a tap that the map camera
 * accepts reaches OnLevelIconClicked. While the icon is disabled, MarkAsDirty makes OnEnable call
 * UpdateIcon when it shows again. Freezing goes in two steps: MakePanelStatic(true) only sets
 * freezing, and LateUpdate then applies it through UpdateState.
 */
using System;
using UnityEngine;

// Base of the map's level icons: the level an icon stands for, the map dialog it opens when tapped, its glow and pulsing,
// and the freezing of its UIPanel (static widgets) while nothing on it changes.
public abstract class MapLevelIcon : MonoBehaviour
{
    public UISprite panelSprite;
    public UILabel titleLabel;
    public TweenScale glowTweenScale;
    public TweenScale pulseTweenScale;

    /// <summary>
    /// Starts as the level color and is what OpenLevelPanel hands to the level panel; subclasses
    /// may change it while LevelColor stays fixed.
    /// </summary>
    protected Color panelColor;
    protected bool dirty;

    private MapData.MapLocationPreviewParameters previewParameters;
    /// <summary>
    /// The last value asked of MakePanelStatic; UpdateState copies it to the UIPanel.
    /// </summary>
    private bool staticWanted;

    public LevelIdentifier LevelIdentifier { get; private set; }
    public LevelUnlockRequirements UnlockRequirements { get; private set; }
    public MapCamera MapCamera { get; private set; }
    protected Color LevelColor { get; private set; }
    /// <summary>
    /// True from a MakePanelStatic(true) call until the next LateUpdate applies it.
    /// </summary>
    protected bool freezing { get; private set; }

    public abstract void UpdateIcon();
    public abstract void Reveal(bool openDialog, Action onFinished);
    protected abstract void UnlockLevel();
    protected abstract void OnLevelIconClicked();

    public void Initialize(MapCamera mapCamera, LevelIdentifier levelIdentifier, TextKey title, Color color,
        MapData.MapLocationPreviewParameters preview)
    {
        MapCamera = mapCamera;
        LevelIdentifier = levelIdentifier;
        UnlockRequirements = ConfigurationManager.MapData.GetUnlockRequirements(levelIdentifier);
        LevelColor = color;
        panelColor = color;
        previewParameters = preview;
        if (titleLabel != null)
        {
            titleLabel.GetComponent<TextHandler>().Key = title;
        }
        // Removed again in OnDestroy.
        State.Messenger.levelUnlocked += OnLevelUnlocked;
        // Called last, after every property is set, because subclasses read them.
        UpdateIcon();
    }

    public void MarkAsDirty()
    {
        dirty = true;
    }

    public void OpenLevelPanel()
    {
        MapCamera.mapPanel.ShowLevelPanel(transform.position, LevelIdentifier, panelColor, previewParameters, UnlockRequirements);
    }

    public void StartPulsing()
    {
        if (pulseTweenScale != null)
        {
            pulseTweenScale.PlayForward();
        }
    }

    public void StopPulsing()
    {
        if (pulseTweenScale != null)
        {
            pulseTweenScale.enabled = false;
            // Disabling stops the pulse where it is; sampling at 0 puts the scale back to the
            // tween's start.
            pulseTweenScale.Sample(0f, true);
        }
    }

    protected void EnableGlow(bool enable, bool animated = true)
    {
        // Unlike the pulse tween, the glow tween is used without a null check.
        glowTweenScale.gameObject.SetActive(enable);
        // With animated false the glow is shown but stays still.
        glowTweenScale.enabled = enable && animated;
    }

    // Unfreezing is immediate; freezing waits for the end of the frame so that the last changes are drawn first.
    protected void MakePanelStatic(bool makeStatic)
    {
        staticWanted = makeStatic;
        if (makeStatic)
        {
            freezing = true;
        }
        else
        {
            UpdateState();
        }
    }

    protected void UpdateState()
    {
        // Cleared before the panel is touched, so LateUpdate stops calling this.
        freezing = false;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            // Without a UIPanel on the object, the wanted state is simply not applied.
            panel.widgetsAreStatic = staticWanted;
        }
    }

    private void LateUpdate()
    {
        if (freezing)
        {
            UpdateState();
        }
    }

    private void OnEnable()
    {
        if (dirty)
        {
            UpdateIcon();
        }
    }

    private void OnClick()
    {
        // Before Initialize MapCamera is null and taps are ignored.
        if (MapCamera != null && MapCamera.ValidClick())
        {
            OnLevelIconClicked();
        }
    }

    private void OnLevelUnlocked(LevelIdentifier level)
    {
        // Compared by name and version, so an identifier built elsewhere for the same level
        // matches.
        if (level == LevelIdentifier)
        {
            UnlockLevel();
        }
    }

    private void OnDestroy()
    {
        State.Messenger.levelUnlocked -= OnLevelUnlocked;
    }
}
