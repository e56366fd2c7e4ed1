// Stand-in for NGUI's RealTime (NGUI is not available here): the engine stand-in's unscaled clock.
using UnityEngine;

public static class RealTime
{
    public static float time
    {
        get { return Time.unscaledTime; }
    }

    public static float deltaTime
    {
        get { return Time.unscaledDeltaTime; }
    }
}
