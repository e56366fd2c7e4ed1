// Stand-in for UnityEngine.Touch and TouchPhase (the engine is not available here): one finger on the screen; Input never reports any.
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Ended = 3
    }

    public struct Touch
    {
        public int fingerId { get; }
        public Vector2 position { get; }
        public TouchPhase phase { get; }
    }
}
