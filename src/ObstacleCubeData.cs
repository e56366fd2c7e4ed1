/*
 * Holds the cube groups of one segment and turns them into pooled game objects. Each added group's
 * centre is also put into the inherited point list, and Points enumerates the group centres.
 * Instantiation skips groups whose centre is listed as not valid.
 */
using System.Collections.Generic;
using Generation;
using Generation.Randomness;
using UnityEngine;

public abstract class ObstacleCubeData<T> : AbstractMovableHazardData, IPointData where T: ObstacleParameters {
  /// <summary>
  /// The new modifier hides any inherited member of this name with a list typed to this parameter
  /// kind.
  /// </summary>
  private new List<ObstacleCubeGroup<T>> obstacleCubes = new List<ObstacleCubeGroup<T>>();
  private IRandomizer randomizer;

  protected ObstacleCubeData(ObstacleParameters parameters, IRandomizer randomizer, Color color) : base(parameters.movableParameters, color) {
    this.randomizer = randomizer;
  }

  public void AddObstacleCubeGroup(SurfaceVertex surfaceVertex, ProviderPoint centerPoint, int cubeCount, T obstacleParameters) {
    obstacleCubes.Add(CreateObstacleGroup(surfaceVertex, centerPoint, cubeCount, obstacleParameters));
    points.Add(centerPoint);
  }

  IEnumerable<ProviderPoint> GetCenterPoints() {
    foreach (var a in obstacleCubes) {
      yield return a.centerPoint;
    }
  }

  protected abstract ObstacleCubeGroup<T> CreateObstacleGroup(SurfaceVertex surfaceVertex, ProviderPoint centerPoint, int cubeCount, T obstacleParameters);

  public List<GameObject> Generate(Object owner, Generation.Level.Prefabs prefabs, List<ProviderPoint> nonValidPoints) {
    // The capacity counts each group's cubes plus its container object.
    var estimatedCount = 0;
    foreach (var a in obstacleCubes) {
      estimatedCount += a.cubeCount + 1;
    }

    var cubes = new List<GameObject>(estimatedCount);
    for (var i = 0; i < obstacleCubes.Count; i++) {
      // Contains relies on ProviderPoint equality, so that equality decides which groups are
      // dropped.
      if (!nonValidPoints.Contains(obstacleCubes[i].centerPoint))
        cubes.AddRange(obstacleCubes[i].InstantiateCubes(owner, randomizer, prefabs));
    }
    return cubes;
  }

  protected override void DebugDraw(Color color) {
    var pathOffset = PathOffset(parameters.startingPoint);

    for (var i = 0; i < obstacleCubes.Count; i++) {
      obstacleCubes[i].DebugDraw(color, pathOffset);
    }
  }

  public IEnumerable<ProviderPoint> Points { get { return GetCenterPoints(); } }
}
