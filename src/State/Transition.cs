/*
 * Describes a move to another state: the target state, fade kind, duration and fade color, built
 * only through the static factories and fixed afterwards.
 */
using UnityEngine;

namespace State
{
    public class Transition
    {
        public const float TimeDefault = 0.25f;
        public enum Type
        {
            Immediate,
            FadeOut,
            FadeIn,
            FadeOutAndIn,
            /// <summary>
            /// None is an alias with the same value as Immediate.
            /// </summary>
            None = Immediate
        }

        private float totalTime;

        /// <summary>
        /// When set, game initialization is entered with a fade out only, instead of out and in.
        /// </summary>
        public static bool fastGameInitialization;

        private Transition(StateId stateId, float totalTime, Type type, Color fadeColor)
        {
            this.stateId = stateId;
            this.totalTime = totalTime;
            this.type = type;
            this.fadeColor = fadeColor;
        }

        public StateId stateId { get; private set; }

        public Type type { get; private set; }

        public Color fadeColor { get; private set; }

        public static Transition Immediate(StateId stateId)
        {
            const float timeImmediate = 0;

            return new Transition(stateId, timeImmediate, Type.Immediate, Color.black);
        }

        public static Transition FadeOut(StateId stateId)
        {
            return new Transition(stateId, TimeDefault, Type.FadeOut, Color.black);
        }

        public static Transition FadeIn(StateId stateId, Color fadeColor)
        {
            return new Transition(stateId, TimeDefault, Type.FadeIn, fadeColor);
        }

        public static Transition FadeOutAndIn(StateId stateId)
        {
            // Uses 0.5, twice the default duration.
            return new Transition(stateId, 0.5f, Type.FadeOutAndIn, Color.black);
        }

        public static Transition FadeToGameInitialization()
        {
            if (fastGameInitialization)
            {
                return FadeOut(StateId.GameInitialization);
            }
            else
            {
                return FadeOutAndIn(StateId.GameInitialization);
            }
        }

        /// <summary>
        /// The result is not clamped: with a total of 0.25, time 0.1 gives 0.4 and 0.5 gives 2. An
        /// immediate transition has a total of 0, so float division yields infinity, or NaN at time
        /// 0.
        /// </summary>
        public float CalculateProgress(float time)
        {
            return time / totalTime;
        }
    }
}
