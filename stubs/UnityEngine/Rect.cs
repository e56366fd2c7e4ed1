// Stand-in for UnityEngine.Rect (the engine is not available here): Unity's 2D rectangle, written from the game's calls.
namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        // Setting a minimum keeps the maximum where it was, as in Unity.
        public float xMin
        {
            get { return x; }
            set
            {
                float max = xMax;
                x = value;
                width = max - x;
            }
        }

        public float yMin
        {
            get { return y; }
            set
            {
                float max = yMax;
                y = value;
                height = max - y;
            }
        }

        public float xMax
        {
            get { return x + width; }
            set { width = value - x; }
        }

        public float yMax
        {
            get { return y + height; }
            set { height = value - y; }
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }
    }
}
