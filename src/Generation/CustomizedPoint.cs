using UnityEngine;

namespace Generation
{
    // A hand-placed item (band-aid): the ground under it and its height above that ground.
    public class CustomizedPoint
    {
        public readonly SurfaceVertex baseVertex;
        readonly BandAid bandAid;

        public CustomizedPoint(SurfaceVertex baseVertex, BandAid bandAid)
        {
            this.baseVertex = baseVertex;
            this.bandAid = bandAid;
        }

        // Read through the band-aid, which WindProvider may update.
        public BandAidData data
        {
            get { return bandAid.data; }
        }

        public Vector2 AbsolutePoint()
        {
            return baseVertex.point + Vector2.up * bandAid.height;
        }
    }
}
