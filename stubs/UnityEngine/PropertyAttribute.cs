// Stand-in for UnityEngine.PropertyAttribute (the engine is not available here): the base of the inspector attributes on fields.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }
}
