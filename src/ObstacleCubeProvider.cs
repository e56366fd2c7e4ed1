/*
 * Places cube obstacle groups during hazard generation. Each generated group's midpoint lies
 * between the ground and an active ceiling, or at a default height above the ground. The subclass
 * decides how many cubes fit there. Customized points use their own absolute position and are
 * marked with true in their ProviderPoint. Generated points are marked false.
 */
using System;
using Generation;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public abstract class ObstacleCubeProvider<T, P> : AbstractHazardProvider<T> where T : ObstacleCubeData<P> where P : ObstacleParameters {
  protected CeilingProvider ceilingProvider;
  /// <summary>
  /// Height above the ground vertex used for the midpoint when no ceiling is active.
  /// </summary>
  const float DefaultHeightForMidPointIfNoCeiling = 15f;

  public ObstacleCubeProvider(CommonParameters commonParameters, GroundProvider groundProvider, IslandProvider islandProvider, CollectiblePointProvider collectibleProvider, CeilingProvider ceilingProvider, CustomizationProvider customizationProvider) : base(commonParameters, groundProvider, islandProvider, collectibleProvider, customizationProvider) {
    this.ceilingProvider = ceilingProvider;
  }

  protected abstract P ObstacleParameters(Area area);

  protected override float GetSize() {
    // Fixed size of 10 given to lane groups when reserving space, independent of the cube size.
    return 10;
  }

  protected override float MinimumDistance(Area area) {
    return ObstacleParameters(area).minimumDistance;
  }

  protected override IProviderParameters ParametersFor(Area area) {
    return ObstacleParameters(area);
  }

  protected override bool IsValidPoint(Vector2 point, Area area) {
    // Rejects points closer to the area start than firstPossiblePosition along x.
    return point.x >= area.areaStart.x + ObstacleParameters(area).firstPossiblePosition;
  }

  protected override void AddHazard(Area area, int segment, T data, SurfaceVertex vertex) {
    var groundData = groundProvider.DataFor(segment);
    var ceilingData = ceilingProvider.DataFor(segment);
    var midPoint = CalculateMidPoint(area, vertex, ceilingData, CubeSize().y);

    AddGroup(area, data, vertex, groundData, ceilingData, new ProviderPoint(midPoint, false));
  }

  protected override void AddHazard(T data, Area area, int segmentIndex, CustomizedPoint point) {
    var groundData = groundProvider.DataFor(segmentIndex);
    var ceilingData = ceilingProvider.DataFor(segmentIndex);
    var midPoint = point.AbsolutePoint();
    // Custom groups keep the customized point's base vertex, so a GroundNormal angle follows that
    // vertex's normal.
    AddGroup(area, data, point.baseVertex, groundData, ceilingData, new ProviderPoint(midPoint, true));
  }

  private void AddGroup(Area area, T data, SurfaceVertex vertex, GroundData groundData, CeilingData ceilingData, ProviderPoint midPoint) {
    var cubeCount = CalculateCubeCount(area, groundData, ceilingData, midPoint.position);
    data.AddObstacleCubeGroup(vertex, midPoint, cubeCount, ObstacleParameters(area));
  }

  private Vector2 CalculateMidPoint(Area area, SurfaceVertex vertex, CeilingData ceilingData, float cubeSize) {
    Vector2 midPoint;
    if(ceilingData.IsActive) {
      var ceilingVertex = ceilingProvider.CeilingVertexAtX(vertex.point.x);
      // The midpoint lies halfway between ground and ceiling, but no higher than half the height
      // of maxCubeCount + 1 cubes. For example, maxCubeCount 7 and size 3.5 cap it 14 above the
      // ground vertex.
      midPoint = (vertex.point + ceilingVertex.point) / 2;
      midPoint.y = Mathf.Min(midPoint.y, vertex.point.y + (ObstacleParameters(area).maxCubeCount + 1) * cubeSize * 0.5f);
    } else {
      midPoint = vertex.PointAtHeight(DefaultHeightForMidPointIfNoCeiling);
    }

    // yPositionOffset is added straight up in world space, whatever the surface slope.
    return (midPoint) + ObstacleParameters(area).yPositionOffset * Vector2.up;
  }

  protected override bool ReservesCollectibleSpace(Area area) {
    // Returns true, so placed cube groups are registered in their lane groups.
    return true;
  }

  protected abstract int CalculateCubeCount(Area area, GroundData groundData, CeilingData ceilingData, Vector2 midPoint);

  protected abstract Vector2 CubeSize();
}
