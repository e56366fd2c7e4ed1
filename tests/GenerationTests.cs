/*
 * Tests that level generation is deterministic and consistent, with every level built the way the
 * editor tools build it. TestLevel builds a LevelInstance with AreaDefinition children, copies its
 * areas into LevelParameters and constructs a SegmentManager2. The tests then read each segment's
 * data (ground points, vertices, islands and placed items) through small extension helpers.
 * GenerationTests resets the engine host around every test so that objects from one test don't
 * reach the next, which GameObject.Find in the mesh export test relies on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Generation;
using UnityEngine;
using Xunit;

// Levels as the level designers' tools build them in the editor (LevelInstance.DebugDraw, GenerateCheckpoints,
// GenerateMeshForExport): a LevelInstance with its AreaDefinitions as children, in edit mode, so no booted game is needed.
static class TestLevel
{
    public static LevelInstance Create(int seed, params AreaDefinition[] areas)
    {
        var level = new GameObject("Level").AddComponent<LevelInstance>();
        // The seed is the only input the determinism test varies, so two levels built with equal
        // seeds and areas are expected to describe identically.
        level.levelParameters.seed = seed;
        foreach (var area in areas)
        {
            // Parenting is how the level finds its areas: Generate collects them from the children
            // through GetAreas.
            area.transform.parent = level.transform;
        }
        return level;
    }

    // A gentle slope with a long sine on it (a new AreaDefinition climbs 4 units per unit, a new generator is a 10 units sine).
    public static AreaDefinition Area(AreaTypeTag type = AreaTypeTag.TypeA, int sortOrder = 0)
    {
        var area = new GameObject(type.ToString()).AddComponent<AreaDefinition>();
        area.areaDefinitionData.type = type;
        area.areaDefinitionData.sortOrder = sortOrder;
        area.areaDefinitionData.ascensionWithDelta = new DeltableParam(0.1f, 0);
        area.areaDefinitionData.generators.Add(new GeneratorDefinition { enabled = true, wavelength = new GeneratorParamDelta(40, 0, false) });
        return area;
    }

    // What LevelInstance.DebugDraw does before it reads segments.
    public static SegmentManager2 Generate(LevelInstance level)
    {
        // SegmentManager2 only gets the parameters and assets, so the areas must be copied into
        // the parameters before it is constructed.
        level.levelParameters.areas = level.GetAreas();
        return new SegmentManager2(level.levelParameters, level.levelAssets);
    }

    public static T Data<T>(this SegmentManager2 manager, int segment)
    {
        return manager.SegmentModel(segment).Get<T>();
    }

    public static Vector2[] Ground(this SegmentManager2 manager, int segment)
    {
        return manager.Data<GroundPointData>(segment).points;
    }

    // Every placed item of the first segments, by kind.
    public static Dictionary<string, List<ProviderPoint>> Items(SegmentManager2 manager, int segments)
    {
        var items = new Dictionary<string, List<ProviderPoint>>();
        Action<string, IEnumerable<ProviderPoint>> add = (kind, points) =>
        {
            if (points.Any())
            {
                // Points build up per kind in segment order, and a kind gets a key only once some
                // segment yields a point, so the dictionary's Count is the number of kinds
                // actually placed.
                items[kind] = (items.ContainsKey(kind) ? items[kind] : new List<ProviderPoint>()).Concat(points).ToList();
            }
        };
        for (var i = 0; i < segments; i++)
        {
            add("energy", manager.Data<EnergyData>(i).points);
            add("key", manager.Data<KeyData>(i).keys.Select(k => k.providerPoint));
            add("boost", manager.Data<BoostData>(i).points);
            add("coin", manager.Data<CoinData>(i).coins.Select(c => c.pos));
            add("poison", manager.Data<PoisonSprayerData>(i).Points);
            add("bomb", manager.Data<AirbombData>(i).points);
        }
        return items;
    }

    public static void EnableItems(LevelParameters parameters)
    {
        // Chained assignment turns on energy, keys and boosts together, and the later lines do the
        // same for both coin kinds and for sprayers and air bombs, so that every kind Items reads
        // can appear.
        parameters.energyParameters.enabled = parameters.keyParameters.enabled = parameters.boostParameters.enabled = true;
        parameters.energyParameters.probability = parameters.keyParameters.probability = 0.5f;
        parameters.boostParameters.ignoreGroundAngle = true;
        parameters.groundCoinParameters.enabled = parameters.islandCoinParameters.enabled = true;
        parameters.poisonSprayerParameters.enabled = parameters.airbombParameters.enabled = true;
    }
}

// The jobs of level generation: SegmentManager2 builds a level's segments from its LevelParameters and areas.
public class GenerationTests : IDisposable
{
    public GenerationTests()
    {
        // xUnit creates a new instance for each test and calls Dispose after it, so Reset runs
        // both before and after every test.
        EngineHost.Reset();
        Application.isPlaying = false;
    }

    public void Dispose()
    {
        EngineHost.Reset();
    }

    static string Text(Vector2 point)
    {
        // The round-trip "R" format with the invariant culture keeps full float precision and
        // avoids locale separators, so any difference in a coordinate changes the text.
        return point.x.ToString("R", CultureInfo.InvariantCulture) + "," + point.y.ToString("R", CultureInfo.InvariantCulture);
    }

    static string Describe(int seed, int segments)
    {
        var area = TestLevel.Area();
        area.areaDefinitionData.islandParameters.enabled = true;
        var level = TestLevel.Create(seed, area);
        TestLevel.EnableItems(level.levelParameters);
        var manager = TestLevel.Generate(level);
        var text = new List<string>();
        for (var i = 0; i < segments; i++)
        {
            text.Add(string.Join(" ", manager.Ground(i).Select(Text)));
            // Each segment's islands follow its ground line, so a change in the order of islands
            // changes the description as well.
            text.AddRange(manager.Data<IslandData>(i).islands.Select(island => "island " + string.Join(" ", island.vertices.Select(v => Text(v.point)))));
        }
        foreach (var kind in TestLevel.Items(manager, segments))
        {
            text.Add(kind.Key + ": " + string.Join(" ", kind.Value.Select(p => Text(p.position))));
        }
        return string.Join("\n", text);
    }

    [Fact]
    public void TheSameSeedGivesTheSameLevelAndAnotherSeedAnother()
    {
        // The checks for islands and every item kind come first, so the equality below can't pass
        // on a level that has no features.
        var level = Describe(5, 24);
        Assert.Contains("island", level);
        foreach (var kind in new[] { "energy", "key", "boost", "coin", "poison", "bomb" })
        {
            Assert.Contains(kind + ":", level);
        }
        Assert.Equal(level, Describe(5, 24));
        Assert.NotEqual(level, Describe(6, 24));
    }

    [Fact]
    public void GroundRunsOnFromOneSegmentToTheNextAcrossAreas()
    {
        var flat = TestLevel.Area(AreaTypeTag.TypeA);
        var steep = TestLevel.Area(AreaTypeTag.TypeB);
        // A falling Perlin area after the rising sine area makes the border between areas a real
        // change of shape for the continuity checks.
        steep.areaDefinitionData.ascensionWithDelta = new DeltableParam(-0.6f, 0);
        steep.areaDefinitionData.generators[0].type = GeneratorDefinition.Type.PerlinNoise;
        var manager = TestLevel.Generate(TestLevel.Create(3, flat, steep));
        var areas = new HashSet<AreaDefinitionData>();
        for (var i = 0; i < 40; i++)
        {
            var ground = manager.Ground(i);
            // Segment i + 1 is read for every i up to 39, so 41 segments are generated.
            var next = manager.Ground(i + 1);
            Assert.Equal(65, ground.Length);
            // Points are 0.5 apart and a segment is 32 wide; in segment 2, point 10 is at 64 + 5 =
            // 69, and point 64 is at 96, the x of segment 3's first point.
            Assert.All(Enumerable.Range(0, 65), k => Assert.Equal(32 * i + 0.5f * k, ground[k].x, 3));
            Assert.True((ground[64] - next[0]).magnitude < 1e-3f, "ground breaks between segments " + i + " and " + (i + 1));
            var end = manager.Data<GroundData>(i).vertices[64];
            var start = manager.Data<GroundData>(i + 1).vertices[0];
            // Equal normals at the shared point mean the surface has no kink there, not only no
            // gap.
            Assert.True((end.normal - start.normal).magnitude < 1e-3f, "ground bends between segments " + i + " and " + (i + 1));
            areas.Add(manager.areaProvider.DataFor(i).current.definition);
        }
        // Both areas must occur within the 40 segments; otherwise no area border was checked.
        Assert.Equal(2, areas.Count);
    }

    // A generator of the second distorted sine type, offered with its distortion, lifts and lowers the ground as the first does.
    [Fact]
    public void ASecondDistortedSineShapesTheGround()
    {
        var flat = TestLevel.Area();
        flat.areaDefinitionData.generators[0].enabled = false;
        var distorted = TestLevel.Area();
        distorted.areaDefinitionData.generators[0].type = GeneratorDefinition.Type.SineDistorted2;
        distorted.areaDefinitionData.generators[0].extraParam = 1f;
        // Both levels use seed 3 and the same ascension, so the height difference in segment 2
        // comes from the generator alone.
        var flatGround = TestLevel.Generate(TestLevel.Create(3, flat)).Ground(2);
        var ground = TestLevel.Generate(TestLevel.Create(3, distorted)).Ground(2);
        Assert.True(Enumerable.Range(0, 65).Max(k => Mathf.Abs(ground[k].y - flatGround[k].y)) > 2f);
    }

    [Fact]
    public void HandPlacedItemsAppearWhereTheyWerePlaced()
    {
        var level = TestLevel.Create(2, TestLevel.Area());
        var placed = new[]
        {
            new BandAid { type = BandAidType.Coin, x = 40.5f, height = 3 },
            new BandAid { type = BandAidType.Energy, x = 70, height = 5 },
            new BandAid { type = BandAidType.Key, x = 100, height = 4 },
            new BandAid { type = BandAidType.Key, x = 101, height = 4 },
            new BandAid { type = BandAidType.Boost, x = 130, height = 6 },
            new BandAid { type = BandAidType.Bombs, x = 190, height = 10 },
            new BandAid { type = BandAidType.Poison, x = 160, height = 0 },
        };
        // The placements fall into segments 1 to 5 at 32 units per segment (40.5 is in segment 1,
        // 190 in segment 5), so 8 segments cover them all.
        level.levelParameters.customizationData.AddRange(placed);
        var manager = TestLevel.Generate(level);
        var items = TestLevel.Items(manager, 8);
        var kinds = new Dictionary<BandAidType, string>
        {
            { BandAidType.Coin, "coin" }, { BandAidType.Energy, "energy" }, { BandAidType.Key, "key" },
            { BandAidType.Boost, "boost" }, { BandAidType.Bombs, "bomb" }, { BandAidType.Poison, "poison" },
        };
        foreach (var kind in kinds)
        {
            // Bombs come as a formation of 3, 3 apart, around the placed point.
            var offsets = kind.Key == BandAidType.Bombs ? new[] { -3f, 0, 3 } : new[] { 0f };
            var expected = placed.Where(b => b.type == kind.Key)
                .SelectMany(b => offsets.Select(dy => new Vector2(b.x, manager.VerticalPositionAtX(b.x) + b.height + dy))).ToList();
            Assert.Equal(expected.Count, items[kind.Value].Count);
            for (var i = 0; i < expected.Count; i++)
            {
                // Every point found must be flagged custom, so generated items can't make up the
                // expected counts.
                Assert.True(items[kind.Value][i].custom);
                Assert.True((items[kind.Value][i].position - expected[i]).magnitude < 1e-4f, kind.Value + " at " + items[kind.Value][i].position);
            }
        }
        // Six kinds means nothing besides the placements appears, since the random items are not
        // enabled here.
        Assert.Equal(6, items.Count);
        var keys = manager.Data<KeyData>(3).keys;
        // The keys at 100 and 101 both lie in segment 3 (96 to 128) and must get separate ids.
        Assert.Equal(2, keys.Select(k => k.id).Distinct().Count());
    }

    [Fact]
    public void MeshesExportForTheFirstSegments()
    {
        var area = TestLevel.Area();
        area.areaDefinitionData.islandParameters.enabled = true;
        area.areaDefinitionData.islandParameters.probability = 0.1f;
        area.areaDefinitionData.ceilingParameters.enabled = true;
        var level = TestLevel.Create(4, area);
        // 4 * 32 units is four segments, so progress goes up in quarters, and ToList runs the
        // enumeration to its end before the asserts.
        var progress = level.GenerateMeshForExport(4 * 32, null).ToList();
        Assert.Equal(new[] { 0, 0.25f, 0.5f, 0.75f, 1 }, progress);
        // Once the export has finished, no level may remain marked as exporting.
        Assert.Null(LevelInstance.LevelCurrentlyExportingMesh);
        var meshes = GameObject.Find("GeneratedMesh").GetComponentsInChildren<MeshFilter>();
        var names = meshes.Select(m => m.gameObject.name).Distinct().ToList();
        for (var i = 0; i < 4; i++)
        {
            Assert.Contains("GroundMeshData_" + i, names);
            Assert.Contains("CeilingMeshData_" + i, names);
        }
        // An island probability of 0.1 is still expected to yield at least one island mesh in four
        // segments with seed 4.
        Assert.Contains(names, n => n.StartsWith("IslandMeshData_"));
        foreach (var filter in meshes)
        {
            var mesh = filter.mesh;
            Assert.NotEmpty(mesh.triangles);
            // Indices must come in whole triangles and point at existing vertices.
            Assert.Equal(0, mesh.triangles.Length % 3);
            Assert.All(mesh.triangles, t => Assert.InRange(t, 0, mesh.vertices.Length - 1));
            var corners = Enumerable.Range(0, mesh.triangles.Length / 3).Select(t => Enumerable.Range(3 * t, 3).Select(k => mesh.vertices[mesh.triangles[k]]));
            // At least one triangle must have three distinct corners, so a mesh made only of
            // collapsed triangles fails.
            Assert.Contains(corners, c => c.Distinct().Count() == 3);
        }
    }
}
