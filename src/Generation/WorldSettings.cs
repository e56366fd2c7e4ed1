/*
 * Asset describing one world's look, plus the prefabs that Prefabs' copying constructor uses for
 * that world's hit effect, wind generator, milestone and rolling hazard.
 */
using UnityEngine;

namespace Generation
{
    public class WorldSettings : ScriptableObject
    {
        public GroundRenderingParameters groundRendering = new GroundRenderingParameters();
        public World world;
        public string playlistName;
        public BackgroundGradient gradient;
        public ParallaxDefinition parallax;
        public GameObject particles;
        public GameObject windGenerator;
        public GameObject milestone;
        public GameObject hitEffect;
        public GameObject rollingHazard;
    }
}
