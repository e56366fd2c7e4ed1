/*
 * Sets its UILabel's font size to targetFontSize when the current language equals targetLanguage,
 * and to defaultFontSize otherwise, applying this on enable and on each language-change message.
 */
using UnityEngine;



public class LanguageFontResize : MonoBehaviour

{

	public LanguageType targetLanguage;

	public int defaultFontSize;

	public int targetFontSize;



	void Awake ()

	{

		State.Messenger.languageChanged += SetFontSize;

	}

	void OnDestroy ()

	{

		State.Messenger.languageChanged -= SetFontSize;

	}



	void OnEnable ()

	{

		SetFontSize();

	}



	void SetFontSize ()

	{

		// Inactive objects skip the change; OnEnable applies it later.
		if (!gameObject.activeInHierarchy) return;

		var label = GetComponent<UILabel>();

		if (label == null) return;



		var targetMatch = Language.Current == targetLanguage;

		label.fontSize = targetMatch ? targetFontSize : defaultFontSize;

	}

}
