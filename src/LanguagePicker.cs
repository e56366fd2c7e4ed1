/*
 * Fills a container with one language button per language the first time it is shown, and after
 * that only shows or hides it. The system language's button comes first, followed by each other
 * LanguageType value except Undefined.
 */
using System;
using UnityEngine;

public class LanguagePicker : MonoBehaviour
{
    public LanguageSelectButton buttonTemplate;

    bool initialized;

    public void Enable(bool enable)
    {
        if (!initialized && enable)
        {
            LanguageType currentLanguage = Language.GetSystemLanguage();
            CreateButton(currentLanguage);
            foreach (object oLanguageType in Enum.GetValues(typeof (LanguageType)))
            {
                var languageType = (LanguageType)oLanguageType;
                if (languageType == LanguageType.Undefined || languageType == currentLanguage) continue;
                CreateButton(languageType);
            }
            // Set only after the buttons exist, so later calls to Enable with true never create
            // duplicates.
            initialized = true;
        }
        gameObject.SetActive(enable);
    }

    void CreateButton(LanguageType languageType)
    {
        var newButton = (LanguageSelectButton)Instantiate(buttonTemplate);
        newButton.language = languageType;
        newButton.transform.parent = transform;
        newButton.transform.localScale = Vector3.one;
        newButton.Initialize();
    }
}
