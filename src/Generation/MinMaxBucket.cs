namespace Generation
{
    // Per-bucket y bounds that CeilingProvider fills in and keeps on the Ceiling; nothing reads them back, so
    // nothing is kept.
    public class MinMaxBucket
    {
        public MinMaxBucket(float size, float minX, float maxX)
        {
        }

        public void AddEntry(float x, float y)
        {
        }
    }
}
