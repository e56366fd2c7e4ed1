using System;
using System.Collections;
using UnityEngine;

// Calls an action after a delay in real time, from a hidden object that outlives scene loads.
public class DelayedActivator : MonoBehaviour
{
	private static DelayedActivator instance;

	public static void InvokeLater(float seconds, Action action)
	{
		if (instance == null)
		{
			GameObject host = new GameObject("DelayedActivator");
			DontDestroyOnLoad(host);
			instance = host.AddComponent<DelayedActivator>();
		}
		instance.StartCoroutine(instance.InvokeAfter(seconds, action));
	}

	private IEnumerator InvokeAfter(float seconds, Action action)
	{
		yield return this.WaitForUnscaledSeconds(seconds);
		action();
	}
}
