/*
 * Editor-serialized wind settings for an area: plain fields with defaults and no behaviour of
 * their own.
 */
namespace Generation
{
    /// <summary>
    /// Generate parameters that appear in the editor.
    /// </summary>
    [System.Serializable]
    public class WindParameters
    {
        public bool enabled;
        public bool OnlyBandAid;
        public bool Backwards;
        public bool GenerateUpwind;
        public bool ForcedUpwind;
        public float firstWindAt;

        public float HeightThreshold = 1;
        public float DistanceBetweenWinds = 100;
        public float OffsetFromGround = 2;
        public float Force = 100f;
        /// <summary>
        /// Length range, defaulting to 30 to 100.
        /// </summary>
        public Range WindLength = new Range(30, 100);
        public float WindWidth = 10;
        public Range UpwindHeight = new Range(30, 1000);
        public float UpwindGapSize = 5;
    }
}
