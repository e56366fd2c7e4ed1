namespace Generation
{
    // A key: where it is, the kind of path it lies on ((int)PathType) and its id within the level.
    public struct KeyPoint
    {
        public readonly ProviderPoint providerPoint;
        public readonly int pathIndex;
        public readonly int id;

        public KeyPoint(ProviderPoint providerPoint, int pathIndex, int id)
        {
            this.providerPoint = providerPoint;
            this.pathIndex = pathIndex;
            this.id = id;
        }
    }
}
