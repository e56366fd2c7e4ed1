/*
 * Records which settings the player changed while this object was enabled. OnEnable snapshots
 * sound, music, special-skill position, hide-arrow, sensitivity and Facebook sign-in state.
 * OnDisable compares each with its current value, and Track logs one analytics event per setting
 * that differs, carrying the new value as text.
 */
using JetBrains.Annotations;
using UnityEngine;

public class SettingsEventsTracker : MonoBehaviour
{
    bool soundToggle;
    bool musicToggle;
    UIScreenPosition specialSkillToggle;
    bool hideArrowToggle;
    int sensitivityLevel;
    bool facebookToggle;

    [UsedImplicitly]
    void OnEnable()
    {
        soundToggle = SingletonManager.Settings.SoundsEnabled;
        musicToggle = SingletonManager.Settings.MusicEnabled;
        specialSkillToggle = SingletonManager.Settings.SpecialSkillPosition;
        hideArrowToggle = SingletonManager.Settings.HideArrow;
        sensitivityLevel = SingletonManager.Settings.Sensitivity;
        facebookToggle = SingletonManager.AccountManager.IsAuthenticatedViaFacebook;
    }

    [UsedImplicitly]
    void OnDisable()
    {
        Track("Sound",
              SingletonManager.Settings.SoundsEnabled,
              soundToggle);
        Track("Music",
              SingletonManager.Settings.MusicEnabled,
              musicToggle);
        Track("SpecialSkillPosition",
              SingletonManager.Settings.SpecialSkillPosition,
              specialSkillToggle);
        Track("HideArrow",
              SingletonManager.Settings.HideArrow,
              hideArrowToggle);
        Track("Sensitivity",
              SingletonManager.Settings.Sensitivity,
              sensitivityLevel);
        Track("Facebook",
              SingletonManager.AccountManager.IsAuthenticatedViaFacebook,
              facebookToggle);
    }

    static void Track<T>(string settingName, T state, T oldState)
    {
        // The static object.Equals also copes with null values; unchanged settings send nothing.
        if (Equals(oldState, state))
            return;

        // For example, turning music off sends an event named Music with the value False.
        GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Settings, settingName, state.ToString());
    }
}
