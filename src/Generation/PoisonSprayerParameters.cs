/*
 * Serializable poison-sprayer settings for one area, exposed through toggle, probability and
 * provider-parameter interfaces so shared hazard code can read them.
 */
using System;

namespace Generation {
    [Serializable]
    public class PoisonSprayerParameters : IProviderParameters, IToggleable, IProbability {
        public bool enabled;
        public ItemPlacement itemPlacement;
        /// <summary>
        /// Distance past the area's start before any sprayer may be placed, checked by
        /// PoisonSprayerProvider.IsValidPoint.
        /// </summary>
        public float firstSprayerAt;
        [Probability(1f, 0f, 1f)]
        public float probability = 0.5f;
        /// <summary>
        /// Returned by PoisonSprayerProvider.MinimumDistance as the spacing used for sprayers.
        /// </summary>
        public float minimumDistance = 50;
        public float distanceToExistingCollectibles = 5;
        public float distanceToExistingHazards = 3;

        public float Probability {
            get { return probability; }
        }

        public bool Enabled {
            get { return enabled; }
        }

        public ItemPlacement ItemPlacement {
            get { return itemPlacement; }
        }

        public float DistanceToCollectibles {
            get { return distanceToExistingCollectibles; }
        }

        public float DistanceToHazards {
            get { return distanceToExistingHazards; }
        }
    }
}
