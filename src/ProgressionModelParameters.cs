/*
 * Data assets for progression simulation: a coin rate per world and, per bird type, a speed range,
 * a coin bonus and distances per world and upgrade level. The code here only stores these values.
 */
using System.Collections.Generic;

using UnityEngine;

using Generation;

using Object = UnityEngine.Object;

public class ProgressionModelInputParameters : ScriptableObject {
    public WorldSimulationParameters tropicParameters;
    public WorldSimulationParameters mountainsParameters;
    public WorldSimulationParameters arcticParameters;
    public WorldSimulationParameters desertParameters;
    public WorldSimulationParameters cavesParameters;

    public List<SimulatedBirdCapabilities> simulatedBirdCapabilities =
        new List<SimulatedBirdCapabilities>();
}

[System.Serializable]
public class SimulatedBirdCapabilities {
    public BirdType birdType;
    public float speedMin = 10;
    public float speedMax = 15;
    public float coinBonus = 1;

    public List<SimulatedBirdFlightResults> flightResults =
        new List<SimulatedBirdFlightResults>();
}

[System.Serializable]
public class SimulatedBirdFlightResults {
    public World world;
    public List<Vector2> distancesByUpgradeLevels = new List<Vector2>();
}

[System.Serializable]
public class WorldSimulationParameters {
    /// <summary>
    /// Applies to newly created instances; a serialized asset keeps whatever value it stored.
    /// </summary>
    public float coinsPerKm = 200;
}
