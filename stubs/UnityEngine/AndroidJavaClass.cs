// Stand-in for UnityEngine.AndroidJavaClass (the engine is not available here): a Java class by name, whose static calls are only kept.
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            this.className = className;
        }
    }
}
