/*
 * Checks that a seeded RandomizerFactory gives a repeatable stream. Twenty draws from Int(0, 1000)
 * match for the same seed, differ for another seed, and stay within 0 to 999, so the upper bound
 * is exclusive.
 */
using System.Collections.Generic;
using System.Linq;
using Generation.Randomness;
using Xunit;

public class RandomizerTests
{
    static List<int> Sequence(int seed)
    {
        IRandomizer randomizer = new RandomizerFactory(seed).Instantiate();
        return Enumerable.Range(0, 20).Select(i => randomizer.Int(0, 1000)).ToList();
    }

    [Fact]
    public void LevelSeedGivesTheSameSequenceForTheSameSeedAndAnotherForAnother()
    {
        Assert.Equal(Sequence(42), Sequence(42));
        Assert.NotEqual(Sequence(42), Sequence(43));
        Assert.All(Sequence(7), v => Assert.InRange(v, 0, 999));
    }
}
