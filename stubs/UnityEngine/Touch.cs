// Stand-in for UnityEngine.Touch and TouchPhase (the engine is not available here): one finger on the screen, as the host sets it through Input.SetTouches.
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }
}
