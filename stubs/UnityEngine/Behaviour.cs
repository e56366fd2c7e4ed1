// Stand-in for UnityEngine.Behaviour (the engine is not available here): a component that can be enabled and disabled, written from the game's calls.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                var mb = this as MonoBehaviour;
                if (mb != null && mb.awoken && !destroyed && !go.isAsset && go.activeInHierarchy)
                {
                    if (value)
                        mb.Enable();
                    else
                        mb.Disable();
                }
            }
        }
    }
}
