/*
 * Builds one AreaData per segment, each segment starting at the end point of the one before it. An
 * Area comes from a weighted random pick among enabled area definitions and is re-placed at each
 * new start point until it reports its last segment. On that segment a following area is picked
 * and started at a height matched to its ascension, and the AreaData carries both areas. Generate
 * changes the shared currentPoint and currentArea, so each call continues from the previous one.
 * It also records where each definition last ended, for spacing, and which segments got a weak
 * pick, for debug drawing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{

    public class AreaProvider : AbstractProvider<AreaData>
    {
        /// <summary>
        /// Start of the next segment to generate. It is (0, 0) before the first call and afterwards
        /// the end point of the last AreaData.
        /// </summary>
        Vector2     currentPoint;

        /// <summary>
        /// Null only until the first Generate call, which uses that to create the opening area
        /// without a previous definition.
        /// </summary>
        Area        currentArea = null;
        
        /// <summary>
        /// Filled in list order, which matters: the first entry wins testingOnlyThis ties and is
        /// the fallback when nothing is picked.
        /// </summary>
        List<AreaDefinitionData> areaDefinitionDatas = new List<AreaDefinitionData>();
        List<int>   invalidAreas = new List<int>();

        public AreaProvider(CommonParameters commonParameters) : base(commonParameters)
        {
            for (int i = 0; i < commonParameters.levelParameters.areas.Count; ++i)
            {
                AreaDefinition auxAreaDefinition = commonParameters.levelParameters.areas[i];
                // Checks the component's Behaviour.enabled flag, not the data's isEnabled field.
                if (auxAreaDefinition.enabled)
                {
                    areaDefinitionDatas.Add(auxAreaDefinition.areaDefinitionData);
                }
            }
            invalidAreas.Clear();
        }

        /// <summary>
        /// On a handover segment, the returned data holds both the ending area and the next one.
        /// currentArea then becomes the next area for the following call.
        /// </summary>
        protected override AreaData Generate(int segmentIndex)
        {
            if (currentArea == null)
            {
                // Generate first area
                AreaDefinitionData random = RandomAreaDefinition(segmentIndex);

                currentArea = new Area(currentPoint, random, null, levelParameters, levelAssets, randomizer, segmentIndex);

                UpdateAreaGenerationInfo(random, currentArea.areaEnd.x);
            }
            else
            {
                // Same area, different start
                currentArea = currentArea.DuplicateAt(currentPoint);
            }

            AreaData data;
            // Only the last segment of an area picks a successor, so each area spans as many
            // segments as its own length allows.
            if (currentArea.IsLastSegment)
            {
                AreaDefinitionData random = RandomAreaDefinition(segmentIndex);

                // The next area starts at the current x but at a height derived from both
                // ascensions, not at the old area's end height.
                Vector2 startPoint = CalculateBlendedStartPoint(random);

                // Next area
                Area nextArea = new Area(startPoint, random, currentArea.definition, levelParameters, levelAssets, randomizer, segmentIndex);

                data = new AreaData(currentArea, nextArea);
                currentArea = nextArea;
                
                UpdateAreaGenerationInfo(random, nextArea.areaEnd.x);
            }
            else
            {
                data = new AreaData(currentArea);
            }

            // Chaining point: the next call's areas and candidate checks use this end point as
            // their x.
            currentPoint = data.endPoint;
            return (data);
        }

        /// <summary>
        /// Spacing record for one definition. The initial value is overwritten as soon as an entry
        /// is created.
        /// </summary>
        class AreaDefinitionData_GenerationInfo
        {
            public float lastEndX = -100000.0f;      // Last time this same type of area was generated, end position of generation.
        }
        /// <summary>
        /// Holds entries only for definitions that have been picked at least once. Without an entry
        /// the minDistanceBetweenSameArea rule does not apply.
        /// </summary>
        Dictionary<AreaDefinitionData, AreaDefinitionData_GenerationInfo> areaGenerationInfo = new Dictionary<AreaDefinitionData, AreaDefinitionData_GenerationInfo>();
        /// <summary>
        /// Called with the picked area's end x, so spacing is measured from where that area
        /// finishes, not where it starts.
        /// </summary>
        void UpdateAreaGenerationInfo(AreaDefinitionData areaDefinition, float lastEndX)
        {
            AreaDefinitionData_GenerationInfo generationInfo;
            if (! areaGenerationInfo.TryGetValue(areaDefinition, out generationInfo))
            {
                generationInfo = new AreaDefinitionData_GenerationInfo();
                areaGenerationInfo[areaDefinition] = generationInfo;
            }
            generationInfo.lastEndX = lastEndX;
        }

        // The ascension from the current point to the start point must match the 
        // ascension of the area we're blending to
        Vector2 CalculateBlendedStartPoint(AreaDefinitionData areaDefinition)
        {
            // Example: with currentPoint.y = 100, current ascension 2 and new ascension 3,
            // originHeight = 132 and startHeight = 132 - 48 = 84.
            var originHeight = currentPoint.y + 16 * currentArea.ascension;
            // The new definition's delta is evaluated at the outgoing area's start x, not at
            // currentPoint.x.
            var startHeight = originHeight - 16 * areaDefinition.ascensionWithDelta.GetValue(currentArea.areaStart.x, areaDefinition.maxDeltaAt);

            return new Vector2(currentPoint.x, startHeight);
        }

        /// <summary>
        /// Weighted choice in a single pass: each candidate replaces the pick with probability
        /// weight / running sum. With weights 1 and 3, the first is taken with 1/1 and then
        /// replaced with 3/4, leaving final odds of 1/4 and 3/4. Penalties use tiny weights rather
        /// than exclusion, so a penalized area still wins when it is the only candidate.
        /// </summary>
        AreaDefinitionData RandomAreaDefinition(int segmentIndex)
        {
            AreaDefinitionData  random = null;
            float               sum = 0.0f;

            for (int i = 0; i < areaDefinitionDatas.Count; ++i)
            {
                var currentAreaDefinitionData = areaDefinitionDatas[i];

                if (currentAreaDefinitionData.testingOnlyThis)
                {
                    return currentAreaDefinitionData;
                }

                // Don't allow the same area in two consecutive posiitons
                if (currentArea != null && currentArea.definition == currentAreaDefinitionData && ! currentArea.definition.allowPlacingRepeatedly)
                {
                    continue;
                }

                // Only allow an start fence as very first
                if (segmentIndex > 0 && currentAreaDefinitionData.type == AreaTypeTag.TypeH_Start)
                {
                    continue;
                }

                // Start the game with a range of allowed area definitions
                if (currentPoint.x < currentAreaDefinitionData.placementRange.minimum)
                {
                    continue;
                }

                // Give more probability to types that look good with the current type
                float weight = currentAreaDefinitionData.weight;
                // Each penalty below assigns the weight rather than scaling it, so the last
                // matching rule decides. For example, out of range (0.0001) and then too close
                // (0.001) ends at 0.001.
                if (segmentIndex > 0)
                {
                    AreaDefinitionData lastRandom = DataFor(segmentIndex - 1).current.definition;
                    if (lastRandom.nextAllowedTypeMask != 0)
                    {
                        // Example: a type with value 3 gives key 8, so the previous area's mask
                        // must have bit 3 set to avoid the penalty.
                        int key = (1 << (int)currentAreaDefinitionData.type);
                        if ((lastRandom.nextAllowedTypeMask & key) == 0)
                        {
                            weight = 0.001f;
                        }
                    }
                }
                else
                {
                    // In segment zero only allow some areas
                    if (currentAreaDefinitionData.type != AreaTypeTag.TypeH_Start)
                    {
                        // Only start areas keep their full weight in segment 0; any other area
                        // only wins if no start area is a candidate.
                        weight = 0.00001f;
                    }
                }

                // Stop giving weight to various areas as distance gets bigger
                if (currentPoint.x > currentAreaDefinitionData.placementRange.maximum)
                {
                    weight = 0.0001f;
                }

                // Check if the area type has generated recently
                AreaDefinitionData_GenerationInfo areaGenerationInfo;
                if (currentAreaDefinitionData.minDistanceBetweenSameArea > 0 && this.areaGenerationInfo.TryGetValue(currentAreaDefinitionData, out areaGenerationInfo))
                {
                    var distanceFromLastOne = currentPoint.x - areaGenerationInfo.lastEndX;
                    if (distanceFromLastOne <= currentAreaDefinitionData.minDistanceBetweenSameArea)
                    {
                        weight = 0.001f;
                    }
                }

                // A configured weight of 0 or less removes the definition from the draw entirely.
                if (weight <= 0) continue;

                sum += weight;
                if (randomizer.Float() <= weight / sum)
                {
                    random = currentAreaDefinitionData;
                }
            }

            // A total below 1 means only low-weight or penalized candidates were left. The segment
            // is flagged for debug drawing, but the pick is still used.
            if (random == null || sum < 1.0f)
            {
                invalidAreas.Add(segmentIndex);
            }

            // With no candidates, the first enabled definition is used. An empty list makes this
            // index throw.
            return random ?? areaDefinitionDatas[0];
        }

        /// <summary>
        /// Passes whether the segment's pick was flagged as weak, so the area data can draw it
        /// differently.
        /// </summary>
        public override void DebugDraw(int index)
        {
            var isInvalidData = invalidAreas.Contains(index);
            var areaData = DataFor(index);

            areaData.DebugDraw(index, isInvalidData);
        }

        /// <summary>
        /// Segments are located with SegmentForX at both ends and every segment between them is
        /// merged. An inverted range returns the default zero-size box at the origin.
        /// </summary>
        public Bounds GetBoundsForRange(float startX, float endX)
        {
            // A default Bounds is a zero-size box at the origin, and Encapsulate keeps that point
            // inside the result.
            Bounds result = new Bounds();
            if (startX > endX)
            {
                return result;
            }

            var startIndex = SegmentForX(startX);
            var endIndex = SegmentForX(endX);

            for (var i = startIndex; i <= endIndex; ++i)
            {
                var areaData = DataFor(i);
                result.Encapsulate(areaData.current.GetBounds());
            }

            // A handover segment also holds the next area, whose bounds are added so the range
            // covers where it starts.
            var lastArea = DataFor(endIndex);
            if (lastArea.upcoming != null)
            {
                result.Encapsulate(lastArea.upcoming.GetBounds());
            }

            return result;
        }
    }
}
