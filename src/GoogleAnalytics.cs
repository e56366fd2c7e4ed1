/*
 * Stub analytics API: every NewEvent, SetCustomArea and ForceSubmit has an empty body, so calls
 * compile and do nothing. SettingsGA.Build and TrackTarget only hold values; ConfigurationManager
 * writes Build.
 */
using UnityEngine;

/// Placeholder until we release the next version

public static class GA
{

	public static class API
	{
		public static class Design
		{
			public static void NewEvent(string eventName, float? eventValue, Vector3 trackPosition) {}
			public static void NewEvent(string eventName, Vector3 trackPosition) {}
			public static void NewEvent(string eventName, float? eventValue, float x, float y, float z) {}
			public static void NewEvent(string eventName, float x, float y, float z) {}
			public static void NewEvent(string eventName, float eventValue) {}
			public static void NewEvent(string eventName) {}
		}

		public static class Business
		{
			public static void NewEvent(string arg1, string arg2, int arg3) {}
		}
	}

	public static class SettingsGA
	{
		public static Transform TrackTarget;
		public static string Build;

		public static void SetCustomArea(string arg) {}
	}

}

public static class GA_Queue
{
	public static void ForceSubmit()
	{
	}
}
