// Stand-in for UnityEngine.AudioSource (the engine is not available here): the game only names it.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
    }
}
