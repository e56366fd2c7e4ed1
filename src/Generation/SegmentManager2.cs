/*
 * Builds the chain of generation providers for a level and answers terrain queries from them. The
 * constructor creates every provider in a fixed order. Each provider registered through Create
 * also gets the provider registered just before it as an extra dependency, so registration order
 * forms one chain on top of the dependencies passed to the constructors. The three mesh providers
 * are added last, outside that chain. Each SegmentModel2 receives the whole provider list, while
 * the ground, ceiling and area queries go straight to their own providers.
 */
using System.Collections.Generic;
using Generation;
using Generation.Randomness;
using UnityEngine;

namespace Generation {
    public class SegmentManager2 {
        /// <summary>
        /// Created first because the CommonParameters handed to every later provider carries it.
        /// </summary>
        public readonly AreaProvider areaProvider;

        // Accessors
        private readonly GroundProvider groundProvider;
        private readonly CeilingProvider ceilingProvider;
        private KeyProvider keyProvider;
        private CoinProvider coinProvider;
        private BigCoinProvider bigCoinProvider;

        // Collect providers for delegating these four calls to all providers
        private readonly List<IProvider> allProviders = new List<IProvider>();

        /// <summary>
        /// All providers draw randomness from one RandomizerFactory seeded with
        /// levelParameters.seed, so the same seed with the same provider order gives the same
        /// level.
        /// </summary>
        public SegmentManager2(LevelParameters levelParameters, LevelAssets assets) {
            var randomizerFactory = new RandomizerFactory(levelParameters.seed);

            // Neither an area provider nor a customization provider exists yet, so both are passed
            // as null. As the first entry in the empty list, it gets no chained dependency from
            // Create.
            areaProvider = Create(new AreaProvider(new CommonParametersEx(levelParameters, assets, randomizerFactory, null, null)));
            // Shared by every provider created after this point.
            var parameters = new CommonParameters(levelParameters, assets, randomizerFactory, areaProvider);

            var groundPointProvider = Create(new GroundPointProvider(parameters));
            groundProvider = Create(new GroundProvider(parameters, groundPointProvider));
            var islandProvider = Create(new IslandProvider(parameters, groundProvider));
            var terrainPeakProvider = Create(new TerrainPeakProvider(parameters, groundProvider, islandProvider));
            ceilingProvider = Create(new CeilingProvider(parameters, groundProvider, terrainPeakProvider));
            var customizationProvider = Create(new CustomizationProvider(parameters, groundProvider));
            var windProvider = Create(new WindProvider(parameters, groundProvider, customizationProvider));

            // === Point providers ===
            var collectiblePathProvider = Create(new CollectiblePathProvider(parameters, groundProvider, islandProvider, ceilingProvider));
            var collectiblePointProvider = Create(new CollectiblePointProvider(parameters, groundProvider, collectiblePathProvider));
            Create(new EnergyProvider(parameters, collectiblePointProvider, customizationProvider));
            keyProvider = new KeyProvider(parameters, collectiblePointProvider, customizationProvider);
            // The chain follows Create order, not construction order. KeyProvider therefore gets
            // EnergyProvider as its extra dependency, and BoostProvider gets KeyProvider.
            Create(keyProvider);
            Create(new BoostProvider(parameters, collectiblePointProvider, groundProvider, customizationProvider));
            Create(new BalloonProvider(parameters, collectiblePointProvider, customizationProvider));
            Create(new IceCubeProvider(parameters, groundProvider, islandProvider, collectiblePointProvider, ceilingProvider, customizationProvider));
            Create(new PillarProvider(parameters, groundProvider, islandProvider, collectiblePointProvider, ceilingProvider, customizationProvider));
            Create(new PoisonSprayerProvider(parameters, groundProvider, islandProvider, collectiblePointProvider, customizationProvider));
            Create(new AirbombProvider(parameters, groundProvider, islandProvider, collectiblePointProvider, collectiblePathProvider, customizationProvider));
            Create(new RollingHazardProvider(parameters, groundProvider, islandProvider, collectiblePointProvider, customizationProvider));
            Create(new BlackHoleProvider(parameters, groundProvider, islandProvider, collectiblePointProvider, customizationProvider));
            Create(new ShieldProvider(parameters, collectiblePointProvider, customizationProvider));
            Create(new TeleportProvider(parameters, collectiblePointProvider, customizationProvider));
            Create(new SlowMotionProvider(parameters, collectiblePointProvider, customizationProvider));
            coinProvider = new CoinProvider(parameters, collectiblePointProvider, customizationProvider);
            bigCoinProvider = new BigCoinProvider(parameters, customizationProvider);
            // bigCoinProvider is constructed before coinProvider is registered. Because the Create
            // calls run coin first, BigCoinProvider still gets CoinProvider as its chained
            // dependency, and SuperMagnetProvider gets BigCoinProvider.
            Create(coinProvider);
            Create(bigCoinProvider);
            Create(new SuperMagnetProvider(parameters, collectiblePointProvider, customizationProvider));
            Create(new CheckpointProvider(parameters, groundProvider, islandProvider, windProvider));
            Create(new DecorationProvider(parameters, groundProvider));
            Create(new PlayerMilestonesProvider(parameters, groundProvider));

            // === Mesh providers ===
            CreateWithoutDependencyOnPrevious(new GroundMeshProvider(parameters, groundProvider, groundPointProvider));
            // These mesh providers are appended to allProviders without any chained dependency.
            // Apart from the providers passed to their constructors, they depend on nothing else,
            // including each other.
            CreateWithoutDependencyOnPrevious(new CeilingMeshProvider(parameters, ceilingProvider, groundPointProvider));
            CreateWithoutDependencyOnPrevious(new IslandMeshProvider(parameters, islandProvider, groundPointProvider));
        }

        /// <summary>
        /// Links the new provider to the most recently registered one, then appends it and returns
        /// it for assignment. Example: when BoostProvider is registered, the list ends with
        /// KeyProvider, so Boost receives Key through AddExtraDependencies.
        /// </summary>
        private T Create<T>(T provider) where T : IProvider {
            if (allProviders.Count > 0) {
                provider.AddExtraDependencies(new[] { allProviders[allProviders.Count - 1] });
            }
            allProviders.Add(provider);
            return provider;
        }

        /// <summary>
        /// Appends the provider without linking it to the previous entry.
        /// </summary>
        private T CreateWithoutDependencyOnPrevious<T>(T provider) where T : IProvider {
            allProviders.Add(provider);
            return provider;
        }

        /// <summary>
        /// Builds a segment model with all the registered providers.
        /// </summary>
        /// <param name="index">Index of the segment.</param>
        /// <returns>A segment model.</returns>
        public SegmentModel2 SegmentModel(int index) {
            // Passes the manager's list object itself, holding all registered providers in
            // registration order, together with the segment index.
            return new SegmentModel2(index, allProviders);
        }

        public SurfaceVertex GroundVertexAtX(float x) {
            // Forwards to the ground provider.
            return groundProvider.GroundVertexAtX(x);
        }

        public SurfaceVertex CeilingVertexAtX(float x) {
            // Forwards to the ceiling provider.
            return ceilingProvider.CeilingVertexAtX(x);
        }

        public SurfaceVertex FindClosestGroundVertex(Vector2 worldPos) {
            return groundProvider.FindClosestGroundVertex(worldPos);
        }

        internal Bounds GetBoundsForRange(float startX, float endX) {
            // Forwards to the area provider.
            return areaProvider.GetBoundsForRange(startX, endX);
        }

        /// <summary>
        /// Gets the vertical position of the terrain at a specified x coordinate.
        /// </summary>
        /// <param name="x">The x coordinate to get the vertical position at.</param>
        /// <returns>The vertical position (y coordinate) of the terrain at the specified x coordinate.</returns>
        public float VerticalPositionAtX(float x) {
            // Returns the y of the ground vertex found for this x.
            var vertex = GroundVertexAtX(x);
            return vertex.point.y;
        }

        /// <summary>
        /// Returns the index of a segment, that should be generated, that holds an x coordinate.
        /// </summary>
        /// <param name="x">World x coordinate.</param>
        /// <returns>Index of a segment responsible for generation.</returns>
        public static int SegmentForX(float x) {
            // Segments are 32 world units wide. Flooring sends negative x to negative indices
            // instead of rounding toward zero: 70 gives 2, 32 gives 1, and -0.5 gives -1.
            return Mathf.FloorToInt(x / 32f);
        }
    }

    /// <summary>
    /// Read-only bundle that every provider constructor receives.
    /// </summary>
    public class CommonParameters {
        public readonly LevelParameters levelParameters;
        public readonly LevelAssets levelAssets;
        public readonly RandomizerFactory randomizerFactory;
        public readonly AreaProvider areaProvider;

        public CommonParameters(LevelParameters levelParameters, LevelAssets levelAssets, RandomizerFactory randomizerFactory, AreaProvider areaProvider) {
            this.levelParameters = levelParameters;
            this.levelAssets = levelAssets;
            this.randomizerFactory = randomizerFactory;
            this.areaProvider = areaProvider;
        }
    }

    /// <summary>
    /// Extends the bundle with a customization provider. In the manager it is built only for the
    /// AreaProvider, with that field set to null.
    /// </summary>
    public class CommonParametersEx : CommonParameters {
        public readonly CustomizationProvider customizationProvider;

        public CommonParametersEx(LevelParameters levelParameters, LevelAssets levelAssets, RandomizerFactory randomizerFactory,  
            AreaProvider areaProvider, CustomizationProvider customizationProvider) : base(levelParameters, levelAssets, randomizerFactory, areaProvider) {

            this.customizationProvider = customizationProvider;
        }
    }
}
