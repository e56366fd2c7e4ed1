// Stand-in for UnityEngine.RequireComponent (the engine is not available here): names a component a class needs;
// GameObject.AddComponent adds it first, as Unity does.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
