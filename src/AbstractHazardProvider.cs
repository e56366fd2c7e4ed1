/*
 * Places hazards along a segment by walking its collectible lane groups and testing the ground or
 * island surface vertices, depending on the placement setting. Subclasses decide the spacing,
 * validity and data type. Generate first resolves the current area's parameters. When hazards are
 * disabled there, or the segment blends into an upcoming area where they are disabled, only
 * customized points are placed. Ground and island lanes each keep their own GeneratorState, so
 * spacing and probability history carry across segments separately for the two path types.
 * Customized points are added after the generated ones.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractHazardProvider<T> : Generation.AbstractProvider<T> where T : IProviderData {
  protected readonly Generation.GroundProvider groundProvider;
  protected readonly Generation.IslandProvider islandProvider;
  private readonly Generation.CollectiblePointProvider collectibleProvider;
  private readonly Generation.CustomizationProvider customizationProvider;
  private readonly GeneratorState groundGeneratorState;
  private readonly GeneratorState islandGeneratorState;

  protected AbstractHazardProvider(Generation.CommonParameters commonParameters, Generation.GroundProvider groundProvider, Generation.IslandProvider islandProvider, Generation.CollectiblePointProvider collectibleProvider, Generation.CustomizationProvider customizationProvider) : base(commonParameters) {
    this.groundProvider = groundProvider;
    this.islandProvider = islandProvider;
    this.collectibleProvider = collectibleProvider;
    this.customizationProvider = customizationProvider;
    // Two independent states, each holding the randomizer it receives from CreateRandomizer here,
    // so ground and island placement never share spacing or probability history.
    groundGeneratorState = new GeneratorState(this);
    islandGeneratorState = new GeneratorState(this);
  }

  protected override T Generate(int segmentIndex) {
    var areaData = AreaData(segmentIndex);
    var area = areaData.current;
    var customizationData = customizationProvider.DataFor(segmentIndex);

    var customPoints = customizationData.PointsFor(GetDataType());
    var parameters = ParametersFor(area);

    // A blended segment is skipped if either the current or the upcoming area disables hazards;
    // customized points for the segment are still added.
    if (!parameters.Enabled || (areaData.blended && !ParametersFor(areaData.upcoming).Enabled)) {
      // With neither generated nor custom hazards, the subclass's empty data is returned instead
      // of a fresh instance.
      if (customPoints.Count == 0) return EmptyData();
      var customData = NewData(area);
      AddCustomHazards(customData, customPoints, area, segmentIndex);
      return customData;
    }

    var data = NewData(area);

    var collectibleData = collectibleProvider.DataFor(segmentIndex);
    // Segment 0 has no previous collectible data, so its previous lane groups stay null.
    var previousCollectibleData = segmentIndex > 0 ? collectibleProvider.DataFor(segmentIndex - 1) : null;

    for (var laneIndex = 0; laneIndex < collectibleData.laneGroups.Count; laneIndex++) {
      var laneGroup = collectibleData.laneGroups[laneIndex];
      // Lane counts can differ between segments; an index missing from the previous segment yields
      // null.
      var previousLaneGroup = previousCollectibleData != null && previousCollectibleData.laneGroups.Count > laneIndex ? previousCollectibleData.laneGroups[laneIndex] : null;

      // Lane types other than Ground and Island add no generated hazards.
      switch (laneGroup.type) {
      case Generation.PathType.Ground:
        if (PlacementIncludesGround(parameters.ItemPlacement))
          groundGeneratorState.GenerateInLaneGroup(segmentIndex, laneGroup, previousLaneGroup, area, parameters, data, groundProvider.DataFor(segmentIndex).vertices);
        break;
      case Generation.PathType.Island:
        if (PlacementIncludesIsland(parameters.ItemPlacement))
          islandGeneratorState.GenerateInLaneGroup(segmentIndex, laneGroup, previousLaneGroup, area, parameters, data, islandProvider.DataFor(segmentIndex).PathBaseVertices);
        break;
      }
    }

    AddCustomHazards(data, customPoints, area, segmentIndex);
    return data;
  }

  protected abstract float GetSize();

  protected abstract float MinimumDistance(Generation.Area area);

  protected abstract IProviderParameters ParametersFor(Generation.Area area);

  protected abstract bool IsValidPoint(Vector2 point, Generation.Area area);

  protected abstract T NewData(Generation.Area area);

  protected abstract T EmptyData();

  protected abstract void AddHazard(Generation.Area area, int segmentIndex, T data, Generation.SurfaceVertex vertex);

  protected abstract void AddHazard(T data, Generation.Area area, int segmentIndex, Generation.CustomizedPoint point);

  protected abstract bool ReservesCollectibleSpace(Generation.Area area);

  /// <summary>
  /// Returns true unconditionally for every hazard provider.
  /// </summary>
  public override bool EnsureNextSegmentForExtraDependencies { get { return true; } }

  /// <summary>
  /// Custom hazards skip the distance, validity and probability checks; one hazard is added per
  /// customized point.
  /// </summary>
  private void AddCustomHazards(T data, IList<Generation.CustomizedPoint> customPoints, Generation.Area area, int segmentIndex) {
    foreach (var point in customPoints)
      AddHazard(data, area, segmentIndex, point);
  }

  public override void DebugDraw(int index) { DataFor(index).DebugDraw(); }

  /// <summary>
  /// Placement state that outlives a single segment: the placement tracker keeps the positions of
  /// placed hazards for spacing, and the probability tracker is fed every tested x position.
  /// </summary>
  class GeneratorState {
    private readonly Generation.ProbabilityTracker probabilityTracker = new Generation.ProbabilityTracker();
    private readonly Generation.PlacementTracker placementTracker = new Generation.PlacementTracker();
    private readonly AbstractHazardProvider<T> provider;
    private readonly Generation.Randomness.IRandomizer randomizer;

    public GeneratorState(AbstractHazardProvider<T> provider) {
      this.provider = provider;
      randomizer = provider.CreateRandomizer();
    }

    public void GenerateInLaneGroup(int segmentIndex, Generation.CollectibleData.LaneGroup laneGroup, Generation.CollectibleData.LaneGroup previousLaneGroup, Generation.Area area, IProviderParameters parameters, T data, IList<Generation.SurfaceVertex> pathBaseVertices) {
      // Minimum distance and probability are refreshed from the current area on each call, because
      // the area can change between segments while the trackers keep their history.
      placementTracker.UpdateMinimumDistance(provider.MinimumDistance(area));
      probabilityTracker.SetProbabilityPerUnit(parameters.Probability);

      var positionsXs = new List<float>();

      // Only every second vertex is tested; with 7 vertices, indices 0, 2, 4 and 6 are considered.
      for (var index = 0; index < pathBaseVertices.Count; index += 2) {
        var vertex = pathBaseVertices[index];
        // All four checks must pass: spacing from earlier placements, clearance along x from
        // collectibles and from hazards already in this lane group, and the subclass's own
        // position rule.
        if (placementTracker.IsFarEnough(vertex.point) && laneGroup.DistanceToNearestCollectible(vertex.point.x) >= parameters.DistanceToCollectibles && laneGroup.DistanceToNearestHazard(vertex.point.x) >= parameters.DistanceToHazards && provider.IsValidPoint(vertex.point, area)) {
          var probability = probabilityTracker.UpdateProbabilityAllowed(vertex.point.x);
          // The tracker turns this x position into a probability, and a random draw below it
          // places a hazard here.
          if (randomizer.Float() < probability) {
            var sameVertex = pathBaseVertices[index];
            provider.AddHazard(area, segmentIndex, data, sameVertex);
            // Recording the placement makes later vertices, in this and following segments,
            // respect the minimum distance.
            placementTracker.ObjectPlacedAt(sameVertex.point);
            positionsXs.Add(vertex.point.x);
          }
        }
        else {
          // Rejected vertices still advance the probability tracker to their x position.
          probabilityTracker.UpdateProbabilityDisallowed(vertex.point.x);
        }
      }

      // When the subclass reserves space, the x positions placed here are registered as hazards in
      // the lane group, together with the previous lane group and the size from GetSize.
      if (provider.ReservesCollectibleSpace(area))
        laneGroup.AddHazards(previousLaneGroup, positionsXs, provider.GetSize());
    }
  }
}
