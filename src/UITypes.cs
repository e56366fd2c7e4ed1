/// <summary>
/// Enumerates UI-related choices: font families plus time and distance fonts, with Unset at 1000,
/// analytics event categories, supported languages with Undefined at -1, shop product kinds, shop
/// dialog currencies, speaking characters, screen sides, and the app stores that rating prompts
/// target.
/// </summary>
public enum FontType
{
    Squada,
    Russo,
    Time,
    Distance,
    Unset = 1000
}

public enum GoogleAnalyticsCategory
{
    Account,
    Social,
    Notifications,
    UI,
    Settings,
    Shop,
    Progress,
    Gameplay,
    Tutorial,
    Ads
}

public enum LanguageType
{
    Arabic,
    German,
    English,
    Spanish,
    French,
    Korean,
    Italian,
    Dutch,
    Japanese,
    Polish,
    Portuguese,
    Russian,
    Finnish,
    Turkish,
    ChineseSimplified,
    Undefined = -1
}

public enum ProductType
{
    Hidden,
    BasicPurchase,
    NewUserOffer,
    WingsRefill,
    CoinDoubler,
    ExtraWings
}

public enum ShopDialogType
{
    Coins,
    Keys
}

public enum SpeechCharacter
{
    Franky,
    Frida,
    Brainy,
    Ramses,
    PinkBat,
    Rocky,
    EvilDoctor,
    Phoenix,
    Dragon
}

public enum UIScreenPosition
{
    Right,
    Left
}

public enum UniRateMarketType
{
    GooglePlay,
    AmazonAppstore
}
