/*
 * Ice cube provider that reads ice settings from the area and sizes each group by the free space
 * around its midpoint.
 */
using Generation;
using UnityEngine;

public class IceCubeProvider : ObstacleCubeProvider<IceCubeData, IceCubeParameters> {
  /// <summary>
  /// Shared empty result built once with default parameters and no randomizer.
  /// </summary>
  IceCubeData empty = new IceCubeData(new IceCubeParameters(), null);

  public IceCubeProvider(CommonParameters commonParameters, GroundProvider groundProvider, IslandProvider islandProvider, CollectiblePointProvider collectibleProvider, CeilingProvider ceilingProvider, CustomizationProvider customizationProvider) : base(commonParameters, groundProvider, islandProvider, collectibleProvider, ceilingProvider, customizationProvider) { }

  protected override IceCubeParameters ObstacleParameters(Area area) {
    return area.IceCubeParameters;
  }

  protected override IceCubeData NewData(Area area) {
    return new IceCubeData(area.IceCubeParameters, CreateRandomizer());
  }

  protected override IceCubeData EmptyData() {
    // CreateRandomizer is called here as in NewData, but its result is discarded.
    CreateRandomizer();
    return empty;
  }

  protected override Vector2 CubeSize() {
    return IceCubeData.CubeSize;
  }

  /// <summary>
  /// The cube count is twice the distance to the nearest ground or active ceiling vertex, divided
  /// by cube height, plus the adjustment, then floored and capped. For example, distance 7, height
  /// 3.5 and adjustment 0 give 4 cubes.
  /// </summary>
  protected override int CalculateCubeCount(Area area, GroundData groundData, CeilingData ceilingData, Vector2 midPoint) {
    var minimumDistanceSqr = CalculateMinimumDistanceSqr(groundData.vertices, midPoint, float.MaxValue);
    if(ceilingData.IsActive)
      minimumDistanceSqr = CalculateMinimumDistanceSqr(ceilingData.vertices, midPoint, minimumDistanceSqr);
    var cubeCount = Mathf.FloorToInt(Mathf.Sqrt(minimumDistanceSqr) * 2 / (CubeSize().y) + ObstacleParameters(area).cubeCountAdjust);

    return Mathf.Min(cubeCount,
                     ObstacleParameters(area).maxCubeCount);
  }

  /// <summary>
  /// Works on squared distances to avoid a root per vertex; the incoming minimum lets the ceiling
  /// pass continue from the ground result.
  /// </summary>
  private static float CalculateMinimumDistanceSqr(System.Collections.Generic.IList<SurfaceVertex> groundVertices, Vector2 midPoint, float minimumDistanceSqr) {
    for (var i = 0; i < groundVertices.Count; i++) {
      var distanceSqr = (groundVertices[i].point - midPoint).sqrMagnitude;
      if (distanceSqr < minimumDistanceSqr) {
        minimumDistanceSqr = distanceSqr;
      }
    }
    return minimumDistanceSqr;
  }
}
