/*
 * Supplies the pillar pieces of the obstacle cube system. The data type fixes a pale blue colour
 * and a square cube size, and it creates PillarCubeGroup as its group type. The group picks the
 * pillar container and chooses among four cube prefabs by end and soft flags. Pillars add no extra
 * setup when instantiated.
 */
using Generation;
using Generation.Randomness;
using UnityEngine;

public class PillarCubeData : ObstacleCubeData<PillarParameters> {
    public static readonly Color Color = new Color(0.6f, 0.6f, 1f);
    /// <summary>
    /// PillarProvider.CubeSize returns this same value, so the provider's spacing and the group's
    /// layout use one size.
    /// </summary>
    public static readonly Vector2 CubeSize = new Vector2(4.8f, 4.8f);

    public PillarCubeData(PillarParameters parameters, IRandomizer randomizer)
        : base(parameters, randomizer, Color) { }

    protected override ObstacleCubeGroup<PillarParameters> CreateObstacleGroup(SurfaceVertex surfaceVertex, ProviderPoint centerPoint,
                                                                                     int cubeCount, PillarParameters obstacleParameters) {
        return new PillarCubeGroup(surfaceVertex, centerPoint, cubeCount, obstacleParameters);
    }
}

class PillarCubeGroup : ObstacleCubeGroup<PillarParameters> {

    public PillarCubeGroup(SurfaceVertex surfaceVertex, ProviderPoint centerPoint, int cubeCount, PillarParameters parameters) : 
                                     base(surfaceVertex, centerPoint, cubeCount, parameters) { }

    protected override Vector2 CubeSize() {
        return PillarCubeData.CubeSize;
    }

    /// <summary>
    /// Left empty because pillars need no setup beyond what the base group does.
    /// </summary>
    protected override void OnInstantiate(PillarParameters parameters, GameObject container, IRandomizer randomizer) { }

    protected override GameObject GetContainer(Generation.Level.Prefabs prefabs) {
        return prefabs.pillarCubeContainer;
    }

    protected override GameObject GetCube(Generation.Level.Prefabs prefabs, bool endCube, bool softCube) {
        // End cubes get end prefabs and other cubes get middle prefabs, each in a soft or hard
        // variant.
        return endCube ? (softCube ? prefabs.pillarCubeSoftEnd : prefabs.pillarCubeHardEnd) : (softCube ? prefabs.pillarCubeSoft : prefabs.pillarCubeHard);
    }
}
