// Stand-in for UnityEngine.TextAsset (the engine is not available here): the bytes of a text file from Resources.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; private set; }
    }
}
