/*
 * Checks how Language.GetText turns a TextKey into English text once the English table is loaded.
 * Parameters fill slots, a numeric quantity picks the singular or plural form, and a TextKey
 * passed as a parameter is resolved before formatting. Level names come from the identifier, and
 * an unknown key reads as its own id.
 */
using System;
using Generation;
using Xunit;

// Language.GetText(TextKey) with the small English table in src/Resources/Languages/English.csv.
public class LanguageTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so the table is loaded before every test.
    /// </summary>
    public LanguageTests()
    {
        Language.Load(LanguageType.English);
    }

    [Fact]
    public void Key_with_a_parameter_is_formatted()
    {
        Assert.Equal("250 m", Language.GetText(new TextKey("quantity.meter", "250")));
    }

    [Fact]
    public void Key_with_a_quantity_takes_the_plural_form()
    {
        Assert.Equal("1 day ago", Language.GetText(new TextKey("time.daysago", 1)));
        Assert.Equal("4 days ago", Language.GetText(Language.GetFriendlyTimeAgo(TimeSpan.FromDays(4))));
        // 25 hours is expected to stay in hours and not become one day.
        Assert.Equal("25 hours ago", Language.GetText(Language.GetFriendlyTimeAgo(TimeSpan.FromHours(25))));
        // A negative span of one second is expected to read as zero seconds, not as a negative
        // count.
        Assert.Equal("0 seconds ago", Language.GetText(Language.GetFriendlyTimeAgo(TimeSpan.FromSeconds(-1))));
    }

    [Fact]
    public void Quantity_of_a_text_without_plural_forms_is_its_parameter()
    {
        // With no plural forms in the text, the number 30 is used only as the slot's value in the
        // result.
        Assert.Equal("+30", Language.GetText(new TextKey("map.pluscoins", 30)));
    }

    [Fact]
    public void Key_in_a_slot_is_resolved_first()
    {
        var key = new TextKey("profile.choose.lastupdate", Language.GetFriendlyTimeAgo(TimeSpan.FromHours(5)));

        Assert.Equal("Last update: 5 hours ago", Language.GetText(key));
    }

    [Fact]
    public void Level_name_comes_from_the_identifier()
    {
        var tropic = new LevelIdentifier("Tropic", 1, LevelType.Endless, World.Tropic);

        Assert.Equal("Tropic", Language.GetText(Language.GetLevelName(tropic)));
    }

    [Fact]
    public void Missing_key_reads_as_its_id()
    {
        Assert.Equal("no.such.key", Language.GetText(new TextKey("no.such.key")));
    }
}
