// Stand-in for UnityEngine.MeshRenderer (the engine is not available here): the game only names it; the Renderer base holds the state.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
