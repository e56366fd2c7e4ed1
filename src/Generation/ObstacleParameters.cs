/*
 * Serializable obstacle settings shared by cube obstacles, exposing enabled state, probability,
 * placement and clearance distances through the interfaces read during hazard placement.
 */
using System;

namespace Generation {
  [Serializable]
  public class ObstacleParameters : IProviderParameters, IToggleable, IProbability {
    public bool enabled;
    [Probability(1f)] public float probability = 0.5f;
    public ItemPlacement itemPlacement;
    public int maxCubeCount = 7;
    public MovableHazardParameters movableParameters;
    public float minimumDistance = 30f;
    public float distanceToExistingCollectibles = 5;
    public float distanceToExistingHazards = 3;
    public float yPositionOffset;
    /// <summary>
    /// Distance along x from the area start before which no generated obstacle is accepted.
    /// </summary>
    public float firstPossiblePosition;
    public InitialAngleType initialAngleType;
    public float initialAngle;
    /// <summary>
    /// Default makes only the middle cubes soft, Unbreakable makes none soft and FullyBreakable
    /// makes every cube soft.
    /// </summary>
    public Breakability breakability = Breakability.Default;

    public enum Breakability {
      Default,
      Unbreakable,
      FullyBreakable
    }

    public enum InitialAngleType {
      GroundNormal,
      Custom
    }

    public float Probability { get { return probability; } }

    public bool Enabled { get { return enabled; } }

    public ItemPlacement ItemPlacement { get { return itemPlacement; } }

    public float DistanceToCollectibles { get { return distanceToExistingCollectibles; } }

    public float DistanceToHazards { get { return distanceToExistingHazards; } }
  }
}
