// Stand-in for UnityEngine.AudioClip (the engine is not available here): a sound's length; no sound is played here.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }
}
