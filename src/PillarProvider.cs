/*
 * Plugs pillar settings into the generic obstacle cube provider: each area's PillarParameters, the
 * shared pillar cube size, and a cube count that is always the area's maximum.
 */
using Assets.Scripts.Support;
using Generation;
using Generation.Randomness;
using UnityEngine;

public class PillarProvider : ObstacleCubeProvider<PillarCubeData, PillarParameters> {
    /// <summary>
    /// A single empty data object with default parameters and no randomizer is shared by every
    /// empty segment.
    /// </summary>
    private PillarCubeData empty = new PillarCubeData(new Generation.PillarParameters(), null);

    public PillarProvider(CommonParameters commonParameters, GroundProvider groundProvider, IslandProvider islandProvider, CollectiblePointProvider collectibleProvider, CeilingProvider ceilingProvider, CustomizationProvider customizationProvider) : base(commonParameters, groundProvider, islandProvider, collectibleProvider, ceilingProvider, customizationProvider) { }

    protected override PillarCubeData NewData(Area area) {
        return new PillarCubeData(area.PillarParameters, CreateRandomizer());
    }

    protected override PillarCubeData EmptyData() {
        // CreateRandomizer is called even though its result is discarded, so empty and filled
        // segments make the same number of calls to it.
        CreateRandomizer();
        return empty;
    }

    protected override PillarParameters ObstacleParameters(Area area) {
        return area.PillarParameters;
    }

    protected override Vector2 CubeSize() {
        return PillarCubeData.CubeSize;
    }

    protected override int CalculateCubeCount(Area area, GroundData groundData, CeilingData ceilingData, Vector2 midPoint) {
        // Ground, ceiling and midpoint are ignored, so every pillar gets maxCubeCount cubes.
        return area.PillarParameters.maxCubeCount;
    }
}
