/*
 * Serializable per-area settings for boost placement. The collectible placement code reads them
 * through the provider-parameter, toggle and probability interfaces. The interface properties are
 * read-only views of the public fields.
 */
using System;
using UnityEngine;
namespace Generation
{
    [Serializable]
    public class BoostParameters : IProviderParameters, IToggleable, IProbability
    {
        public bool enabled;

        public ItemPlacement itemPlacement;

        [Probability(1, 0, 1)]
        public float probability = 0.5f;

        public float firstBoostAt;

        public float minimumDistance = 50;

        /// <summary>
        /// When true, ground points skip the slope check done by BoostProvider.AscendsAt.
        /// </summary>
        public bool ignoreGroundAngle = false;

        [Range(0.05f, 0.5f)]
        public float slopeThreshold = 0.1f;

        public float distanceToExistingCollectibles = 8.0f;

        public float distanceToExistingHazards = 8.0f;

        public float Probability
		{ 
			get { 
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
