/*
 * Drives one endless-level icon on the map. UpdateIcon hides the icon while it is an XP-gated
 * level that has not been revealed; otherwise it sets the record label, world sprite, colour, lock
 * visuals and glow from saved progress. Reveal marks a gated level as revealed and scales it in,
 * then optionally opens the level panel and invokes the callback. UnlockLevel runs a timed
 * coroutine that breaks the lock, then the globe, then shows the arrow and opens the panel.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Class for endless levels on the map.
/// </summary>
public class MapEndlessLevelIcon : MapLevelIcon
{
    public UILabel recordLabel;
    public UISprite levelSprite;

    public UISprite globe;
    public UISprite globeStroke;
    public GameObject arrow;
    public GameObject lockIcon;

    public TweenScale unlockScaler;
    public TweenScale revealScaler;

    public ParticleSystem breakGlass;
    public ParticleSystem breakLock;
    public ParticleSystem startEffect;

    /// <summary>
    /// Starting glow scale for levels that have been played; unplayed levels start at full scale.
    /// </summary>
    private Vector3 smallScale = Vector3.one * 0.7f;

    /// <summary>
    /// Rebuilds every visual from progress data and clears dirty. It does nothing until
    /// LevelIdentifier is assigned.
    /// </summary>
    public override void UpdateIcon()
    {
        if (LevelIdentifier == null)
        {
            return;
        }

        // A level with an XP requirement stays hidden until Reveal marks it revealed. Levels with
        // minimumXpLevel of zero always pass this check.
        if (!SingletonManager.Progress.LockedLevelHasBeenRevealed(LevelIdentifier) && UnlockRequirements.minimumXpLevel > 0)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        RefreshLanguage();
        // The best distance is formatted with no decimals (1234.6 becomes "1235") and passed to
        // the quantity.meter text key.
        recordLabel.GetComponent<TextHandler>().Key = new TextKey("quantity.meter", SingletonManager.Progress.BestDistanceInLevel(LevelIdentifier).ToString("f0"));

        UpdateSprite(LevelIdentifier.world);

        EnableGlow(true, true);

        // Pulsing is stopped in every case except a Tropic level while the 3D map asks Tropic to
        // bounce.
        if (LevelIdentifier.world != Generation.World.Tropic || !SingletonManager.StateManager.MenuManager.map3D.ShouldBounceTropic)
        {
            StopPulsing();
        }

        panelSprite.color = LevelColor;

        bool levelUnlocked = LevelManager.IsLevelUnlocked(LevelIdentifier);
        bool levelPlayed = LevelManager.LevelHasBeenPlayed(LevelIdentifier);

        LockedIcon(!levelUnlocked);
        SetGlow(levelPlayed);
        dirty = false;
    }

    public override void Reveal(bool openDialog, System.Action onFinished)
    {
        bool unlocked = LevelManager.IsLevelUnlocked(LevelIdentifier);
        // True only for XP-gated levels that are unlocked or not yet revealed. A gated level that
        // is already revealed but still locked skips the animation, and an unlocked gated level
        // takes this path on each call.
        bool revealed = (unlocked || !SingletonManager.Progress.LockedLevelHasBeenRevealed(LevelIdentifier)) && UnlockRequirements.minimumXpLevel > 0;

        if (revealed)
        {
            SingletonManager.Progress.MarkLockedLevelAsRevealed(LevelIdentifier);

            gameObject.SetActive(true);
            // Resetting the factor to 0 restarts the scale-in from its beginning even if it has
            // played before.
            revealScaler.tweenFactor = 0;

            // Clearing first stops callbacks from earlier Reveal calls from firing again when this
            // tween finishes.
            revealScaler.onFinished.Clear();
            revealScaler.onFinished.Add(new EventDelegate(() =>
                                                          {
                                                              if (openDialog)
                                                              {
                                                                  OpenLevelPanel();
                                                              }
                                                              onFinished.SafeInvoke();
                                                          }));

            revealScaler.PlayForward();
        }
        else
        {
            if (openDialog)
            {
                OpenLevelPanel();
            }

            onFinished.SafeInvoke();
        }
    }

    /// <summary>
    /// Only the four listed worlds change the sprite; any other world keeps whatever sprite was set
    /// before.
    /// </summary>
    private void UpdateSprite(Generation.World levelWorld)
    {
        switch (levelWorld)
        {
            case Generation.World.Tropic:
                levelSprite.spriteName = "Map_Tropic_Level_Icon";
                levelSprite.MakePixelPerfect();
                break;
            case Generation.World.Mountains:
                levelSprite.spriteName = "Map_Mountains_Level_Icon";
                levelSprite.MakePixelPerfect();
                break;
            case Generation.World.Arctic:
                levelSprite.spriteName = "Map_Arctic_Level_Icon";
                levelSprite.MakePixelPerfect();
                break;
            case Generation.World.Desert:
                levelSprite.spriteName = "Map_Desert_Level_Icon";
                levelSprite.MakePixelPerfect();
                break;
        }
    }

    /// <summary>
    /// When locked, the globe and lock icon are shown; when unlocked, the stroke and arrow are
    /// shown. The two pairs are always opposite.
    /// </summary>
    private void LockedIcon(bool locked)
    {
        globe.gameObject.SetActive(locked);
        globeStroke.gameObject.SetActive(!locked);
        lockIcon.SetActive(locked);
        arrow.SetActive(!locked);
    }

    /// <summary>
    /// Played levels start the glow at 0.7 and tween every child TweenScale to 1.05. Unplayed
    /// levels start at 1 and tween to 1.1.
    /// </summary>
    private void SetGlow(bool played)
    {
        if (played)
        {
            glowTweenScale.transform.localScale = smallScale;
            TweenScale[] scalers = glowTweenScale.GetComponentsInChildren<TweenScale>();
            foreach (TweenScale scaler in scalers)
            {
                scaler.to = new Vector3(1.05f, 1.05f, 1.05f);
            }
        }
        else
        {
            glowTweenScale.transform.localScale = Vector3.one;
            TweenScale[] scalers = glowTweenScale.GetComponentsInChildren<TweenScale>();
            foreach (TweenScale scaler in scalers)
            {
                scaler.to = new Vector3(1.1f, 1.1f, 1.1f);
            }
        }
    }

    /// <summary>
    /// The panel opens after four waits in sequence: unlockScaler.duration, then breakLock.duration
    /// plus 0.33 s, then breakGlass.duration, then unlockScaler.duration again while the scale
    /// plays in reverse.
    /// </summary>
    private IEnumerator UnlockLevelCoroutine()
    {
        // The level panel is hidden first so it does not cover the unlock effects.
        MapCamera.mapPanel.HideLevelPanel(false, false);

        unlockScaler.PlayForward();

        yield return new WaitForSeconds(unlockScaler.duration);

        breakLock.Play();
        lockIcon.SetActive(false);

        yield return new WaitForSeconds(breakLock.duration + 0.33f);

        breakGlass.Play();
        MasterAudio.PlaySound("BreakIce");
        globe.gameObject.SetActive(false);
        globeStroke.gameObject.SetActive(true);

        startEffect.Play(true);

        yield return new WaitForSeconds(breakGlass.duration);

        arrow.SetActive(true);
        TweenScale arrowScaler = arrow.GetComponent<TweenScale>();
        // Resetting lets the arrow's scale tween play from its start on each unlock.
        arrowScaler.ResetToBeginning();
        arrowScaler.PlayForward();
        unlockScaler.PlayReverse();

        yield return new WaitForSeconds(unlockScaler.duration);
        
        OpenLevelPanel();
    }

    protected override void UnlockLevel()
    {
        StartCoroutine(UnlockLevelCoroutine());
    }

    protected override void OnLevelIconClicked()
    {
        OpenLevelPanel();
    }

    /// <summary>
    /// Sets the title font size, position and panel anchor per language. Polish, Russian and
    /// Turkish keep size 41 but sit at y 55 with their own anchor offsets. Korean, Japanese and
    /// Simplified Chinese use size 36.
    /// </summary>
    public void RefreshLanguage()
    {
        switch (Language.Current)
        {
            case LanguageType.Polish:
            case LanguageType.Russian:
            case LanguageType.Turkish:
                titleLabel.fontSize = 41;
                titleLabel.transform.localPosition = new Vector3(0,55,0);
                panelSprite.SetAnchor(titleLabel.gameObject, -20, 4, 20, -1);

                break;
            case LanguageType.Korean:
            case LanguageType.Japanese:
            case LanguageType.ChineseSimplified:
                titleLabel.fontSize = 36;
                titleLabel.transform.localPosition = new Vector3(0,57,0);
                panelSprite.SetAnchor(titleLabel.gameObject, -20, -1, 20, 6);

                break;
            default:
                titleLabel.fontSize = 41;
                titleLabel.transform.localPosition = new Vector3(0,57,0);
                panelSprite.SetAnchor(titleLabel.gameObject, -20, 2, 20, -3);

                break;
        }

    }
}
