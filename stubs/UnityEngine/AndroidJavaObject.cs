// Stand-in for UnityEngine.AndroidJavaObject (the engine is not available here): there is no Java here. Calls do nothing; an object result is another stand-in object, so chains of calls do not fail, and "getPath" answers Application.persistentDataPath (the game asks the activity's files folder that way). Static calls to a class are kept (StaticCalls), as the Java side would have received them.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public static readonly List<string> StaticCalls = new List<string>();

        internal string className;

        public void CallStatic(string methodName, params object[] args)
        {
            StaticCalls.Add(className + "." + methodName + "(" + string.Join(", ", args) + ")");
        }

        public T Call<T>(string methodName, params object[] args)
        {
            if (methodName == "getPath" && typeof(T) == typeof(string))
            {
                return (T)(object)Application.persistentDataPath;
            }
            return Result<T>();
        }

        public T GetStatic<T>(string fieldName)
        {
            return Result<T>();
        }

        private static T Result<T>()
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject() : default(T);
        }
    }
}
