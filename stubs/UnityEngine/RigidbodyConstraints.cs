// Stand-in for UnityEngine.RigidbodyConstraints (the engine is not available here): Unity's flag values; each one stops
// the body moving along, or turning about, that world axis.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64
    }
}
