// Stand-in for UnityEngine.Animation (the engine is not available here): a holder of named animation states, made on first use; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                if (!states.TryGetValue(name, out state))
                {
                    states[name] = state = new AnimationState();
                }
                return state;
            }
        }

        public bool Play(string animation)
        {
            return true;
        }

        public void CrossFade(string animation, float fadeLength)
        {
        }
    }
}
