/*
 * Builds the wind zones of one ground segment from the ground surface and from designer-placed
 * wind band-aids. Generate keeps a sliding cache of eight segments of ground vertices, so scans
 * that start in the current segment can run into the next seven. It adds band-aid winds and,
 * unless only band-aids are wanted, scans the current segment for cliffs to place vertical
 * updrafts and level stretches to place horizontal winds. End positions of the last winds persist
 * between calls so spacing holds across segment borders. The cache lines up with segmentIndex only
 * when Generate is called for segments 0, 1, 2 and so on in order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Generation {
public class WindProvider : AbstractProvider<WindData> {
    private GroundProvider groundProvider;
    private CustomizationProvider customizationProvider;

    private SurfaceVertex[] groundVertices;
    private int segmentVertexCount;

    private Vector2 lastWindEndPosition;
    private Vector2 lastUpWindEndPosition;

    public WindProvider(CommonParameters commonParameters,
        GroundProvider groundProvider,
        CustomizationProvider customizationProvider) : base(commonParameters) {
        this.groundProvider = groundProvider;
        this.customizationProvider = customizationProvider;
    }

    /// <summary>
    /// Scans right from startIndex and returns the last index whose y stays within [minValue,
    /// maxValue]. It returns −1 if the start is outside, or the last cached index if the range
    /// never breaks.
    /// </summary>
    private int FindLastVertexWithinYRange(IList<SurfaceVertex> vertices, int startIndex, float minValue, float maxValue) {
        if (vertices[startIndex].point.y < minValue || vertices[startIndex].point.y > maxValue) {
            return -1;
        }

        const int increment = 1;
        for (var i = startIndex + increment; i < vertices.Count; i += increment) {
            if (vertices[i].point.y < minValue || vertices[i].point.y > maxValue) {
                return i - increment;
            }
        }

        return vertices.Count - 1;
    }

    /// <summary>
    /// Same scan as FindLastVertexWithinYRange, but for a run of vertices with normal.x at or below
    /// −0.5, faces turned toward −x; −1 if the start vertex is not one.
    /// </summary>
    private int FindLastCliffVertex(IList<SurfaceVertex> vertices, int startIndex) {
        const float cliff = 0.5f;
        if (vertices[startIndex].normal.x > -cliff) {
            return -1;
        }

        for (var i = startIndex + 1; i < vertices.Count; i++) {
            if (vertices[i].normal.x > -cliff) {
                return i - 1;
            }
        }

        return vertices.Count - 1;
    }

    /// <summary>
    /// The first call fills the window with segments 0–7. A segment whose vertex count differs from
    /// segment 0 is logged and skipped, leaving its slot at default values. Later calls shift the
    /// window one segment left and append segment segmentIndex + 7.
    /// </summary>
    protected void UpdateGroundVerticesCache(int segmentIndex) {
        if (groundVertices == null) {
            GroundData groundData = groundProvider.DataFor(0);
            groundVertices = new SurfaceVertex[groundData.vertices.Count * 8];
            segmentVertexCount = groundData.vertices.Count;
            groundData.vertices.CopyTo(groundVertices, 0);

            for (int i = 1; i < 8; i++) {
                GroundData agingGroundData = groundProvider.DataFor(i);
                if (agingGroundData.vertices.Count != segmentVertexCount) {
                    Debug.LogError("Non-uniform segment vertex count (" +
                                   agingGroundData.vertices.Count + " vs " + segmentVertexCount + ")");
                    continue;
                }

                agingGroundData.vertices.CopyTo(0, groundVertices,
                    segmentVertexCount * i, segmentVertexCount);
            }
        }
        else {
            Array.Copy(groundVertices, segmentVertexCount, groundVertices, 0,
                groundVertices.Length - segmentVertexCount);

            CachedList<SurfaceVertex> lastSegmentVertexList =
                groundProvider.DataFor(segmentIndex + 8 - 1).vertices;
            lastSegmentVertexList.CopyTo(0, groundVertices,
                groundVertices.Length - segmentVertexCount, segmentVertexCount);
        }
    }

    protected override WindData Generate(int segmentIndex) {
        UpdateGroundVerticesCache(segmentIndex);
        WindParameters windParameters = Area(segmentIndex).WindParameters;
        AreaData areaData = areaProvider.DataFor(segmentIndex);
        // Because && binds tighter than ||, there is no wind when this area disables it or when it
        // blends into an upcoming area that disables it.
        if (!windParameters.enabled || areaData.blended && !areaData.upcoming.WindParameters.enabled) {
            return new WindData(new List<WindData.WindInfo>());
        }
        var windInfos = new List<WindData.WindInfo>();
        CustomizationData customizationData = customizationProvider.DataFor(segmentIndex);
        IList<CustomizedPoint> customPoints = customizationData.PointsFor(GetDataType());
        float distanceBetweenSqr = windParameters.DistanceBetweenWinds * windParameters.DistanceBetweenWinds;
        float minLength = windParameters.WindLength.minimum;
        float maxLength = windParameters.WindLength.maximum;
        float minUpwind = windParameters.UpwindHeight.minimum;
        float maxUpwind = windParameters.UpwindHeight.maximum;

        // UpdateBandAid may fill in the stored size of an older wind band-aid before
        // PlaceWindBandAid places a wind from the point's data.
        foreach (CustomizedPoint customizedPoint in customPoints) {
            if (customizedPoint != null) {
                UpdateBandAid(windParameters, customizedPoint, windParameters.GenerateUpwind);
                PlaceWindBandAid(windParameters, customizedPoint, windInfos);
            }
        }

        if (windParameters.OnlyBandAid) {
            return new WindData(windInfos);
        }

        Area area = Area(segmentIndex);
        // Only the current segment's vertices start winds, but end searches read into the
        // following cached segments. i may jump past the segment, which ends the loop.
        for (int i = 0; i < segmentVertexCount; i++) {
            Vector2 point = groundVertices[i].point;
            float xPosition = point.x - area.areaStart.x;
            // Skips vertices before firstWindAt from the area start, and any still behind the end
            // of the previous wind or updraft, including one from an earlier segment.
            if (xPosition < windParameters.firstWindAt || point.x < lastWindEndPosition.x ||
                point.x < lastUpWindEndPosition.x) {
                continue;
            }

            if (windParameters.GenerateUpwind) {
                int nextCliffIndex = FindLastCliffVertex(groundVertices, i);
                // Forced upwind puts a short updraft at each eligible vertex, running from offset
                // left of it to 1 unit right and minUpwind up. The next one waits
                // DistanceBetweenWinds past its end, and the extra i++ skips a vertex.
                if (windParameters.ForcedUpwind) {
                    float offset = windParameters.OffsetFromGround;
                    Vector2 alignedStart = new Vector2(point.x - offset, point.y);
                    Vector2 alignedEnd = alignedStart + Vector2.right + Vector2.up * minUpwind;
                    var info = CreateInfo(alignedStart, alignedEnd, windParameters);
                    windInfos.Add(info);
                    lastUpWindEndPosition = alignedEnd + Vector2.right * windParameters.DistanceBetweenWinds;
                    // Resetting to Vector2.zero makes later spacing checks compare with the origin
                    // rather than the last horizontal wind.
                    lastWindEndPosition = Vector2.zero;
                    i++;
                    continue;
                }

                // A cliff whose height is strictly between minUpwind and maxUpwind gets a vertical
                // updraft 20% of the way from base to top, shifted left by the ground offset and
                // ending UpwindGapSize below the top. Base (100, 10), top (110, 40), offset 2 and
                // gap 5 give (100, 10) to (100, 35), and the scan resumes after the cliff.
                if (nextCliffIndex != -1) {
                    float cliffHeight = groundVertices[nextCliffIndex].point.y - point.y;
                    if (cliffHeight > minUpwind && cliffHeight < maxUpwind) {
                        float offset = windParameters.OffsetFromGround;
                        Vector2 alignedStart = new Vector2(point.x - offset, point.y);
                        Vector2 alignedEnd = new Vector2(groundVertices[nextCliffIndex].point.x,
                            groundVertices[nextCliffIndex].point.y - windParameters.UpwindGapSize);
                        float lerpX = Mathf.Lerp(point.x, groundVertices[nextCliffIndex].point.x, 0.2f) - offset;
                        var lerpedStart = new Vector2(lerpX, alignedStart.y);
                        var lerpedEnd = new Vector2(lerpX, alignedEnd.y);
                        var info = CreateInfo(lerpedStart, lerpedEnd, windParameters);
                        windInfos.Add(info);
                        lastUpWindEndPosition = alignedEnd;
                        lastWindEndPosition = Vector2.zero;
                        i = nextCliffIndex;
                        continue;
                    }
                }
            }

            // A horizontal wind covers the run of vertices within ±HeightThreshold of the start
            // height. It needs a run longer than minLength and a start more than
            // DistanceBetweenWinds from the last wind's end (compared squared), and it is cut to
            // maxLength. Start (50, 5), threshold 3, run ending at x = 90 and max 30 give a wind
            // from x 50 to 80.
            int endIndex = FindLastVertexWithinYRange(groundVertices, i,
                point.y - windParameters.HeightThreshold, point.y + windParameters.HeightThreshold);
            float windLength = groundVertices[endIndex].point.x - point.x;
            if (windLength > minLength && (point - lastWindEndPosition).sqrMagnitude > distanceBetweenSqr) {
                if (windLength > maxLength) {
                    windLength = maxLength;
                }
                Vector2 alignedStart = new Vector2(point.x, point.y + windParameters.OffsetFromGround);
                // Taking the end height from the ground at the end x keeps a clipped wind
                // OffsetFromGround above the surface.
                float nextSegmentHeight = groundProvider.GroundVertexAtX(point.x + windLength).point.y;
                Vector2 alignedEnd = new Vector2(alignedStart.x + windLength,
                    nextSegmentHeight + windParameters.OffsetFromGround);

                var info = CreateInfo(alignedStart, alignedEnd, windParameters);
                windInfos.Add(info);
                lastWindEndPosition = alignedEnd;
                i = endIndex;
            }
        }

        return new WindData(windInfos);
    }

    private static WindData.WindInfo CreateInfo(Vector2 alignedStart, Vector2 alignedEnd, WindParameters windParameters) {
        return new WindData.WindInfo {
            position = alignedStart,
            endPosition = alignedEnd,
            width = windParameters.WindWidth,
            force = windParameters.Force,
            backwards = windParameters.Backwards
        };
    }

    /// <summary>
    /// Measures a default size. A vertical wind starts at the customized point and rises
    /// max(UpwindHeight.minimum, 30). A horizontal wind starts OffsetFromGround above the base
    /// vertex and runs max(WindLength.minimum, 30) to the ground height there. The x extent is
    /// truncated to int and the y extent kept as float.
    /// </summary>
    private void UpdateBandAid(WindParameters windParameters, CustomizedPoint customizedPoint, bool vertical) {
        Vector2 point = vertical ?
            customizedPoint.AbsolutePoint() :
            new Vector2(customizedPoint.baseVertex.point.x, customizedPoint.baseVertex.point.y + windParameters.OffsetFromGround);
        float length = Mathf.Max(windParameters.WindLength.minimum, 30);

        float nextHeight = groundProvider.GroundVertexAtX(point.x + length).point.y +
            windParameters.OffsetFromGround;
        var end = vertical ?
            new Vector2(point.x, point.y + Mathf.Max(windParameters.UpwindHeight.minimum, 30)) :
            new Vector2(point.x + length, nextHeight);

        var data = new BandAidData();
        data.intValue = (int)(end.x - point.x);
        data.floatValue = end.y - point.y;

        UpdateOldWindBandAid(customizedPoint, data);
    }

    private void PlaceWindBandAid(WindParameters windParameters, CustomizedPoint customizedPoint, List<WindData.WindInfo> windInfos) {
        Vector2 alignedStart = customizedPoint.AbsolutePoint();
        // The int value is the x extent and the float value the y extent, in the layout
        // UpdateBandAid writes.
        Vector2 alignedEnd = new Vector2(alignedStart.x + customizedPoint.data.intValue,
            alignedStart.y + customizedPoint.data.floatValue);
        var info = CreateInfo(alignedStart, alignedEnd, windParameters);
        windInfos.Add(info);
    }

    /// <summary>
    /// Only the first wind band-aid at the same x is checked, and its data is replaced only while
    /// both values are still zero, so stored sizes are kept.
    /// </summary>
    private void UpdateOldWindBandAid(CustomizedPoint customizedPoint, BandAidData data) {
        foreach (BandAid bandAid in levelParameters.customizationData) {
            if (bandAid.type == BandAidType.Wind &&
                Mathf.Approximately(bandAid.x, customizedPoint.AbsolutePoint().x)) {
                if (bandAid.data.intValue != 0 || !Mathf.Approximately(bandAid.data.floatValue, 0)) {
                    return;
                }
                bandAid.data = data;
                Debug.Log("Old wind updated in " + levelParameters.Identifier);
                return;
            }
        }
    }

    /// <summary>
    /// Returns the first point whose base vertex x is within 0.1 of xPos, or null.
    /// </summary>
    private CustomizedPoint CustomPoint(IList<CustomizedPoint> customPoints, float xPos) {
        foreach (CustomizedPoint customizedPoint in customPoints) {
            if (Mathf.Abs(customizedPoint.baseVertex.point.x - xPos) < 0.1f) {
                return customizedPoint;
            }
        }

        return null;
    }

    public override void DebugDraw(int index) {
        DataFor(index).DebugDraw();
    }
}
}
