// Stand-in for UnityEngine.RigidbodyConstraints (the engine is not available here): Unity's flag values, written from the game's calls.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32
    }
}
