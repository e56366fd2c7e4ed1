// Stand-in for UnityEngine.AnimationState and AnimationBlendMode (the engine is not available here): a holder of one state's settings, written from the game's calls.
namespace UnityEngine
{
    public enum AnimationBlendMode
    {
        Blend = 0,
        Additive = 1
    }

    public class AnimationState
    {
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float speed { get; set; } = 1f;
        public AnimationBlendMode blendMode { get; set; }
    }
}
