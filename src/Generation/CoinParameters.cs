namespace Generation
{
    // Coins come in groups: a run of groupLength columns along a lane, lanes coins high, laneSpacing apart.
    [System.Serializable]
    public class CoinParameters
    {
        public bool enabled;
        [Probability(1, 0, 0.2f)]
        public float probability = 0.05f;
        public Range groupLength = new Range(4, 8);
        public int lanes = 1;
        public float laneSpacing = 1.5f;
        public float minimumDistance = 15;
        public float distanceToExistingCollectibles = 4;
        public float distanceToExistingHazards = 6;
    }
}
