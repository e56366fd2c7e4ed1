/*
 * Ice cube obstacle data that supplies the ice colour and cube size and creates an IceCubeGroup
 * for each added group.
 */
using Generation;
using Generation.Randomness;
using Generation.Text;
using UnityEngine;

public class IceCubeData : ObstacleCubeData<IceCubeParameters> {
  public static readonly Color Color = new Color(0.8f, 0.8f, 1.0f);
  /// <summary>
  /// Only the y component is used, both for the cube count and for spacing the cubes in a group.
  /// </summary>
  public static readonly Vector2 CubeSize = new Vector2(3.5f, 3.5f);

  public IceCubeData(IceCubeParameters parameters, IRandomizer randomizer) : base(parameters, randomizer, Color) { }

  protected override ObstacleCubeGroup<IceCubeParameters> CreateObstacleGroup(SurfaceVertex surfaceVertex, ProviderPoint centerPoint, int cubeCount, IceCubeParameters obstacleParameters) {
    return new IceCubeGroup(surfaceVertex, centerPoint, cubeCount, obstacleParameters);
  }
}
