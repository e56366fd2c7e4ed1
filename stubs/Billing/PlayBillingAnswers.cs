// Part of the Google Play billing stand-in: a hidden object that outlives scene loads and hands the store's answers back
// on the next frame, as the store's listener would.
using System;
using System.Collections;
using UnityEngine;

public class PlayBillingAnswers : MonoBehaviour
{
    private static PlayBillingAnswers instance;

    public static void NextFrame(Action answer)
    {
        if (instance == null)
        {
            var host = new GameObject("PlayBilling");
            DontDestroyOnLoad(host);
            instance = host.AddComponent<PlayBillingAnswers>();
        }
        instance.StartCoroutine(Answer(answer));
    }

    private static IEnumerator Answer(Action answer)
    {
        yield return null;
        answer();
    }
}
