/*
 * Binds a UI input box, label or sprite to a localization key and rewrites it when the language
 * changes. Awake finds the target widget and builds the key from id, and the Key setter
 * immediately resolves it through Language.GetText. The result gets the upper-case and line-break
 * options and is written to the first available target. Language.Load's "RefreshLanguage"
 * broadcast reaches RefreshLanguage by name, which swaps font, spacing and alignment only when the
 * language differs from the last one shown.
 */
using UnityEngine;

using System.Collections.Generic;

using JetBrains.Annotations;



[DisallowMultipleComponent]

[ExecuteInEditMode]

public class TextHandler : MonoBehaviour

{

	public string id;

	private TextKey key;

	public TextKey Key

	{

		get { return key; }

		set

		{

			key = value;

			RefreshLanguage();

		}

	}



	public void SetRawValue (string value)

	{

		if (forceUpperCase)

		{

			value = Language.ToUpper(value);

		}

		if (ignoreLineBreaks)

		{

			value = value.Replace("\n", " ");

		}

		if (TrySetRawValue(value)) return;



		// We don't know the target type, or it wasn't stored before, so find it now and try again.

		StoreTargets();



		TrySetRawValue(value);

	}



	private void StoreTargets ()

	{

		var widget = GetComponent<UIWidget>();

		var label = widget as UILabel;

		var sprite = widget as UISprite;



		if (label != null)

		{

			// If a text is hosted by an inputbox, we should apply overrides to hosting objects.

			var input = NGUITools.FindInParents<UIInput>(label.gameObject);

			// Only the input's own label is redirected: its text goes to defaultText instead of
			// label.text.
			if (input != null && input.label == label)

			{

				targetInput = input;

				targetLabel = label;

			}

			else

			{

				targetLabel = label;

			}



			// Records the label's inspector spacing so UpdateFontSettings can restore it before
			// applying per-language overrides.
			defaultSpacing = label.spacingX;

		}

		else if (sprite != null)

		{

			targetSprite = sprite;

		}

	}



	private bool TrySetRawValue (string value)

	{

		// Targets are tried in the order input, label, sprite; for a sprite, the text is used as
		// the sprite name and the sprite is resized to its native size.
		if (targetInput != null)

		{

			targetInput.defaultText = value;

			return true;

		}

		if (targetLabel != null)

		{

			targetLabel.text = value;

			return true;

		}

		if (targetSprite != null)

		{

			targetSprite.spriteName = value;

			targetSprite.MakePixelPerfect();

			return true;

		}

		return false;

	}



	[UsedImplicitly]

	private void OnEnable ()

	{

		// The first enable follows Awake, which has already refreshed, so only later re-enables
		// refresh.
		if (started)

		{

			RefreshLanguage();

		}



		started = true;

	}



	[UsedImplicitly]

	private void Awake ()

	{

		StoreTargets();

		RefreshKey();

	}



	public void RefreshKey ()

	{

		if (key == null)

		{

			// Assigning through Key triggers RefreshLanguage; a null id becomes an empty key.
			Key = new TextKey(id ?? string.Empty);

		}

		else

		{

			RefreshLanguage();

		}

	}



	public void RefreshLanguage ()

	{

		// Before the first OnEnable, a missing label is looked up again, e.g. when Key is set on
		// an object that has not started yet.
		if (!started && targetLabel == null)

		{

			StoreTargets();

		}



		RefreshFont();

		SetRawValue(Language.GetText(key));

	}



	public void RefreshFont ()

	{

		// lastShownLanguage starts as Undefined, so the first refresh after a language loads
		// applies font settings; later calls skip them until Current changes.
		if (targetLabel == null || lastShownLanguage == Language.Current)

		{

			return;

		}



		lastShownLanguage = Language.Current;

		UpdateFontSettings();

	}



	public void UpdateFontSettings ()

	{

		Font replacement = FontSubstitutionSettings.GetReplacement(fontType, Language.Current);

		if (replacement == null)

		{

			Debug.LogError("Failed to get a font: " + fontType + " GameObject " + name, gameObject);

		}



		if (replacement != targetLabel.trueTypeFont)

		{

			// Clear text before changing font to free resources used for displaying the old font.

			targetLabel.text = string.Empty;

			targetLabel.trueTypeFont = replacement;

		}



		// Apply any overrides for this language.

		targetLabel.spacingX = defaultSpacing;

		// A later matching override replaces an earlier one; the value is rounded to whole pixels.
		for (int i = 0; i < spacingOverrides.Count; i++)

		{

			ValueOverride attribute = spacingOverrides[i];

			if (attribute.language == Language.Current)

			{

				targetLabel.spacingX = Mathf.RoundToInt(attribute.value);

			}

		}



		if (switchAlignmentForLanguage)

		{

			// Arabic is right-aligned, and every other language is set to left.
			targetLabel.alignment = Language.Current == LanguageType.Arabic ? NGUIText.Alignment.Right : NGUIText.Alignment.Left;

		}

	}



	public FontType fontType = FontType.Unset;



	public bool forceUpperCase;

	public bool ignoreLineBreaks;

	public bool switchAlignmentForLanguage;



	public List<ValueOverride> spacingOverrides = new List<ValueOverride>();



	private LanguageType lastShownLanguage = LanguageType.Undefined;

	/// <summary>
	/// Stays int.MinValue until StoreTargets records the label's spacing.
	/// </summary>
	private int defaultSpacing = int.MinValue;



	private UIInput targetInput;

	private UILabel targetLabel;

	private UISprite targetSprite;

	private bool started;

}
