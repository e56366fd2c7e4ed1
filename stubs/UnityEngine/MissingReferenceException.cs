// Stand-in for UnityEngine.MissingReferenceException (the engine is not available here): the error for a reference to a missing object.
using System;

namespace UnityEngine
{
    public class MissingReferenceException : SystemException
    {
    }
}
