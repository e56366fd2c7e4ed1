/*
 * Pillar obstacle settings, adding nothing to the inherited obstacle parameters.
 */
using System;

namespace Generation {
    [Serializable]
    public class PillarParameters : ObstacleParameters {
        public PillarParameters() { }
    }
}
