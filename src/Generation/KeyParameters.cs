/*
 * Per-area key settings that KeyProvider reads through IProviderParameters: whether keys may
 * appear, how they are placed, their chance per unit, the first allowed distance, the spacing
 * between keys, and the distance kept from collectibles and hazards.
 */
namespace Generation
{
    [System.Serializable]
    public class KeyParameters : IProviderParameters
    {
        public bool enabled;
        public ItemPlacement itemPlacement;
        [Probability(1, 0, 0.1f)]
        public float probability = 0.02f;
        public float firstKeyAt;
        public float minimumDistance = 100;
        public float distanceToExistingCollectibles = 5;
        public float distanceToExistingHazards = 3;

        public float Probability { get { return probability; } }
        public bool Enabled { get { return enabled; } }
        public ItemPlacement ItemPlacement { get { return itemPlacement; } }
        public float DistanceToCollectibles { get { return distanceToExistingCollectibles; } }
        public float DistanceToHazards { get { return distanceToExistingHazards; } }
    }
}
