/*
 * Holds the black-hole points of one area with its movable-hazard settings, and debug draws each
 * point as a 6-unit box shifted by the path offset at the starting point.
 */
using System;
using UnityEngine;

namespace Generation
{
	public class BlackHoleData : AbstractMovableHazardData
	{
		public static Color color = new Color(0.2f, 0, 0.4f);

		/// <summary>
		/// Only the movable sub-parameters reach the base class; the other black-hole settings are
		/// read from the area by the provider.
		/// </summary>
		public BlackHoleData(BlackHoleParameters parameters) : base(parameters.movableParameters, color)
		{

		}

        public void AddBlackHole(ProviderPoint blackHole)
        {
            points.Add(blackHole);
        }

        protected override void DebugDraw(Color color)
		{
			// One offset is computed for the whole set, so every black hole shifts by the same
			// amount.
			var offset = PathOffset(parameters.startingPoint);

			foreach (var bh in points)
			{
				DebugUtils.Box(bh.position + offset, color, 6f);
			}
		}
	}

	[Serializable]
	public class BlackHoleParameters : IProviderParameters, IToggleable, IProbability
	{
		public bool             enabled;
		public ItemPlacement	itemPlacement;

		/// <summary>
		/// Distance after the area's start x before black holes may be placed; the provider rejects
		/// earlier points.
		/// </summary>
		public float            firstBlackHoleAt = 0;

		/// <summary>
		/// Passed to the base hazard data, which supplies the startingPoint used for the debug
		/// offset.
		/// </summary>
		public MovableHazardParameters movableParameters;

		public float heightOffset = 0;

		[Probability(10, 0, 1)]
		public float probability = 0.5f;

		public float minimumDistance = 50;

		public float distanceToExistingCollectibles = 10;
		public float distanceToExistingHazards = 20;

		public BlackHoleParameters() {}

		public float Probability { get { return probability; } }
		public bool Enabled { get { return enabled; } }
		public ItemPlacement ItemPlacement { get { return itemPlacement; } }
		public float DistanceToCollectibles { get { return distanceToExistingCollectibles; } }
		public float DistanceToHazards { get { return distanceToExistingHazards; } }
	}
}
