// Stand-in for UnityEngine.HeaderAttribute (the engine is not available here): an inspector heading.
namespace UnityEngine
{
    public class HeaderAttribute : PropertyAttribute
    {
        /// <summary>
        /// The text is dropped here, while Unity's attribute keeps it in its header field.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }
}
