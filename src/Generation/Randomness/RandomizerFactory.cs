/*
 * Hands out LFSR randomizers, each seeded with the next value of one seeded System.Random, so the
 * same seed and the same order of Instantiate calls reproduce the same randomizers.
 */
using System;

namespace Generation.Randomness {
    public class RandomizerFactory {
        private Random random;
        public RandomizerFactory(int seed) {
            random = new Random(seed);
        }
        public IRandomizer Instantiate() {
            return new RandomizerLFSR(random.Next());
        }
    }
}
