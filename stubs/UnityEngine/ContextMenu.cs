// Stand-in for UnityEngine.ContextMenu (the engine is not available here): an editor menu entry with no effect here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        /// <summary>
        /// The item name is dropped here, while Unity's attribute keeps it as menuItem.
        /// </summary>
        public ContextMenu(string itemName)
        {
        }
    }
}
