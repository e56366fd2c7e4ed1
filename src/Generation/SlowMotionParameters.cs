/*
 * Editor-serialized per-area settings for slow-motion placement. The generator reads them through
 * the IToggleable, IProbability and IProviderParameters getters, while SlowMotionProvider reads
 * minimumDistance directly as the spacing between pickups.
 */
using UnityEngine;

namespace Generation
{
    /// <summary>
    /// Generate parameters to appear in the editor.
    /// </summary>
    [System.Serializable]
    public class SlowMotionParameters : IProviderParameters, IToggleable, IProbability
    {
        public bool enabled;
        public ItemPlacement itemPlacement;

        /// <summary>
        /// Range keeps the inspector value between 1 and 30.
        /// </summary>
        [Range(1, 30)]
        public float duration = 8;

        [Probability(1, 0, 0.1f)]
        public float probability = 0.5f;

        // Only place a set of items every so many units
        public float minimumDistance = 50;
        /// <summary>
        /// Spacing from already placed collectibles, returned by DistanceToCollectibles.
        /// </summary>
        public float distanceToExistingCollectibles = 5;
        /// <summary>
        /// Spacing from existing hazards, returned by DistanceToHazards.
        /// </summary>
        public float distanceToExistingHazards = 3;

        public SlowMotionParameters()
        {
            
        }
        
        public float Probability
        {
            get
            {
                return probability;
            }
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
        }

        public ItemPlacement ItemPlacement
        {
            get
            {
                return itemPlacement;
            }
        }

        public float DistanceToCollectibles
        {
            get
            {
                return distanceToExistingCollectibles;
            }
        }

        public float DistanceToHazards
        {
            get
            {
                return distanceToExistingHazards;
            }
        }
    }

}
