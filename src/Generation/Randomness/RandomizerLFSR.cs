/*
 * Builds a repeatable pseudo-random generator from two shift registers, each with its own feedback
 * mask. Their outputs are XORed into a non-negative int. Floats, ranged ints, probability tests
 * and weighted picks all come from that int. Every draw advances the state, so results depend on
 * both the seed and the order of calls.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Support.Weight;
using UnityEngine;

namespace Generation.Randomness {
    public class RandomizerLFSR : IRandomizer {
        
        private const uint MASK_31 = 2052834019;
        private const uint MASK_32 = 3032273756;

        private uint lfsr32;
        private uint lfsr31;

        public RandomizerLFSR(int seed) {
            UpdateSeed(seed);
        }

        public void UpdateSeed(int seed) {
            // The seed is mixed by xor-shifting and multiplying, then mixed again for the second
            // register, so the two registers start from different states; int overflow wraps
            // because C# arithmetic is unchecked by default.
            seed = ((seed >> 16) ^ seed) * 0x45d9f3b;
            lfsr31 = (uint)seed;
            seed = ((seed >> 16) ^ seed) * 0x45d9f3b;
            seed = (seed >> 16) ^ seed;
            lfsr32 = (uint)(seed + 1);
        }

        /// <summary>
        /// Each step shifts right one bit and XORs in the mask only when the bit shifted out was 1;
        /// a state of zero stays zero.
        /// </summary>
        private uint ShiftLSFR(ref uint lfsr, uint mask) {
            bool bit = (lfsr & 1) == 1;
            lfsr >>= 1;
            if (bit) lfsr ^= mask;
            return lfsr;
        }

        public float Float(Range range) {
            return Float(range.minimum, range.maximum);
        }

        public float Float(float minimum, float maximum) {
            // Float() lies in [0, 1], so the result spans minimum to maximum, both ends included.
            return minimum + Float() * (maximum - minimum);
        }

        public int Int(int minimum, int maximum, bool includeLast) {
            // includeLast widens the exclusive upper bound by one, reversed bounds are swapped,
            // and an empty range returns 0 rather than minimum. For example, Int(3, 5, false)
            // gives 3 or 4, and Int(5, 5, false) gives 0.
            if (includeLast) maximum++;
            if (minimum > maximum) {
                int t = minimum;
                minimum = maximum;
                maximum = t;
            }
            if (minimum >= maximum)
                return 0;
            int range = maximum - minimum;
            return minimum + RandomInt() % range;
        }

        public int Int(Range range, bool includeLast) {
            // The float bounds are truncated toward zero before use.
            return Int((int)range.minimum, (int)range.maximum, includeLast);
        }

        public T Weighted<T>(List<T> weightedList) where T : IWeighted {
            float totalWeight = GetTotalWeight(weightedList);
            float weightsSoFar = 0;
            // A draw along the total weight is matched against running sums: with weights 1 and 3,
            // a draw of 2.5 passes the first sum of 1 and lands within 4, so the second item wins.
            // An empty list has total 0, nothing matches, and the exception is thrown.
            float random = Float(0, totalWeight);
            foreach (T weighted in weightedList) {
                weightsSoFar += weighted.Weight;
                if (random <= weightsSoFar) return weighted;
            }
            throw new System.Exception("Could not find a random object from list " + weightedList);
        }

        public int WeightedIndex<T>(List<T> weightedList) where T : IWeighted {
            float totalWeight = GetTotalWeight(weightedList);
            float weightsSoFar = 0;
            float random = Float(0, totalWeight);
            int index = 0;
            foreach (T weighted in weightedList) {
                weightsSoFar += weighted.Weight;
                if (random <= weightsSoFar) return index;
                index++;
            }
            throw new System.Exception("Could not find a random object from list " + weightedList);
        }

        private float GetTotalWeight<T>(List<T> weightedList) where T : IWeighted {
            float totalWeight = 0;
            foreach (T weighted in weightedList) totalWeight += weighted.Weight;
            return totalWeight;
        }

        public bool Test(IProbability probability) {
            return Float() < probability.Probability;
        }

        public float Float() {
            // RandomInt is never negative and at most int.MaxValue, so this stays within [0, 1].
            return RandomInt() / (float)int.MaxValue;
        }

        private int RandomInt() {
            // lfsr32 advances twice per call and lfsr31 once; masking with int.MaxValue clears the
            // sign bit so the result is never negative.
            ShiftLSFR(ref lfsr32, MASK_32);
            var part1 = ShiftLSFR(ref lfsr32, MASK_32);
            var part2 = ShiftLSFR(ref lfsr31, MASK_31);
            return (int) ((part1 ^ part2) & int.MaxValue);
        }
    }
}
