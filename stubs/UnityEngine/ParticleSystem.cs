// Stand-in for UnityEngine.ParticleSystem (the engine is not available here): a holder of the settings the game reads and writes; it emits nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public float duration { get; set; } = 5f;
        public float emissionRate { get; set; } = 10f;
        public bool enableEmission { get; set; } = true;
        public float startSize { get; set; } = 1f;

        /// <summary>
        /// Does nothing here; Unity starts emitting.
        /// </summary>
        public void Play(bool withChildren = true)
        {
        }

        public void Stop(bool withChildren = true)
        {
        }

        public void Clear(bool withChildren = true)
        {
        }
    }
}
