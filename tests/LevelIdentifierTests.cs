/*
 * Checks that LevelIdentifier compares by value. Separate instances from the same LevelParameters
 * are equal under ==, != and Equals, hash alike and share one dictionary key, while a changed name
 * or version is a different level. Also covered are null comparisons, the Disabled identifier,
 * which level types count as challenge levels, the identifier LevelManager returns for a
 * registered level resource, and GameProgress lookups through a fresh identifier.
 */
using System.Collections.Generic;
using Generation;
using UnityEngine;
using Xunit;

// A level is known by name and version: LevelParameters.Identifier builds a new LevelIdentifier on every call,
// and the level manager, the map and the replays compare them with == and keep them as keys.
public class LevelIdentifierTests
{
    private static LevelParameters Parameters(string name, int version, LevelType type)
    {
        // World is fixed, so only name, version and type vary between the identifiers the tests
        // compare.
        return new LevelParameters { levelName = name, version = version, levelType = type, world = World.Tropic };
    }

    [Fact]
    public void Identifier_built_twice_is_the_same_level()
    {
        LevelParameters parameters = Parameters("Tropic", 7, LevelType.Endless);
        LevelIdentifier a = parameters.Identifier;
        LevelIdentifier b = parameters.Identifier;

        // NotSame shows the getter builds a new object on each call, so the checks below compare
        // values and not references.
        Assert.NotSame(a, b);
        Assert.True(a == b);
        Assert.False(a != b);
        Assert.True(a.Equals(b));
        Assert.Equal(a.GetHashCode(), b.GetHashCode());
        // With version 7, ToString gives the bare name, so the version does not appear in it.
        Assert.Equal("Tropic", a.ToString());
    }

    [Theory]
    [InlineData("Tropic", 8)]
    [InlineData("Mountains", 7)]
    public void Another_name_or_version_is_another_level(string name, int version)
    {
        LevelIdentifier tropic = Parameters("Tropic", 7, LevelType.Endless).Identifier;
        LevelIdentifier other = Parameters(name, version, LevelType.Endless).Identifier;

        Assert.True(tropic != other);
        Assert.False(tropic.Equals(other));
    }

    [Fact]
    public void Comparing_with_null_is_safe()
    {
        LevelIdentifier level = Parameters("Tropic", 7, LevelType.Endless).Identifier;
        LevelIdentifier none = null;

        // The overloaded == must accept null on either side without throwing and treat two nulls
        // as equal.
        Assert.True(none == null);
        Assert.False(level == none);
        Assert.True(none != level);
        Assert.False(level.Equals(null));
    }

    [Fact]
    public void Identifiers_of_one_level_share_a_dictionary_entry()
    {
        LevelParameters parameters = Parameters("Arctic", 2, LevelType.Endless);
        var bestDistances = new Dictionary<LevelIdentifier, float>();

        // Two separate identifier instances for one level address the same entry, so 150 replaces
        // 120 and the count stays one.
        bestDistances[parameters.Identifier] = 120f;
        bestDistances[parameters.Identifier] = 150f;

        Assert.Single(bestDistances);
        Assert.Equal(150f, bestDistances[parameters.Identifier]);
        // Arctic version 3 is a different key, so a new version of a level does not find values
        // stored for the old one.
        Assert.False(bestDistances.ContainsKey(Parameters("Arctic", 3, LevelType.Endless).Identifier));
    }

    [Fact]
    public void Disabled_level_and_challenge_levels()
    {
        // Each Disabled call builds an identifier, and two of them compare equal.
        Assert.True(LevelIdentifier.Disabled() == LevelIdentifier.Disabled());
        Assert.Equal(LevelType.Disabled, LevelIdentifier.Disabled().levelType);
        // Stunt and Racing levels are challenge levels; Endless and Tutorial levels are not.
        Assert.True(Parameters("Stunt1", 1, LevelType.Stunt).Identifier.IsChallengeLevel);
        Assert.True(Parameters("Race1", 1, LevelType.Racing).Identifier.IsChallengeLevel);
        Assert.False(Parameters("Tropic", 1, LevelType.Endless).Identifier.IsChallengeLevel);
        Assert.False(Parameters("Tutorial", 1, LevelType.Tutorial).Identifier.IsChallengeLevel);
    }

    // LevelManager hands out one identifier per level resource; LoadLevel keeps the loaded level only while
    // its parameters' Identifier == the requested one (LevelManager.cs:74).
    [Fact]
    public void Level_manager_identifier_matches_the_level_resource()
    {
        GameObject levelObject;
        // CreatingAssets is on only while the level object is built, and finally clears it even if
        // construction throws, so later code does not run with the flag set.
        EngineHost.CreatingAssets = true;
        try
        {
            levelObject = new GameObject("IdentityTestStunt");
            levelObject.AddComponent<LevelInstance>().levelParameters = Parameters("IdentityTestStunt", 3, LevelType.Stunt);
        }
        finally
        {
            EngineHost.CreatingAssets = false;
        }
        // Registering under "Levels/" plus the level name lets GetLevelIdentifier find the
        // resource by that name.
        Resources.Register("Levels/IdentityTestStunt", levelObject);
        LevelInstance level = levelObject.GetComponent<LevelInstance>();

        LevelIdentifier identifier = LevelManager.GetLevelIdentifier("IdentityTestStunt");

        Assert.True(identifier == level.levelParameters.Identifier);
        // Same shows the manager keeps one identifier per resource and returns that same instance
        // on the next call.
        Assert.Same(identifier, LevelManager.GetLevelIdentifier("IdentityTestStunt"));
        Assert.True(identifier.IsChallengeLevel);
        // Changing the version after the identifier was handed out makes the resource's current
        // Identifier differ from it, because equality follows the version.
        level.levelParameters.version = 4;
        Assert.True(identifier != level.levelParameters.Identifier);
        // An empty name yields the Disabled identifier.
        Assert.True(LevelManager.GetLevelIdentifier(string.Empty) == LevelIdentifier.Disabled());
    }

    // The saved progress finds a level again through another identifier of it.
    [Fact]
    public void Progress_recognises_the_level_through_another_identifier()
    {
        var progress = new GameProgress();
        LevelParameters parameters = Parameters("ProgressTestStunt", 5, LevelType.Stunt);

        // The level is marked through one instance and queried through others, so GameProgress
        // must match by value; a different name stays unrevealed.
        progress.MarkLockedLevelAsRevealed(parameters.Identifier);

        Assert.True(progress.LockedLevelHasBeenRevealed(parameters.Identifier));
        Assert.False(progress.LockedLevelHasBeenRevealed(Parameters("OtherStunt", 5, LevelType.Stunt).Identifier));
    }
}
