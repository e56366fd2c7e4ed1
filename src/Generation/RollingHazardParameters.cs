/*
 * Serializable per-area settings for rolling hazards, read by RollingHazardProvider and exposed
 * through the shared parameter interfaces. Unlike BoostParameters, both clearance distances are
 * fixed at zero.
 */
using System;
using UnityEngine;
using Random = System.Random;

namespace Generation
{
    [Serializable]
    public class RollingHazardParameters : IProviderParameters, IToggleable, IProbability
    {
        public bool enabled;

        public ItemPlacement itemPlacement;

        [Probability(10, 0, 1)]
        public float probability = 0.5f;

        /// <summary>
        /// Offset from the area start before which RollingHazardProvider rejects points.
        /// </summary>
        public float firstBushAt;

        public float minimumDistance = 50;


        [Range(0f, 10f)]
        public float speedMultiplier = 1f;

        [Range(0.5f, 10f)]
        public float scale = 2;

        /// <summary>
        /// Lerped by a random value and multiplied into scale for each hazard; the default (1,1)
        /// leaves scale unchanged.
        /// </summary>
        public Range randomScaleMultiplier = new Range(1, 1);

        public bool ReverseDirection = false;

        public bool enableOvertake = false;

        /// <summary>
        /// Passed unchanged, with absoluteOvertakeMeters, into RollingHazardData.
        /// </summary>
        public float overtakeDistance = -3f;

        public float absoluteOvertakeMeters = -1f;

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
                return 0;
            }
        }

        public float DistanceToHazards
        {
            get
            {
                return 0;
            }
        }
    }
}
