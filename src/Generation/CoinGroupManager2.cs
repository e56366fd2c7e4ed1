namespace Generation
{
    // Keeps track of the coin groups of the level's segments; a segment view announces itself when it is built.
    public class CoinGroupManager2
    {
        int newestSegment = -1;

        public void SegmentUpdated(int segmentIndex)
        {
            newestSegment = segmentIndex;
        }
    }
}
