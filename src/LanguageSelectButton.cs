/*
 * A single button in the language picker. Initialize sets the flag sprite, font, font size and
 * native-name label for its language. Clicking it saves and loads that language, then closes the
 * picker through the settings panel. The highlight marks the button whose language matches the
 * current setting and is recomputed on every enable, so when the picker reopens the previously
 * chosen button is no longer highlighted.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class LanguageSelectButton : MonoBehaviour
{
    public LanguageType language;

    public UISprite flag;
    public UISprite background;
    public UILabel text;

    readonly Color selectedColor = new Color(0f, 140 / 255f, 219 / 255f);
    readonly Color unselectedColor = new Color(0.82f, 0.82f, 0.82f);

    /// <summary>
    /// Shared with SettingsPanel, which uses it for the flag on its language button; a language
    /// with no entry gets a null sprite name.
    /// </summary>
    public static readonly Dictionary<LanguageType, string> LanguageToFlagSprite = new Dictionary<LanguageType, string>
    {
        { LanguageType.English, "EngUsa"},
        { LanguageType.German, "Germany"},
        { LanguageType.Spanish, "Spain"},
        { LanguageType.Russian, "Russia"},
        { LanguageType.Portuguese, "BrasPortu" },
        { LanguageType.ChineseSimplified, "China" },
        { LanguageType.Arabic, "Arabia"},
        { LanguageType.French, "France"},
        { LanguageType.Italian, "Italy"},
        { LanguageType.Japanese, "Japan"},
        { LanguageType.Korean, "Korea"},
        { LanguageType.Dutch, "Netherlands"},
        { LanguageType.Turkish, "Turkey"},
        { LanguageType.Polish, "Poland"},
        { LanguageType.Finnish, "Finland"},
    };

    /// <summary>
    /// Each label is written in its own language; a language missing here falls back to its enum
    /// name in Initialize.
    /// </summary>
    public static readonly Dictionary<LanguageType, string> LanguageToLabelText = new Dictionary<LanguageType, string>
    {
        { LanguageType.English, "English"},
        { LanguageType.German, "Deutsch"},
        { LanguageType.Spanish, "Español"},
        { LanguageType.Russian, "Русский"},
        { LanguageType.Portuguese, "Português" },
        { LanguageType.ChineseSimplified, "汉语" },
        { LanguageType.Arabic, ArabicSupport.ArabicFixer.Fix("العَرَبِيةُ") },
        { LanguageType.French, "Français"},
        { LanguageType.Italian, "Italiano"},
        { LanguageType.Japanese, "日本語"},
        { LanguageType.Korean, "한국어"},
        { LanguageType.Dutch, "Nederlands"},
        { LanguageType.Turkish, "Türkçe"},
        { LanguageType.Polish, "Polski"},
        { LanguageType.Finnish, "Suomi"},
    };

    public void Initialize()
    {
        string sprite;
        flag.spriteName = LanguageToFlagSprite.TryGetValue(language, out sprite) ? sprite : null;

        text.trueTypeFont = FontSubstitutionSettings.GetReplacement(FontType.Russo, language);

        // Only these two languages override the font size; every other language keeps the label's
        // prefab size.
        switch (language)
        {
            case LanguageType.Arabic:
                text.fontSize = 22;
                break;
            case LanguageType.Dutch:
                text.fontSize = 16;
                break;
        }

        string label;
        text.text = LanguageToLabelText.TryGetValue(language, out label) ? label : language.ToString();

        Selected(language == SingletonManager.Settings.CurrentLanguage);
    }

    [UsedImplicitly]
    void OnEnable()
    {
        Selected(language == SingletonManager.Settings.CurrentLanguage);
    }

    [UsedImplicitly]
    void OnClick()
    {
        SingletonManager.Settings.SetCurrentLanguage(language);
        Language.Load(language);
        // Only this button is highlighted here; the other buttons update their highlight in
        // OnEnable the next time the picker is shown.
        Selected(true);

        SingletonManager.StateManager.MenuManager.settingsPanel.GetComponentInChildren<SettingsPanel>().ShowLanguagePicker(false);
    }

    /// <summary>
    /// Selected gives a blue background with white text; unselected gives a light grey background
    /// with blue text.
    /// </summary>
    void Selected(bool isSelected)
    {
        background.color = isSelected ? selectedColor : unselectedColor;
        text.color = isSelected ? Color.white : selectedColor;
    }
}
