// Stand-in for UnityEngine.HideInInspector (the engine is not available here): an inspector hint with no effect here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
