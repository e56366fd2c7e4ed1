// Stand-in for the SponsorPay/Fyber SDK's MonoBehaviour (the SDK is not available here): holds the one plug-in object (a test
// may replace it), and, on a hidden object that outlives scene loads, runs the plug-in's answers on the next frame.
using System;
using System.Collections;
using SponsorPay;
using UnityEngine;

public class SponsorPayPluginMonoBehaviour : MonoBehaviour
{
    public static SponsorPayPlugin PluginInstance = new SponsorPayPlugin();

    private static SponsorPayPluginMonoBehaviour answers;

    internal static void AnswerNextFrame(Action answer)
    {
        if (answers == null)
        {
            var host = new GameObject("SponsorPayPlugin");
            DontDestroyOnLoad(host);
            answers = host.AddComponent<SponsorPayPluginMonoBehaviour>();
        }
        answers.StartCoroutine(Answer(answer));
    }

    private static IEnumerator Answer(Action answer)
    {
        yield return null;
        answer();
    }
}
