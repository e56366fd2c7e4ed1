/*
 * Supplies balloon collectibles to the generic collectible provider. BalloonParameters exposes
 * each area's settings through the provider interfaces, with probability fixed at 1.
 * BalloonProvider keeps no spacing from other items or from the area start, accepts every segment,
 * and rejects only points before the area start. Its data merges generated and customized points
 * and draws them in orange.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
	public class BalloonData : PointData
	{
		public static Color color = new Color(1, 0.5f, 0);

		/// <summary>
		/// The third base argument is passed through unchanged to PointData.
		/// </summary>
		public BalloonData(List<ProviderPoint> balloons) :
			base(balloons, BalloonData.color, 3)
		{
		}
	}

	[System.Serializable]
	public class BalloonParameters : IProviderParameters, IToggleable, IProbability
	{
		public bool enabled;
		public ItemPlacement itemPlacement;

		public float        distanceToExistingCollectibles = 5f;
		public float        distanceToExistingHazards = 3f;

		public BalloonParameters() 
        {
   		}

		/// <summary>
		/// Fixed at 1 whatever the area settings are, so the probability gate never filters
		/// balloons.
		/// </summary>
		public float Probability { get { return 1.0f; } }
		public bool Enabled { get { return enabled; } }
		public ItemPlacement ItemPlacement { get { return itemPlacement; } }
		public float DistanceToCollectibles { get { return distanceToExistingCollectibles; } }
		public float DistanceToHazards { get { return distanceToExistingHazards; } }
	}

	public class BalloonProvider : AbstractCollectibleProvider<BalloonData>
	{
		private int balloonCount;
		/// <summary>
		/// One shared instance is returned for every segment without balloons, so callers get the
		/// same object each time.
		/// </summary>
		private readonly BalloonData empty = new BalloonData(new List<ProviderPoint>());

		public BalloonProvider(CommonParameters commonParameters, CollectiblePointProvider collectibleProvider, CustomizationProvider customizationProvider) : base(commonParameters, collectibleProvider, customizationProvider, AbstractCollectible.Type.Balloon)
		{
		}

		protected override float MinimumDistanceFromOthers(Area area)
		{
			return 0;
		}

		protected override float MinimumDistanceFromAreaStart(Area area)
		{
			return 0;
		}

		/// <summary>
		/// Whether the point lies on the ground plays no part; only points before the area's start
		/// x are rejected.
		/// </summary>
		protected override bool IsValidPoint(Vector2 point, Area area, bool isGroundPoint)
		{
			return point.x >= area.areaStart.x;
		}

		protected override bool IsValidSegment(Area area, int segmentIndex)
		{
			return true;
		}

        /// <summary>
        /// Counts every accepted balloon for this provider's lifetime; no shown code resets or
        /// reads the counter.
        /// </summary>
        protected override void PointAdded(Vector2 point, bool isGroundPoint)
        {
            ++balloonCount;
        }

        protected override IProviderParameters ParametersFor(Area area)
        {
            return area.BalloonParameters;
        }

        /// <summary>
        /// Generated and customized points are combined through Merged; pathIndices is not used for
        /// balloons.
        /// </summary>
        protected override BalloonData NewDataWithPoints(List<ProviderPoint> points, IList<CustomizedPoint> customPoints, List<int> pathIndices)
		{
			return new BalloonData(Merged(points, customPoints));
        }

		protected override BalloonData EmptyData()
		{
			return empty;
		}
    }
}
