// Stand-in for UnityEngine.TextAsset (the engine is not available here): the bytes of a text file from Resources.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text))
        {
        }

        internal TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; private set; }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
    }
}
