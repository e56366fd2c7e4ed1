// Stand-in for UnityEngine.AndroidJNI (the engine is not available here): there is no Java VM to attach to.
namespace UnityEngine
{
    public static class AndroidJNI
    {
        public static int AttachCurrentThread()
        {
            return 0;
        }
    }
}
