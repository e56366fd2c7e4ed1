/*
 * Serializable per-area air bomb settings. The fields shared by all providers are exposed through
 * the IProviderParameters properties.
 */
namespace Generation
{
    // Air bombs hang in formations (a column of numberOfBombsInFormation, formationSpacing apart) on the item
    // path; homing bombs use the homing prefab.
    [System.Serializable]
    public class AirbombParameters : IProviderParameters
    {
        public bool enabled;
        public bool homingBombs;
        public ItemPlacement itemPlacement;
        [Probability(10, 0, 1)]
        public float probability = 0.5f;
        /// <summary>
        /// Measured in x from the area start. AirbombProvider rejects points before it.
        /// </summary>
        public float firstBombAt;
        /// <summary>
        /// AirbombProvider returns this as the area's minimum distance.
        /// </summary>
        public float minimumDistance = 60;
        /// <summary>
        /// Values below 1 are raised to 1 by AirbombData.
        /// </summary>
        public int numberOfBombsInFormation = 3;
        /// <summary>
        /// This is the vertical gap between neighbouring bombs in one formation.
        /// </summary>
        public float formationSpacing = 3;
        public MovableHazardParameters movableParameters = new MovableHazardParameters();
        public float distanceToExistingCollectibles = 10;
        public float distanceToExistingHazards = 20;

        public float Probability { get { return probability; } }
        public bool Enabled { get { return enabled; } }
        public ItemPlacement ItemPlacement { get { return itemPlacement; } }
        public float DistanceToCollectibles { get { return distanceToExistingCollectibles; } }
        public float DistanceToHazards { get { return distanceToExistingHazards; } }
    }
}
