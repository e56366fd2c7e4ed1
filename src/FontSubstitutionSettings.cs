/*
 * Holds a settings asset that pairs seven Unity marker fonts with FreetypeFont counterparts and
 * picks a marker for a given font style and language. Init loads the asset from Resources into a
 * static field and registers each marker/FreetypeFont pair with FontManager. GetReplacement reads
 * the same static instance, so Init must have run first. The markers it returns are the same keys
 * that Init registered, so text given a returned marker resolves to the paired FreetypeFont.
 */
using UnityEngine;

public class FontSubstitutionSettings : ScriptableObject
{
    public Font westernComicMarker;
    public Font easternComicMarker;
    public Font alphabeticMarker;
    public Font arabicMarker;
    public Font chineseMarker;
    public Font japaneseMarker;
    public Font koreanMarker;

    public FreetypeFont westernComic;
    public FreetypeFont easternComic;
    public FreetypeFont alphabetic;
    public FreetypeFont arabic;
    public FreetypeFont chinese;
    public FreetypeFont japanese;
    public FreetypeFont korean;

    /// <summary>
    /// Cached asset shared by Init and GetReplacement; it stays null until Init has run.
    /// </summary>
    private static FontSubstitutionSettings instance;

    public static void Init()
    {
        // A second call returns here, so the seven mappings are registered only once.
        if (instance != null)
        {
            return;
        }

        // The asset must be named FontSubstitutionSettings and sit in a Resources folder.
        instance = Resources.Load<FontSubstitutionSettings>("FontSubstitutionSettings");

        // Each call uses the marker font as the key for its FreetypeFont; the markers handed out
        // by GetReplacement are these same keys.
        FontManager.AddFreetypeMapping(instance.westernComicMarker, instance.westernComic);
        FontManager.AddFreetypeMapping(instance.easternComicMarker, instance.easternComic);
        FontManager.AddFreetypeMapping(instance.alphabeticMarker, instance.alphabetic);
        FontManager.AddFreetypeMapping(instance.arabicMarker, instance.arabic);
        FontManager.AddFreetypeMapping(instance.chineseMarker, instance.chinese);
        FontManager.AddFreetypeMapping(instance.japaneseMarker, instance.japanese);
        FontManager.AddFreetypeMapping(instance.koreanMarker, instance.korean);
    }

    /// <summary>
    /// The language picks the outer case and the font type picks the inner one. Only Squada, Russo,
    /// Time and Distance get a marker; any other font type returns null. For example, Distance maps
    /// to arabicMarker for Arabic, easternComicMarker for Russian and westernComicMarker for
    /// Chinese, Japanese or Korean.
    /// </summary>
    public static Font GetReplacement(FontType fontType, LanguageType language)
    {
        switch (language)
        {
            // Arabic is the only language where Distance shares the script marker with Squada and
            // Russo.
            case LanguageType.Arabic:
                switch (fontType)
                {
                    case FontType.Squada:
                    case FontType.Russo:
                    case FontType.Distance:
                        return instance.arabicMarker;
                    case FontType.Time:
                        return instance.westernComicMarker;
                    default:
                        return null;
                }
            // Chinese, Japanese and Korean follow one pattern: Squada and Russo get the language's
            // own marker, and Time and Distance get westernComicMarker.
            case LanguageType.ChineseSimplified:
                switch (fontType)
                {
                    case FontType.Squada:
                    case FontType.Russo:
                        return instance.chineseMarker;
                    case FontType.Time:
                    case FontType.Distance:
                        return instance.westernComicMarker;
                    default:
                        return null;
                }
            case LanguageType.Japanese:
                switch (fontType)
                {
                    case FontType.Squada:
                    case FontType.Russo:
                        return instance.japaneseMarker;
                    case FontType.Time:
                    case FontType.Distance:
                        return instance.westernComicMarker;
                    default:
                        return null;
                }
            case LanguageType.Korean:
                switch (fontType)
                {
                    case FontType.Squada:
                    case FontType.Russo:
                        return instance.koreanMarker;
                    case FontType.Time:
                    case FontType.Distance:
                        return instance.westernComicMarker;
                    default:
                        return null;
                }
            // Polish and Turkish share one table, with Squada on the eastern comic marker and
            // Russo on the alphabetic marker.
            case LanguageType.Polish:
            case LanguageType.Turkish:
                switch (fontType)
                {
                    case FontType.Squada:
                        return instance.easternComicMarker;
                    case FontType.Russo:
                        return instance.alphabeticMarker;
                    case FontType.Time:
                    case FontType.Distance:
                        return instance.westernComicMarker;
                    default:
                        return null;
                }
            // Russian matches Polish and Turkish except that Distance also uses
            // easternComicMarker.
            case LanguageType.Russian:
                switch (fontType)
                {
                    case FontType.Squada:
                    case FontType.Distance:
                        return instance.easternComicMarker;
                    case FontType.Russo:
                        return instance.alphabeticMarker;
                    case FontType.Time:
                        return instance.westernComicMarker;
                    default:
                        return null;
                }
            // Every language without its own case uses westernComicMarker for Squada, Time and
            // Distance, and alphabeticMarker for Russo.
            default:
                switch (fontType)
                {
                    case FontType.Squada:
                    case FontType.Time:
                    case FontType.Distance:
                        return instance.westernComicMarker;
                    case FontType.Russo:
                        return instance.alphabeticMarker;
                    default:
                        return null;
                }
        }
    }
}
