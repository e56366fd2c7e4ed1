/*
 * Switches the settings window between its normal contents and the language picker. It also keeps
 * the flag on its language button matching the current language, and resizes the social block
 * depending on whether Facebook is available. The flag handler stays subscribed for the object's
 * whole life, while the resize handler is attached only while the panel is enabled.
 */
using System.Collections;
using UnityEngine;

public class SettingsPanel : MonoBehaviour
{
    public TextHandler title;
    public GameObject settingsContents;
    public GameObject languagePicker;

    public UIButton languageButton;
    UISprite languageFlag;

    public UISprite socialBlockBackground;

    public UIAnchor accountInfoAnchor;

    const int standardBackgroundHeight = 190;
    const int reducedBackgroundHeight = 120;

    const int standardAnchorVerticalOffset = 64;
    const int increasedAnchorVerticalOffset = 75;

    void Awake()
    {
        languageFlag = languageButton.GetComponent<UISprite>();
        State.Messenger.languageChanged += UpdateFlag;
    }

    void OnDestroy()
    {
        State.Messenger.languageChanged -= UpdateFlag;
    }

    void UpdateFlag()
    {
        string label;
        languageFlag.spriteName = LanguageSelectButton.LanguageToFlagSprite.TryGetValue(Language.Current, out label) ? label : null;
    }

    void OnEnable()
    {
        // Each opening starts on the normal settings view.
        ShowLanguagePicker(false);

        // Cleared before adding so repeated enables don't stack several click handlers.
        languageButton.onClick.Clear();
        languageButton.onClick.Add(new EventDelegate(() => ShowLanguagePicker(true)));

        State.Messenger.languageChanged += ResizeBasedOnLanguage;
        ResizeBasedOnLanguage();
        UpdateFlag();
    }

    void OnDisable()
    {
        State.Messenger.languageChanged -= ResizeBasedOnLanguage;
    }

    public void ShowLanguagePicker(bool show)
    {
        title.Key = show ? new TextKey("settings.languagepicker") : new TextKey("settings.title");
        settingsContents.SetActive(!show);
        // Enable(true) builds the picker's buttons on first use.
        languagePicker.GetComponent<LanguagePicker>().Enable(show);
    }

    void ResizeBasedOnLanguage()
    {
        StartCoroutine(SocialContentResize());
    }

    /// <summary>
    /// Waits one frame before applying. With Facebook available the background is 190 high with a
    /// 64 anchor offset; otherwise it is 120 high with a 75 offset.
    /// </summary>
    IEnumerator SocialContentResize()
    {
        yield return null;

        var socialSectionHeight = FacebookElementEnabler.FacebookAvailable() ? standardBackgroundHeight : reducedBackgroundHeight;
        socialBlockBackground.SetDimensions(socialBlockBackground.width,  socialSectionHeight);
        
        var accountAnchorVerticalOffset = FacebookElementEnabler.FacebookAvailable() ? standardAnchorVerticalOffset : increasedAnchorVerticalOffset;
        accountInfoAnchor.pixelOffset.y = accountAnchorVerticalOffset;
    }
}
