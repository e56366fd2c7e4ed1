/*
 * xUnit tests that generate levels through the TestLevel helpers and check the rules
 * SegmentManager2's output keeps: the order of areas, the spacing of items, where islands sit,
 * what the ground queries return, and that segments built on a BackgroundThread match segments
 * built on the main thread. Every level comes from TestLevel.Create with a fixed seed, so a given
 * test sees the same level on each run. The constructor and Dispose reset EngineHost around each
 * test. Segments are 32 units wide, as the SegmentForX checks show. The threaded test uses
 * AssertSameLevel to compare its level with one exported on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Generation;
using UnityEngine;
using Xunit;

// The rules level generation rests on: which area comes next, how far apart items are, where islands float, what the
// ground queries answer, and generation on the generator thread.
public class GenerationRulesTests : IDisposable
{
    public GenerationRulesTests()
    {
        // xUnit makes a new instance for each test, so this reset runs before every test and no
        // test sees engine state left by another.
        EngineHost.Reset();
        // Runs generation in edit mode, as the editor tools do.
        Application.isPlaying = false;
    }

    public void Dispose()
    {
        EngineHost.Reset();
    }

    // The areas of the first segments in order, each once.
    static List<Area> Areas(SegmentManager2 manager, int segments)
    {
        // Consecutive segments that share an areaStart collapse into one entry. If segments 0 and
        // 1 share a start and segment 2 has a new one, the list has two entries. A definition used
        // again later gets a new entry because its areaStart differs.
        var areas = new List<Area>();
        for (var i = 0; i < segments; i++)
        {
            var area = manager.areaProvider.DataFor(i).current;
            if (areas.Count == 0 || areas.Last().areaStart != area.areaStart)
            {
                areas.Add(area);
            }
        }
        return areas;
    }

    static AreaDefinition Area(AreaTypeTag type, int sortOrder)
    {
        var area = TestLevel.Area(type, sortOrder);
        // Short areas make 80 segments pass through many area changes, which the filter checks
        // need.
        area.areaDefinitionData.lengthInSegments = new Range(2, 3);
        return area;
    }

    [Fact]
    public void AreasFollowTheirDefinitionsFilters()
    {
        var start = Area(AreaTypeTag.TypeH_Start, 0);
        var first = Area(AreaTypeTag.TypeA, 1);
        var second = Area(AreaTypeTag.TypeA, 2);
        var late = Area(AreaTypeTag.TypeB, 3);
        // The late area may only start where x is at least 400, as checked below.
        late.areaDefinitionData.placementRange = new Ranged(400, 10000);
        var off = Area(AreaTypeTag.TypeC, 4);
        // A disabled definition must never be chosen.
        off.enabled = false;
        var areas = Areas(TestLevel.Generate(TestLevel.Create(1, start, first, second, late, off)), 80);
        var definitions = areas.Select(a => a.definition).ToList();
        Assert.Same(start.areaDefinitionData, definitions[0]);
        Assert.Equal(1, definitions.Count(d => d == start.areaDefinitionData));
        Assert.DoesNotContain(off.areaDefinitionData, definitions);
        Assert.Contains(late.areaDefinitionData, definitions);
        Assert.All(areas.Where(a => a.definition == late.areaDefinitionData), a => Assert.True(a.areaStart.x >= 400));
        // No definition follows itself directly.
        for (var i = 1; i < definitions.Count; i++)
        {
            Assert.NotSame(definitions[i - 1], definitions[i]);
        }

        // Only the areas of the types a definition allows follow it (the others get a weight of 0.001).
        var a1 = Area(AreaTypeTag.TypeA, 0);
        // Only the TypeB bit is set, so only b may follow a1.
        a1.areaDefinitionData.nextAllowedTypeMask = 1 << (int)AreaTypeTag.TypeB;
        var b = Area(AreaTypeTag.TypeB, 1);
        var c = Area(AreaTypeTag.TypeC, 2);
        definitions = Areas(TestLevel.Generate(TestLevel.Create(2, a1, b, c)), 80).Select(a => a.definition).ToList();
        // Indexing the list shifted by one means definitions[i] is the predecessor of d, so this
        // keeps every definition placed right after a1.
        var followers = definitions.Skip(1).Where((d, i) => definitions[i] == a1.areaDefinitionData).ToList();
        Assert.NotEmpty(followers);
        Assert.All(followers, d => Assert.Same(b.areaDefinitionData, d));
        // c still appears somewhere, so the mask limits what follows a1 without removing c from
        // the level.
        Assert.Contains(c.areaDefinitionData, definitions);

        // An area marked for testing is the only one.
        var tested = Area(AreaTypeTag.TypeB, 1);
        // Even with a TypeA area at sortOrder 0 present, every one of the first 20 segments must
        // use this definition.
        tested.areaDefinitionData.testingOnlyThis = true;
        var manager = TestLevel.Generate(TestLevel.Create(3, Area(AreaTypeTag.TypeA, 0), tested));
        Assert.All(Enumerable.Range(0, 20), i => Assert.Same(tested.areaDefinitionData, manager.areaProvider.DataFor(i).current.definition));
    }

    [Fact]
    public void ItemsKeepTheirDistances()
    {
        var level = TestLevel.Create(7, TestLevel.Area());
        var parameters = level.levelParameters;
        TestLevel.EnableItems(parameters);
        // The sprayers' minimum of 20 is the value the spacing loop below checks.
        parameters.poisonSprayerParameters.minimumDistance = 20;
        parameters.groundCoinParameters.probability = 0.2f;
        var manager = TestLevel.Generate(level);
        // Keeps only the positions of each kind's ProviderPoints, in the segment order Items
        // collects them.
        var items = TestLevel.Items(manager, 60).ToDictionary(kind => kind.Key, kind => kind.Value.Select(p => p.position).ToList());
        // Coins are left out here, because grouped coins sit closer than their minimum and are
        // checked separately below.
        var minimum = new Dictionary<string, float>
        {
            { "energy", parameters.energyParameters.minimumDistance }, { "key", parameters.keyParameters.minimumDistance },
            { "boost", parameters.boostParameters.minimumDistance }, { "poison", parameters.poisonSprayerParameters.minimumDistance },
        };
        foreach (var kind in minimum)
        {
            var points = items[kind.Key];
            // More than three items of each kind make sure the spacing check sees several pairs.
            Assert.True(points.Count > 3, kind.Key);
            for (var i = 1; i < points.Count; i++)
            {
                // Consecutive items must be strictly farther apart than the minimum.
                Assert.True((points[i] - points[i - 1]).magnitude > kind.Value, kind.Key + " at " + points[i - 1] + " and " + points[i]);
            }
        }

        // A coin group takes lane points one after the other; the next group keeps the coins' minimum distance from it.
        var lane = Enumerable.Range(0, 60).SelectMany(i => manager.Data<CollectibleData>(i).laneGroups[0].points).Select(v => v.point).ToList();
        var coins = items["coin"];
        for (var i = 1; i < coins.Count; i++)
        {
            // A coin counts as grouped when its lane index comes right after the previous coin's.
            var grouped = lane.IndexOf(coins[i]) == lane.IndexOf(coins[i - 1]) + 1;
            Assert.True(grouped || (coins[i] - coins[i - 1]).magnitude > parameters.groundCoinParameters.minimumDistance, "coins at " + coins[i - 1] + " and " + coins[i]);
        }

        // Coins keep clear of the poison sprayers of their segment and of the next one (a hazard also clears the end of the segment before it).
        for (var i = 0; i < 59; i++)
        {
            // Sprayer x positions of this segment and the next. The loop stops at 58, so i + 1
            // stays within the 60 segments read.
            var sprayers = new[] { i, i + 1 }.SelectMany(s => manager.Data<PoisonSprayerData>(s).Points).Select(p => p.position.x).ToList();
            foreach (var coin in manager.Data<CoinData>(i).coins.Select(c => c.pos.position))
            {
                // Only the horizontal distance is compared.
                Assert.All(sprayers, x => Assert.True(Math.Abs(coin.x - x) >= parameters.groundCoinParameters.distanceToExistingHazards, "coin at " + coin + " by a sprayer at " + x));
            }
        }

        // No item before the collectible start, and no two items on one point.
        var collectibles = items["energy"].Concat(items["key"]).Concat(items["boost"]).Concat(coins).ToList();
        // Poison and bombs are not in this list, so only energy, keys, boosts and coins must lie
        // past the player position plus the collectible start distance.
        Assert.All(collectibles, p => Assert.True(p.x >= parameters.playerPosition.x + parameters.collectibleStartDistance));
        // Distinct uses Vector2 equality, so two items at exactly the same position would make the
        // counts differ.
        Assert.Equal(collectibles.Count, collectibles.Distinct().Count());
    }

    [Fact]
    public void IslandsFloatClearOfTheGroundAndApart()
    {
        var area = TestLevel.Area();
        var islands = area.areaDefinitionData.islandParameters;
        islands.enabled = true;
        // A probability of 0.1 over 50 segments should give more than 5 islands.
        islands.probability = 0.1f;
        var manager = TestLevel.Generate(TestLevel.Create(8, area));
        var all = Enumerable.Range(0, 50).SelectMany(i => manager.Data<IslandData>(i).islands).ToList();
        Assert.True(all.Count > 5);
        // Starting at float.MinValue lets the first island pass the gap check.
        float lastEnd = float.MinValue;
        foreach (var island in all)
        {
            var xs = island.vertices.Select(v => v.point.x).ToList();
            // The gap from the previous island's rightmost vertex to this island's leftmost vertex
            // must reach the minimum distance.
            Assert.True(xs.Min() - lastEnd >= islands.distanceBetween.minimum, "islands closer than " + islands.distanceBetween.minimum + " at " + xs.Min());
            // The 0.01 margin allows for float rounding in the island's width.
            Assert.True(xs.Max() - xs.Min() <= islands.length.maximum + 0.01f);
            lastEnd = xs.Max();
            // Lowest height an island vertex may reach above the ground. With a minimum height of
            // 10 and a maximum thickness of 4, every vertex must sit at least 6 above the ground
            // below it.
            var clearance = islands.heightAboveGround.minimum - islands.thickness.maximum;
            Assert.All(island.vertices, v => Assert.True(v.point.y - manager.VerticalPositionAtX(v.point.x) >= clearance, "island vertex " + v.point + " near the ground"));
        }

        // Each segment's island path is the upward outline over that segment, in x order.
        for (var i = 0; i < 50; i++)
        {
            var path = manager.Data<IslandData>(i).PathBaseVertices;
            // Segment i covers x from 32i to 32i + 32, both ends included.
            Assert.All(path, v => Assert.InRange(v.point.x, 32 * i, 32 * i + 32));
            // A normal y above 0.5 keeps only vertices that face mostly upward.
            Assert.All(path, v => Assert.True(v.normal.y > 0.5f));
            Assert.Equal(path.Select(v => v.point.x).OrderBy(x => x), path.Select(v => v.point.x));
        }
    }

    [Fact]
    public void GroundQueriesAnswerFromTheGeneratedGround()
    {
        // SegmentForX is the floor of x / 32: -0.01 gives -1, 31.99 gives 0 and 32 gives 1.
        Assert.Equal(-1, SegmentManager2.SegmentForX(-0.01f));
        Assert.Equal(0, SegmentManager2.SegmentForX(0));
        Assert.Equal(0, SegmentManager2.SegmentForX(31.99f));
        Assert.Equal(1, SegmentManager2.SegmentForX(32));

        var manager = TestLevel.Generate(TestLevel.Create(9, TestLevel.Area()));
        // Vertices of the first 10 segments joined together. Each segment holds 65 of them, so a
        // boundary point appears at the end of one segment and again at the start of the next.
        var ground = Enumerable.Range(0, 10).SelectMany(i => manager.Data<GroundData>(i).vertices).ToList();
        // Includes segment boundaries and x values that fall between the 0.5 vertex steps.
        foreach (var x in new[] { 0f, 0.2f, 0.3f, 31.8f, 32f, 63.74f, 100.5f, 200.1f })
        {
            var vertex = manager.GroundVertexAtX(x);
            // GroundVertexAtX returns the vertex nearest in x. For example, 0.2 gives the vertex
            // at 0 and 0.3 gives the one at 0.5.
            Assert.Equal(ground.OrderBy(v => Math.Abs(v.point.x - x)).First().point, vertex.point);
            // The height is that vertex's y, with no blending between neighbouring vertices.
            Assert.Equal(vertex.point.y, manager.VerticalPositionAtX(x));
            Assert.Equal(1, vertex.normal.magnitude, 3);
            Assert.True(vertex.normal.y > 0);
        }
        // An x before the level start answers with the first vertex.
        Assert.Equal(ground[0].point, manager.GroundVertexAtX(-5).point);

        // The closest ground vertex to a point is the closest of all of them.
        foreach (var point in new[] { new Vector2(50, 20), new Vector2(100, -10), new Vector2(150.3f, 16), new Vector2(220, 40) })
        {
            var expected = ground.Min(v => (v.point - point).magnitude);
            // Distances are compared instead of vertices, because vertices at equal distance could
            // be picked either way. The distances must agree to 4 decimals.
            Assert.Equal(expected, (manager.FindClosestGroundVertex(point).point - point).magnitude, 4);
        }

        // Removed segments read as the first one kept.
        for (var i = 0; i < 3; i++)
        {
            // Removes segments 0, 1 and 2.
            manager.SegmentModel(i).RemoveSegment();
        }
        // Index 3 * 65 = 195 is the first vertex of segment 3, at x 96, so x 10 in a removed
        // segment reads that vertex's height.
        Assert.Equal(ground[3 * 65].point.y, manager.VerticalPositionAtX(10));
        // Ground(1) now returns the points of segment 3, the first segment kept.
        Assert.Equal(ground[3 * 65].point, manager.Ground(1)[0]);
        // Four 0.5 steps past index 195 is x 98, so GroundVertexAtX(98) returns the vertex at that
        // x.
        Assert.Equal(ground[3 * 65 + 4].point, manager.GroundVertexAtX(98).point);
    }

    // The level as LevelInstance.GenerateMeshForExport leaves it: built with its mesh providers, the first segments generated.
    static SegmentManager2 Exported(int segments)
    {
        var area = TestLevel.Area();
        area.areaDefinitionData.islandParameters.enabled = true;
        area.areaDefinitionData.islandParameters.probability = 0.1f;
        var level = TestLevel.Create(11, area);
        TestLevel.EnableItems(level.levelParameters);
        // GenerateMeshForExport yields its progress lazily, so ToList runs the export to the end.
        // Exported(0) therefore gives a built level with no segments requested yet.
        level.GenerateMeshForExport(segments * 32, null).ToList();
        return level.segmentManager;
    }

    static void AssertSameLevel(SegmentManager2 expected, SegmentManager2 actual, int segments)
    {
        // Compares the items by kind, then the ground points and mesh shapes of each segment.
        Assert.Equal(TestLevel.Items(expected, segments), TestLevel.Items(actual, segments));
        for (var i = 0; i < segments; i++)
        {
            Assert.Equal(expected.Ground(i), actual.Ground(i));
            // Ground and island mesh shapes are joined in order, so shape k of one level is
            // compared with shape k of the other.
            var expectedShapes = expected.Data<GroundMeshData>(i).shapes.Concat(expected.Data<IslandMeshData>(i).shapes).ToList();
            var actualShapes = actual.Data<GroundMeshData>(i).shapes.Concat(actual.Data<IslandMeshData>(i).shapes).ToList();
            Assert.Equal(expectedShapes.Count, actualShapes.Count);
            for (var k = 0; k < expectedShapes.Count; k++)
            {
                Assert.Equal(expectedShapes[k].wall.vertices, actualShapes[k].wall.vertices);
                Assert.Equal(expectedShapes[k].wall.triangles, actualShapes[k].wall.triangles);
                Assert.Equal(expectedShapes[k].surface.vertices, actualShapes[k].surface.vertices);
            }
        }
    }

    [Fact]
    public void SegmentsGeneratedOnTheGeneratorThreadEqualThoseOfTheMainThread()
    {
        const int segments = 8;
        var expected = Exported(segments);

        // As LevelInstance streams a level: one EnsureGenerated job per segment on the generator thread.
        var threaded = Exported(0);
        var thread = new BackgroundThread(System.Threading.ThreadPriority.Lowest);
        thread.Start();
        try
        {
            var done = new List<int>();
            // done is read here and appended to by the job callbacks, so each access takes the
            // lock on it.
            Func<int> generated = () => { lock (done) return done.Count; };
            // A failing job with no callback comes first. The test expects the thread to record
            // the error and still run the jobs after it.
            thread.Run(() => { throw new InvalidOperationException("failing job"); }, null);
            for (var i = 0; i < segments; i++)
            {
                // Copies i so that each callback records its own segment index, not the loop
                // variable's final value.
                var index = i;
                thread.Run(threaded.SegmentModel(i).EnsureGenerated, () => { lock (done) done.Add(index); });
            }

            // Meanwhile the main thread reads the ground ahead of the generator and exports levels, sharing the CachedList pool.
            var deadline = DateTime.Now.AddSeconds(10);
            // Keeps reading until all segments are done or 10 seconds pass.
            for (var reads = 0; generated() < segments && DateTime.Now < deadline; reads++)
            {
                // Reads one segment past those finished, capped at the last one, and moves x
                // through 32 positions. With 2 done and reads at 37, x is 3 * 32 + 5 = 101.
                threaded.VerticalPositionAtX(Math.Min(generated() + 1, segments - 1) * 32 + reads % 32);
                // On every 50th read a whole level is also exported and compared on the main
                // thread while the jobs run.
                if (reads % 50 == 0)
                {
                    AssertSameLevel(expected, Exported(segments), segments);
                }
            }
            // The segments must have finished in the order they were queued.
            Assert.Equal(Enumerable.Range(0, segments), done);
            // The first GetErrors call holds the failing job's message, and the second returns an
            // empty string, so reading the errors clears them.
            Assert.Contains("failing job", thread.GetErrors());
            Assert.Equal("", thread.GetErrors());
        }
        finally
        {
            // Stopping in finally keeps the thread from running on after a failed assertion.
            thread.Stop();
        }
        // Stop does not wait for the thread to end, so Stopped is polled for up to 5 seconds.
        var stopping = DateTime.Now.AddSeconds(5);
        while (!thread.Stopped && DateTime.Now < stopping)
        {
            Thread.Sleep(1);
        }
        Assert.True(thread.Stopped);
        // Compared only after the thread has stopped, so every job has finished.
        AssertSameLevel(expected, threaded, segments);
    }
}
