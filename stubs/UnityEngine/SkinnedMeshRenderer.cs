// Stand-in for UnityEngine.SkinnedMeshRenderer (the engine is not available here): the game only names it; the Renderer base holds the state.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
    }
}
