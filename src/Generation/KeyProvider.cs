/*
 * Places keys through AbstractCollectibleProvider using the area's key parameters, and generates
 * them only when the level's generateKeys flag is set. Each key in a segment's data gets its id
 * from a counter that lives as long as the provider. Merged points beyond the count of path
 * indices are given PathType.Custom as their path kind.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    // Keys, if the level generates them, and the hand-placed ones. Ids count the level's keys in generation
    // order, so the same level gives the same key the same id (collected keys are remembered by id).
    public class KeyProvider : AbstractCollectibleProvider<KeyData>
    {
        readonly KeyData empty = new KeyData(new KeyPoint[0]);
        /// <summary>
        /// The id counter grows across segments, so the same ids come out only when a new provider
        /// generates segments in the same order.
        /// </summary>
        int nextId;

        public KeyProvider(CommonParameters commonParameters, CollectiblePointProvider collectibleProvider, CustomizationProvider customizationProvider)
            : base(commonParameters, collectibleProvider, customizationProvider, AbstractCollectible.Type.Key)
        {
        }

        protected override float MinimumDistanceFromOthers(Area area)
        {
            return area.KeyParameters.minimumDistance;
        }

        protected override float MinimumDistanceFromAreaStart(Area area)
        {
            return area.KeyParameters.firstKeyAt;
        }

        protected override bool IsValidPoint(Vector2 point, Area area, bool isGroundPoint)
        {
            return true;
        }

        protected override bool IsValidSegment(Area area, int segmentIndex)
        {
            // Whether keys are generated depends on the level's flag alone; the area and the
            // segment index are not used.
            return levelParameters.generateKeys;
        }

        protected override void PointAdded(Vector2 point, bool isGroundPoint)
        {
        }

        protected override IProviderParameters ParametersFor(Area area)
        {
            return area.KeyParameters;
        }

        protected override KeyData NewDataWithPoints(List<ProviderPoint> points, IList<CustomizedPoint> customPoints, List<int> pathIndices)
        {
            var merged = Merged(points, customPoints);
            var keys = new List<KeyPoint>(merged.Count);
            for (var i = 0; i < merged.Count; i++)
            {
                // For example, if the merged list holds 4 points and pathIndices holds 3, ids run
                // from nextId to nextId + 3 and the fourth key gets PathType.Custom.
                keys.Add(new KeyPoint(merged[i], i < pathIndices.Count ? pathIndices[i] : (int)PathType.Custom, nextId++));
            }
            return new KeyData(keys);
        }

        protected override KeyData EmptyData()
        {
            // Segments with no keys return the shared empty instance and use up no ids.
            return empty;
        }
    }
}
