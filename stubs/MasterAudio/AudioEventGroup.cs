// Stand-in for MasterAudio's AudioEventGroup (the plug-in is not available here): the type only, named by ICustomEventReceiver.
namespace DarkTonic.MasterAudio
{
    public class AudioEventGroup
    {
    }
}
