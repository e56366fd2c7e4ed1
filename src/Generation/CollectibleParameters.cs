namespace Generation
{
    // Where the lanes for items run: how high over the ground and the islands, how far below a cave ceiling,
    // and how far apart the candidate points along a lane are.
    [System.Serializable]
    public class CollectibleParameters
    {
        public float heightAboveGround = 4;
        public float heightAboveIslands = 3;
        public float distanceBelowCeiling = 4;
        public float pointSpacing = 2;
    }
}
