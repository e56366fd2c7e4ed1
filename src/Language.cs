/*
 * Static localization hub. Load picks a language, sets NGUI text modes, and chooses per-language
 * delegates for plural forms, rank suffixes and distance units. It then reads a CSV text asset,
 * plus any server override rows, into a key-to-text table. Every lookup goes through activeTexts,
 * which points at that table or, for Arabic, at a reshaped copy built during the load.
 * UpdateConfiguration stores server rows per language and reloads, so override rows are read after
 * the asset and win on duplicate keys. After loading, a "RefreshLanguage" message is broadcast so
 * text components query GetText again.
 */
using System;

using ArabicSupport;

using UnityEngine;



using System.Collections.Generic;

using System.Text;

using JetBrains.Annotations;

using State;

using System.Globalization;





public class Language

{

	/// <summary>
	/// Maps a count to the 1-based plural form index that LoadAsset uses in "key#N" entries.
	/// </summary>
	private delegate int GetPluralIdLogic (int quantity);

	private const string SimplifiedChineseName = "zh-Hans";

	/// <summary>
	/// LoadAsset stores "{0}" under this key on every load, so looking it up formats back just the
	/// single argument it is given.
	/// </summary>
	private const string LiteralKey = "$";



	/// <summary>
	/// Maps Unity's detected device language to the game's LanguageType; languages missing here
	/// fall back to English in GetSystemLanguage.
	/// </summary>
	private static readonly Dictionary<SystemLanguage, LanguageType> SystemLanguageMapping = new Dictionary<SystemLanguage, LanguageType>

	{

		{ SystemLanguage.English, LanguageType.English },

		{ SystemLanguage.German, LanguageType.German },

		{ SystemLanguage.Spanish, LanguageType.Spanish },

		{ SystemLanguage.Russian, LanguageType.Russian },

		{ SystemLanguage.Japanese, LanguageType.Japanese },

		{ SystemLanguage.Korean, LanguageType.Korean },

		{ SystemLanguage.ChineseSimplified, LanguageType.ChineseSimplified },

		{ SystemLanguage.French, LanguageType.French },

		{ SystemLanguage.Italian, LanguageType.Italian },

		{ SystemLanguage.Dutch, LanguageType.Dutch },

		{ SystemLanguage.Polish, LanguageType.Polish },

		{ SystemLanguage.Portuguese, LanguageType.Portuguese },

		{ SystemLanguage.Turkish, LanguageType.Turkish },

		{ SystemLanguage.Arabic, LanguageType.Arabic },

		{ SystemLanguage.Finnish, LanguageType.Finnish }

	};

	/// <summary>
	/// Used by ToUpper so Turkish uppercasing follows Turkish casing rules, such as 'i' becoming
	/// dotted 'İ'.
	/// </summary>
	private static readonly CultureInfo TurkishCultureInfo = new CultureInfo("tr-TR");

	/// <summary>
	/// Holds the last non-empty server override object, or null after an empty or non-object
	/// configuration.
	/// </summary>
	public static JSONObject ServerOverrides { get; private set; }

	/// <summary>
	/// Holds per-language UTF-8 bytes of override CSV rows, each preceded by a newline; LoadAsset
	/// appends them after the bundled asset.
	/// </summary>
	private static readonly Dictionary<LanguageType, byte[]> TextOverrides = new Dictionary<LanguageType, byte[]>();

	public static TextKey Literal (string text) { return new TextKey(LiteralKey, text); }
	public static readonly TextKey Empty = new TextKey(string.Empty);

	/// <summary>
	/// Raw texts from the current language's asset plus overrides; LoadAsset clears and refills
	/// this on every load.
	/// </summary>
	private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

	/// <summary>
	/// Arabic-reshaped copy of Texts, rebuilt only when Arabic is loaded.
	/// </summary>
	private static readonly Dictionary<string, string> ArabicTexts = new Dictionary<string, string>();

	/// <summary>
	/// The table every lookup reads; Load points it at ArabicTexts for Arabic and at Texts
	/// otherwise.
	/// </summary>
	private static Dictionary<string, string> activeTexts = Texts;



	private static LanguageType current;



	public static LanguageType Current

	{

		get { return current; }



		// Setting the language also switches NGUI's global right-to-left mode for Arabic and East
		// Asian mode for Japanese and Simplified Chinese.
		private set

		{

			current = value;

			NGUIText.rightToLeftMode = current == LanguageType.Arabic;

			NGUIText.eastAsianMode = current == LanguageType.Japanese || current == LanguageType.ChineseSimplified;

		}

	}



	public static LanguageType GetSystemLanguage()

	{

		SystemLanguage language = Application.systemLanguage;

		if (language == SystemLanguage.ChineseSimplified) return LanguageType.ChineseSimplified;

		LanguageType networkLanguage;

		if (SystemLanguageMapping.TryGetValue(Application.systemLanguage, out networkLanguage)) return networkLanguage;

		return LanguageType.English;

	}



	/// <summary>
	/// Form 1 for exactly one and form 2 otherwise, so 0 and 5 both read "key#2".
	/// </summary>
	private static int GetPluralIdWestern(int quantity)

	{

		return (quantity == 1 ? 1 : 2);

	}



	/// <summary>
	/// Numbers ending in 11–19 take form 3; otherwise a last digit of 1 gives form 1, 2–4 give form
	/// 2, and the rest give form 3. For example, 21 → 1, 23 → 2, 112 → 3 (12 / 10 is 1), 25 → 3.
	/// </summary>
	private static int GetPluralIdRussian(int quantity)

	{

		int modHundred = quantity % 100;

		if (modHundred / 10 == 1) return 3;

		switch (modHundred % 10)

		{

			case 1:

				return 1;

			case 2:

			case 3:

			case 4:

				return 2;

			default:

				return 3;

		}

	}



	/// <summary>
	/// Only exactly 1 gets form 1, so 21 falls to form 3 while 22 gets form 2; 12–14 take form 3
	/// through the tens check.
	/// </summary>
	private static int GetPluralIdPolish(int quantity)

	{

		if (quantity == 1) return 1;

		int fractional = quantity % 100;

		if (fractional / 10 == 1) return 3;

		switch (fractional % 10)

		{

			case 2:

			case 3:

			case 4:

				return 2;

			default:

				return 3;

		}

	}



	/// <summary>
	/// Replaces all stored server overrides with those in jsonObject, then reloads the current
	/// language so they take effect.
	/// </summary>
	public static void UpdateConfiguration(JSONObject jsonObject)

	{

		TextOverrides.Clear();

		// An empty or non-object configuration drops every override and reloads the plain asset.
		if (!jsonObject.IsObject || jsonObject.list == null || jsonObject.list.Count == 0)

		{

			ServerOverrides = null;

			Load(Current);

			return;

		}



		LanguageType reloadLanguage = Current;

		ServerOverrides = jsonObject;



		foreach (KeyValuePair<string, JSONObject> pair in jsonObject)

		{

			LanguageType targetLanguage = LanguageType.Undefined;

			// The key is wrapped as a JSON string so StoreEnumIfValid can parse it into a
			// LanguageType; a key it cannot parse leaves Undefined, and that entry is skipped, as
			// is any non-array value.
			JSONObject objectKey = JSONObject.CreateStringObject(pair.Key);

			SerializationUtils.StoreEnumIfValid(objectKey, ref targetLanguage);

			if (targetLanguage == LanguageType.Undefined || !pair.Value.IsArray) continue;



			List<byte> data = new List<byte>();

			foreach (JSONObject attributes in pair.Value.list)

			{

				string line = attributes.str;

				if (string.IsNullOrEmpty(line)) continue;



				// The leading newline makes the first override row start on its own line once
				// LoadAsset concatenates it after the asset's last row.
				data.Add((byte) '\n');

				data.AddRange(System.Text.Encoding.UTF8.GetBytes(line));

			}

			TextOverrides[targetLanguage] = data.ToArray();

		}



		Load(reloadLanguage);

	}



	public static void Load(LanguageType language)

	{

		// Must be set before LoadAsset, which reads Current to find this language's override
		// bytes.
		Current = language;



		// Only Polish and Russian differ from the one/other plural rule.
		switch (language)

		{

			case LanguageType.Polish:

				getPluralId = GetPluralIdPolish;

				break;



			case LanguageType.Russian:

				getPluralId = GetPluralIdRussian;

				break;



			default:

				getPluralId = GetPluralIdWestern;

				break;

		}



		// Languages not listed here, such as German or Turkish, get a trailing full stop.
		switch (language)

		{

			case LanguageType.English:

				getRankText = GetRankTextEnglish;

				break;

			case LanguageType.Russian:

				getRankText = GetRankTextRussian;

				break;

			case LanguageType.Spanish:

			case LanguageType.Italian:

				getRankText = GetRankTextLatin;

				break;

			case LanguageType.Portuguese:

				getRankText = GetRankTextPortuguese;

				break;

			case LanguageType.French:

				getRankText = GetRankTextFrench;

				break;

			case LanguageType.Dutch:

				getRankText = GetRankTextDutch;

				break;

			case LanguageType.ChineseSimplified:

				getRankText = GetRankTextChinese;

				break;

			case LanguageType.Arabic:

				getRankText = GetRankTextPlain;

				break;

			default:

				getRankText = GetRankTextFullstop;

				break;

		}



		switch (language)

		{

			case LanguageType.Arabic:

				getFormattedDistance = GetFormattedDistanceArabic;

				break;

			case LanguageType.Russian:

				getFormattedDistance = GetFormattedDistanceRussian;

				break;

			default:

				getFormattedDistance = GetFormattedDistanceDefault;

				break;

		}



		// The asset is loaded by the enum name under Resources, e.g. "Languages/French".
		LoadAsset(Resources.Load<TextAsset>("Languages/" + language));



		// Generate the Arabic strings on demand: it's quite slow.

		if (language == LanguageType.Arabic)

		{

			ArabicTexts.Clear();

			// Iterates Texts rather than activeTexts, so reshaping starts from the freshly loaded
			// raw strings.
			foreach (KeyValuePair<string, string> text in Texts)

			{

				ArabicTexts[text.Key] = FixArabicText(text.Key, text.Value);

			}



			activeTexts = ArabicTexts;

		}

		else

		{

			activeTexts = Texts;

		}



		// Unobtrusive spacing changes just before some punctuation marks.

		if (language == LanguageType.French)

		{

			// Keys are copied first so the values can be reassigned without changing the
			// dictionary being enumerated.
			var keys = new List<string>(activeTexts.Keys);

			foreach (var key in keys)

			{

				activeTexts[key] = activeTexts[key].Replace(" !", "\u00a0!").Replace(" :", "\u00a0:").Replace(" ;", "\u00a0;");

			}

		}



		// The broadcast makes each TextHandler re-read its text and font for the new language.
		RefreshTextHandlers();



		if (LevelManager.IsPlaying && StateManager.UpAndRunning)

		{

			SingletonManager.StateManager.messenger.LanguageChanged();

		}



	}



	/// <summary>

	/// Apply translation cleanup and apply various manual fixes to NGUI's dumb Arabic magic.

	/// </summary>

	public static string FixArabicText (string key, string text)

	{

		// Don't touch some hinky replacement fields.

		if (key.StartsWith("notification") || key.StartsWith("social.invite.text") || key.StartsWith("rateapplication") || key == "social.you") return text;



		bool credits = key == "credits";

		if (credits)

		{

			// Some credits would crash, so we have to sub in some harmless characters first.

			text = text.Replace("[B0B0B0]", "一").Replace("[C0C0C0]", "二").Replace("[-]", "三");

		}



		// "{0}" is swapped for 〇 during the fix and restored afterwards, so string.Format can
		// still find the slot.
		var arabicized = ArabicFixer.Fix(text.Replace("{0}", "〇")).Replace("〇", "{0}");



		if (credits)

		{

			// Restores the credit markers in the reverse order of the earlier substitution.
			arabicized = arabicized.Replace("三", "[-]").Replace("二", "[C0C0C0]").Replace("一", "[B0B0B0]");

		}



		// Weird Eastern digits looked odd in this context, so they were replaced with normies.

		// The arabizer replaces normies with weird alien digits, so we replace them back.

		StringBuilder normalized = new StringBuilder();

		for (int i = 0; i < arabicized.Length; i++)

		{

			char c = arabicized[i];

			// Characters 1632–1641 map onto '0'–'9': for example, 1635 − 1632 + 48 = 51, which is
			// '3'.
			if (c >= 1632 && c <= 1641)

			{

				normalized.Append((char)(c - 1632 + 48)); // #NoDiscrimination

			}

			else

			{

				normalized.Append(c);

			}

		}



		return normalized.ToString();

	}



	private static void RefreshTextHandlers()

	{

		InformTextHandlers("RefreshLanguage");

	}



	/// <summary>
	/// Sends the message by method name to NGUI roots and, during play, to the 3D map hierarchy;
	/// objects without a matching method are ignored.
	/// </summary>
	private static void InformTextHandlers(string message)

	{

		UIRoot.Broadcast(message);



		if (LevelManager.IsPlaying && StateManager.UpAndRunning)

		{

			SingletonManager.StateManager.MenuManager.map3D.BroadcastMessage(message, SendMessageOptions.DontRequireReceiver);

		}

	}



	private static void LoadAsset(TextAsset languageDescription)

	{

		byte[] bytes = languageDescription.bytes;

		byte[] overrides;

		TextOverrides.TryGetValue(Current, out overrides);

		ByteReader reader = new ByteReader(bytes);



		// Override rows come after the asset bytes, so for a repeated key the override row is read
		// later and overwrites the asset's text.
		if (overrides != null && overrides.Length > 0)

		{

			byte[] concatenated = new byte[bytes.Length + overrides.Length];

			Array.Copy(bytes, concatenated, bytes.Length);

			Array.Copy(overrides, 0, concatenated, bytes.Length, overrides.Length);

			reader = new ByteReader(concatenated);

		}



		BetterList<string> header = reader.ReadCSV();

		// The file must begin with a KEY header; otherwise an error is logged and Texts keeps its
		// previous contents.
		if (header.size < 1 || header[0] != "KEY")

		{

			Debug.LogError("Invalid language description " + languageDescription.name);

			return;

		}



		// A COMMENTS second column shifts every value column right by one and raises the minimum
		// row width from 2 to 3.
		bool hasComments = header[1] == "COMMENTS";

		int commentsOffset = Convert.ToInt32(hasComments);

		int minColumns = 2 + commentsOffset;



		Texts.Clear();

		// Re-added after the clear so Literal keys keep resolving.
		Texts[LiteralKey] = "{0}";

		do

		{

			header = reader.ReadCSV();

			// In a do-while, continue jumps to the condition, so a null row ends the loop while a
			// short row is just skipped.
			if (header == null || header.size < minColumns)

				continue;



			if (header.size == minColumns)

			{

				Texts[header[0]] = header[1 + commentsOffset];

			}

			else

			{

				// Wider rows hold plural forms numbered from 1; with comments, the row [coins,
				// note, "{0} coin", "{0} coins"] yields coins#1 and coins#2.
				for (int i = 1; i < header.size - commentsOffset; i++)

				{

					Texts[header[0] + "#" + i] = header[i + commentsOffset];

				}

			}

		} while (header != null);



	}



	/// <summary>
	/// A missing key returns an empty string, unlike GetText, which returns the id itself.
	/// </summary>
	public static string FormatRawText (string id, params object[] args)

	{

		string text;

		return (activeTexts.TryGetValue(id, out text) ? string.Format(text, args) : string.Empty);

	}



	/// <summary>
	/// Resolves slotKey recursively and inserts its text as {0}.
	/// </summary>
	public static string GetText (string id, TextKey slotKey)

	{

		string text;

		if (activeTexts.TryGetValue(id, out text))

		{

			return string.Format(text, GetText(slotKey));

		}



		Debug.LogWarning("Missing text key: " + id);

		return id;

	}



	/// <summary>
	/// A missing key returns the id itself so the gap shows on screen; an empty id is returned
	/// without a warning.
	/// </summary>
	public static string GetText (string id, string param = null)

	{

		string text;



		if (activeTexts.TryGetValue(id, out text))

		{

			return string.Format(text, param);

		}



		if (!string.IsNullOrEmpty(id))

		{

			Debug.LogWarning("Missing text key: " + id);

		}

		return id;

	}



	/// <summary>
	/// Reads the plural form for quantity, e.g. GetText("x", 3) reads "x#2" in Russian; if that is
	/// absent, it falls back to the plain key with the number as a string parameter.
	/// </summary>
	public static string GetText (string id, int quantity)

	{

		string text;

		if (activeTexts.TryGetValue(id + "#" + getPluralId(quantity), out text))

			return string.Format(text, quantity);



		return GetText(id, quantity.ToString());

	}



	/// <summary>
	/// Dispatches on what the key carries: quantity first, then a nested key, then the plain string
	/// parameter.
	/// </summary>
	public static string GetText (TextKey key)

	{

		return key.quantity != null ? GetText(key.id, key.quantity.Value) 

				: key.slotKey != null ? GetText(key.id, key.slotKey)

				: GetText(key.id, key.param);

	}



	public static bool HasText (string id)

	{

		return activeTexts.ContainsKey(id);

	}



	private delegate string GetRankTextLogic (int rank);

	private static GetPluralIdLogic getPluralId;

	private static GetRankTextLogic getRankText;



	/// <summary>
	/// Needs Load to have run, since Load sets the delegate.
	/// </summary>
	public static string GetRankText (int rank)

	{

		return getRankText(rank);

	}



	/// <summary>
	/// Teens take "th" (11 → "11th", 113 → "113th"); otherwise the last digit picks the suffix,
	/// e.g. 22 → "22nd".
	/// </summary>
	public static string GetRankTextEnglish (int rank)

	{

		// Every rank and distance formatter clears the shared Formatter first and returns a
		// ToString copy.
		Formatter.Remove(0, Formatter.Length);

		AppendInteger(Formatter, rank, 0);

		if (rank / 10 % 10 == 1)

		{

			Formatter.Append("th");

		}

		else switch (rank % 10)

			{

				case 1:

					Formatter.Append("st");

					break;



				case 2:

					Formatter.Append("nd");

					break;



				case 3:

					Formatter.Append("rd");

					break;



				default:

					Formatter.Append("th");

					break;

			}



		return Formatter.ToString();

	}



	public static string GetRankTextLatin (int rank)

	{

		Formatter.Remove(0, Formatter.Length);

		AppendInteger(Formatter, rank, 0);

		Formatter.Append("º");

		return Formatter.ToString();

	}



	public static string GetRankTextPortuguese (int rank)

	{

		Formatter.Remove(0, Formatter.Length);

		AppendInteger(Formatter, rank, 0);

		Formatter.Append(".º");

		return Formatter.ToString();

	}



	/// <summary>
	/// Gives "1er" for first place and "2e", "3e" and so on for the rest.
	/// </summary>
	public static string GetRankTextFrench (int rank)

	{

		Formatter.Remove(0, Formatter.Length);

		AppendInteger(Formatter, rank, 0);

		Formatter.Append(rank == 1 ? "er" : "e");

		return Formatter.ToString();

	}



	public static string GetRankTextDutch (int rank)

	{

		Formatter.Remove(0, Formatter.Length);

		AppendInteger(Formatter, rank, 0);

		Formatter.Append("e");

		return Formatter.ToString();

	}



	/// <summary>
	/// Renders the rank as a number sign followed by the digits, e.g. "#5".
	/// </summary>
	public static string GetRankTextRussian (int rank)

	{

		Formatter.Remove(0, Formatter.Length);

		Formatter.Append('#');

		AppendInteger(Formatter, rank, 0);

		return Formatter.ToString();

	}



	/// <summary>
	/// Wraps the number, e.g. 3 → "第3名".
	/// </summary>
	public static string GetRankTextChinese (int rank)

	{

		Formatter.Remove(0, Formatter.Length);

		Formatter.Append('第');

		AppendInteger(Formatter, rank, 0);

		Formatter.Append('名');

		return Formatter.ToString();

	}



	public static string GetRankTextFullstop (int rank)

	{

		Formatter.Remove(0, Formatter.Length);

		AppendInteger(Formatter, rank, 0);

		Formatter.Append(".");

		return Formatter.ToString();

	}



	public static string GetRankTextPlain (int rank)

	{

		Formatter.Remove(0, Formatter.Length);

		AppendInteger(Formatter, rank, 0);

		return Formatter.ToString();

	}



	public static string ToUpper (string text)

	{

		return text.ToUpper(current == LanguageType.Turkish ? TurkishCultureInfo : CultureInfo.InvariantCulture);

	}



	/// <summary>
	/// Picks the largest unit that has reached 3: 2 days 5 hours → 53 hours, 2 minutes 30 seconds →
	/// 150 seconds, and a negative span → 0 seconds.
	/// </summary>
	public static TextKey GetFriendlyTimeAgo (TimeSpan timeSpan)

	{

		if (timeSpan.Ticks < 0) return new TextKey("time.secondsago", 0);

		if (timeSpan.Days >= 3) return new TextKey("time.daysago", timeSpan.Days);

		if (timeSpan.TotalHours >= 3) return new TextKey("time.hoursago", (int) timeSpan.TotalHours);

		if (timeSpan.TotalMinutes >= 3) return new TextKey("time.minutesago", (int) timeSpan.TotalMinutes);

		return new TextKey("time.secondsago", (int) timeSpan.TotalSeconds);

	}



	/// <summary>
	/// A shared scratch builder, so formatter calls must not nest while one is filling it.
	/// </summary>
	private static readonly StringBuilder Formatter = new StringBuilder();

	private static readonly List<char> IntegerDigits = new List<char>();

	/// <summary>
	/// Writes value in decimal, zero-padded to at least digits characters: (7, 2) → "07", (0, 0) →
	/// "0", (123, 2) → "123". Digits are collected least significant first, then appended in
	/// reverse.
	/// </summary>
	private static void AppendInteger (StringBuilder builder, int value, int digits)

	{

		IntegerDigits.Clear();

		for (int digit = 0; digit < digits || value != 0; value /= 10, digit++)

		{

			IntegerDigits.Add((char) ('0' + (value % 10)));

		}



		if (IntegerDigits.Count == 0)

		{

			builder.Append('0');

		}

		else

		{

			for (int i = IntegerDigits.Count - 1; i >= 0; i--)

			{

				builder.Append(IntegerDigits[i]);

			}

		}

	}



	/// <summary>
	/// For example, 3725.456 s gives 372546 hundredths, which formats as "01:02:05.46" with hours
	/// shown; without includeHours, minutes wrap at 60 and it formats as "02:05.46".
	/// </summary>
	public static string GetFormattedTimespan (float fractionalSeconds, bool includeFractions = true, bool includeHours = false)

	{

		int hundredths = Mathf.RoundToInt(fractionalSeconds * 100);

		Formatter.Remove(0, Formatter.Length);



		if (includeHours)

		{

			AppendInteger(Formatter, hundredths / 6000 / 60, 2);

			Formatter.Append(':');

		}



		AppendInteger(Formatter, (hundredths / 6000) % 60, 2);

		Formatter.Append(':');

		AppendInteger(Formatter, (hundredths / 100) % 60, 2);



		if (includeFractions)

		{

			Formatter.Append('.');

			AppendInteger(Formatter, hundredths % 100, 2);

		}



		return Formatter.ToString();

	}



	private delegate string GetFormattedDistanceLogic (int distanceInMeters);

	private static GetFormattedDistanceLogic getFormattedDistance;

	public static string GetFormattedDistance (int distanceInMeters)

	{

		return getFormattedDistance(distanceInMeters);

	}



	private static string GetFormattedDistanceDefault (int distanceInMeters)

	{

		Formatter.Remove(0, Formatter.Length);

		AppendInteger(Formatter, distanceInMeters, 0);

		Formatter.Append(" m");

		return Formatter.ToString();

	}



	private static string GetFormattedDistanceRussian (int distanceInMeters)

	{

		Formatter.Remove(0, Formatter.Length);

		AppendInteger(Formatter, distanceInMeters, 0);

		Formatter.Append(" м");

		return Formatter.ToString();

	}



	private static string GetFormattedDistanceArabic (int distanceInMeters)

	{

		Formatter.Remove(0, Formatter.Length);

		// Arabic puts the unit before the number.
		Formatter.Append("م ");

		AppendInteger(Formatter, distanceInMeters, 0);

		return Formatter.ToString();

	}



	/// <summary>
	/// Builds the key from the lowercased enum name, as "bird.&lt;name&gt;.name".
	/// </summary>
	public static TextKey GetBirdName (BirdType birdType)

	{

		return new TextKey("bird." + birdType.ToString().ToLower() + ".name");

	}



	public static TextKey GetLevelName (LevelIdentifier levelIdentifier)

	{

		return new TextKey("levelname." + levelIdentifier.ToString().ToLower());

	}



	public static string GetNotificationBirdName (string prefix, BirdType birdType)

	{

		string value = birdType.ToString().ToLower();

		string text;

		// Uses a prefix-specific variant when one exists, otherwise the bird's standard name.
		return (activeTexts.TryGetValue(prefix + "." + value, out text) ? text : GetText(GetBirdName(birdType)));

	}



	public static string GetNotificationWorldName (string prefix, Generation.World world)

	{

		string value = world.ToString().ToLower();

		string text;

		// The null cast selects the string-parameter GetText overload for the "levelname.<world>"
		// fallback.
		return (activeTexts.TryGetValue(prefix + "." + value, out text) ? text : GetText("levelname." + value, (string)null));

	}

}
