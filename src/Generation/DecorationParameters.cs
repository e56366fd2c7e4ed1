namespace Generation
{
    // Decorations on the ground: chance per unit, spacing, tilt limit (degrees, negative for none), and the
    // random depth offset and scale; frontPoolShare and backPoolShare are the shares taken from the pools.
    [System.Serializable]
    public class DecorationParameters
    {
        public bool enabled = true;
        [Probability(1, 0, 1)]
        public float probability = 0.2f;
        public float minimumDistance = 3;
        public float angleLimit = 30;
        public Range zRandomDisplacement = new Range(0, 1);
        public Range scale = new Range(0.8f, 1.2f);
        public float frontPoolShare = 0.25f;
        public float backPoolShare = 0.25f;
    }
}
