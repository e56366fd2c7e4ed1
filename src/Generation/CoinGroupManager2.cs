namespace Generation
{
    // The level's coin-group bookkeeping: a segment view announces itself when it is built; nothing here
    // reads that back.
    public class CoinGroupManager2
    {
        public void SegmentUpdated(int segmentIndex)
        {
        }
    }
}
