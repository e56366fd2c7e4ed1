// Stand-in for UnityEngine.Shader (the engine is not available here): a shader made for any name asked, and a store of the global shader values, written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        internal static readonly Dictionary<string, object> Globals = new Dictionary<string, object>();

        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }

        public static void SetGlobalFloat(string propertyName, float value)
        {
            Globals[propertyName] = value;
        }

        public static void SetGlobalVector(string propertyName, Vector4 value)
        {
            Globals[propertyName] = value;
        }

        public static void SetGlobalMatrix(string propertyName, Matrix4x4 value)
        {
            Globals[propertyName] = value;
        }

        public static void WarmupAllShaders()
        {
        }
    }
}
