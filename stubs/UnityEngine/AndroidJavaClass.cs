// Stand-in for UnityEngine.AndroidJavaClass (the engine is not available here): a Java class by name, whose static calls do nothing.
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }
    }
}
