// Stand-in for UnityEngine.LineRenderer (the engine is not available here): a holder of the line's points and colours, written from the game's calls.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];
        private Color startColor = Color.white, endColor = Color.white;

        public void SetVertexCount(int count)
        {
            System.Array.Resize(ref positions, count);
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }
    }
}
