/*
 * Drives a challenge-level icon on the map. It stays hidden until progress marks it revealed, then
 * shows a locked, unlockable-and-pulsing, or unlocked state. UpdateIcon recomputes that state from
 * progress and LevelManager, and subclasses report through UpdateIconItems whether the level can
 * be played. Reveal and UnlockLevel run tweens whose onFinished callbacks update progress or chain
 * further steps. The revealing flag keeps the icon visible and blocks pulsing and the static panel
 * while a reveal plays. ShowUnlockedIcon then reveals the next challenge level in the world before
 * opening the level panel.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;

public abstract class MapChallengeLevelIcon : MapLevelIcon
{
    public GameObject lockedIcon;
    public GameObject unlockedIcon;
    public TweenScale revealLockTweenScale;
    public TweenScale breakLockTweenScale;
    public ParticleSystem breakLockParticles;
    public GameObject lockedSprite;
    public GameObject unlockableSprite;

    [SoundGroup]
    public string revealLevelSound;

    private bool revealing;

    /// <summary>
    /// Returns whether the level can be played; the panel is made static only when this is true.
    /// </summary>
    protected abstract bool UpdateIconItems(bool levelPlayed);

    public override void UpdateIcon()
    {
        if (LevelIdentifier == null)
        {
            return;
        }
        
        GameProgress progress = SingletonManager.Progress;
        LevelIdentifier endlessLevel = LevelManager.GetEndlessLevelIdentifier(LevelIdentifier.world);

        // While revealing, the icon counts as revealed even though progress is marked only when
        // the reveal tween ends, so it is not hidden mid-animation.
        bool lockedLevelRevealed = revealing || progress.LockedLevelHasBeenRevealed(LevelIdentifier);

        if (gameObject.activeSelf != lockedLevelRevealed)
        {
            gameObject.SetActive(lockedLevelRevealed);
        }
        
        if (!lockedLevelRevealed)
        {
            return;
        }
        
        // The panel starts non-static on every refresh and becomes static again only at the end
        // when the conditions hold.
        MakePanelStatic(false);
        UpdateState();
        
        bool levelUnlocked = LevelManager.IsLevelUnlocked(LevelIdentifier);
        // A null UnlockRequirements makes a locked level not unlockable; the requirements are
        // checked against the world's endless level progress.
        bool levelUnlockable = levelUnlocked || (UnlockRequirements != null && progress.IsLevelUnlockable(endlessLevel, UnlockRequirements));
        
        LockedIcon(!levelUnlocked, levelUnlockable);
        
        bool levelPlayed = LevelManager.LevelHasBeenPlayed(LevelIdentifier);
        bool levelCanBePlayed = UpdateIconItems(levelPlayed);
        
        dirty = false;
        if (!levelPlayed)
        {
            // Secret level unplayed
            if (!revealing)
            {
                // The panel becomes static only outside a reveal, when the level is not sitting
                // locked-but-unlockable, and when the subclass says it can be played.
                if (levelUnlocked || !levelUnlockable)
                {
                    if (levelCanBePlayed)
                    {
                        MakePanelStatic(true);
                    }
                }
            }
        }
        else
        {
            // Secret level played
            if (!revealing)
            {
                if (levelUnlocked || !levelUnlockable)
                {
                    if (levelCanBePlayed)
                    {
                        MakePanelStatic(true);
                    }                    
                }
            }
        }
    }

    public override void Reveal(bool openDialog, Action onFinished)
    {
        // Set before anything else so that UpdateIcon calls during the tween keep the icon visible
        // and do not start pulsing.
        revealing = true;
        MakePanelStatic(false);
        revealLockTweenScale.tweenFactor = 0;
        // Callbacks are cleared first so repeated reveals do not stack old handlers on the shared
        // tween.
        revealLockTweenScale.onFinished.Clear();
        revealLockTweenScale.onFinished.Add(
            new EventDelegate(
                // ReSharper disable once ImplicitlyCapturedClosure
                () =>
                {
                    // Progress is marked only when the tween finishes; revealing is cleared last,
                    // after onFinished has run.
                    SingletonManager.Progress.MarkLockedLevelAsRevealed(LevelIdentifier);
                    if (openDialog)
                    {
                        OpenLevelPanel();
                    }
                    onFinished.SafeInvoke();
                    revealing = false;
                }
            )
        );
        revealLockTweenScale.PlayForward();

        // Resets the break-lock tween to its start and shows it, so the lock appears intact while
        // it is revealed.
        breakLockTweenScale.Sample(0, false);
        breakLockTweenScale.gameObject.SetActive(true);
        
        gameObject.SetActive(true);
    }

    /// <summary>
    /// The locked colour is used only for locked levels that cannot yet be unlocked;
    /// locked-but-unlockable icons keep the level colour, swap to the unlockable sprite, pulse and
    /// glow.
    /// </summary>
    private void LockedIcon(bool locked, bool unlockable)
    {
        panelColor = locked && !unlockable ? Map3D.LockedLevelColor : LevelColor;
        lockedIcon.SetActive(locked);
        unlockedIcon.SetActive(!locked);

        if (locked && unlockable)
        {
            lockedSprite.SetActive(false);
            unlockableSprite.SetActive(true);
            if (!revealing)
            {
                StartPulsing();
            }
        }
        else
        {
            lockedSprite.SetActive(true);
            unlockableSprite.SetActive(false);
            StopPulsing();
        }

        EnableGlow(locked && unlockable);
    }

    protected override void UnlockLevel()
    {
        // Hides the level panel and stops pulsing before the lock-break tween. When the tween
        // ends, the callback starts the particles, hides them after one particle duration, and
        // calls ShowUnlockedIcon.
        MapCamera.mapPanel.HideLevelPanel(true, false);
        StopPulsing();
        MakePanelStatic(false);

        breakLockTweenScale.tweenFactor = 0;
        breakLockTweenScale.onFinished.Clear();
        breakLockTweenScale.onFinished.Add(
            new EventDelegate(
                // ReSharper disable once ImplicitlyCapturedClosure
                () =>
                {
                    // Normal unlock animation
                    breakLockParticles.gameObject.SetActive(true);
                    breakLockParticles.Play();
                    breakLockTweenScale.gameObject.SetActive(false);
                    SingletonManager.TimeManager.NotifyAfter(breakLockParticles.duration,
                        () => breakLockParticles.gameObject.SetActive(false));

                    ShowUnlockedIcon();
                }
            )
        );
        breakLockTweenScale.PlayForward();

        EnableGlow(false, false);
    }

    public void ShowUnlockedIcon()
    {
        MakePanelStatic(false);

        MasterAudio.PlaySoundAndForget(revealLevelSound, 1f, 1.2f);

        TweenPosition tweenPosition = unlockedIcon.GetComponent<TweenPosition>();
        // The unlocked icon's tween starts at the camera's height expressed in the icon's local
        // space, so it moves in from there to its resting position.
        tweenPosition.from = new Vector3(0,
            unlockedIcon.transform.InverseTransformPoint(MapCamera.transform.localPosition).y, 0);
        tweenPosition.tweenFactor = 0;
        tweenPosition.onFinished.Clear();
        tweenPosition.onFinished.Add(
            new EventDelegate(
                () =>
                {
                    MakePanelStatic(true);
                    LevelIdentifier nextChallengeLevelIdentifier =
                        ConfigurationManager.MapData.GetNextChallengeLevel(LevelIdentifier);
                    // With no next challenge level, or no icon for it on the map, this icon's
                    // panel opens at once. Otherwise gestures stay off until the next icon's
                    // reveal finishes, and only then does this panel open.
                    if (nextChallengeLevelIdentifier == null)
                    {
                        OpenLevelPanel();
                    }
                    else
                    {
                        MapLevelIcon nextChallengeIcon =
                            SingletonManager.StateManager.MenuManager.map3D.GetLevelIcon(
                                nextChallengeLevelIdentifier);
                        if (nextChallengeIcon == null)
                        {
                            OpenLevelPanel();
                        }
                        else
                        {
                            MapCamera.DisableGestures();
                            nextChallengeIcon.Reveal(false, () =>
                            {
                                OpenLevelPanel();
                                MapCamera.EnableGestures();
                            });                                                    
                        }
                    }
                }
            )
        );
        tweenPosition.PlayForward();

        // The icons are swapped at once, while the position tween plays on the newly shown one.
        lockedIcon.SetActive(false);
        unlockedIcon.SetActive(true);
    }
}
