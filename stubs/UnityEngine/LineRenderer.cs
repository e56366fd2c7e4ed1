// Stand-in for UnityEngine.LineRenderer (the engine is not available here): the line's points and colours are taken and dropped; nothing is drawn.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        public void SetVertexCount(int count)
        {
        }

        public void SetPosition(int index, Vector3 position)
        {
        }

        public void SetColors(Color start, Color end)
        {
        }
    }
}
