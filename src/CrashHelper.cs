/*
 * Handle builds each report and either sends it to Crashlytics.Log through Report or, for a
 * non-fatal one arriving before ConfigurationReceivedFromServer, queues it in Pending; the flush
 * replays that queue through Report. All shared state is read and written under Lock, and Report
 * relies on its callers holding it. For the queued reports to be filtered by the server's
 * fragments, UpdateConfiguration has to run before ConfigurationReceivedFromServer.
 */
using System.Collections.Generic;

// Reports the errors the game logs to Crashlytics. The server's "exceptions" configuration names message
// fragments not to report and caps the reports per session. Non-fatal errors logged before the server's
// configuration has arrived wait for it; fatal ones go out at once.
public static class CrashHelper
{
	private const string IgnoredKey = "ignored";
	private const string MaxReportsKey = "maxReports";
	private const int DefaultMaxReports = 10;

	private static readonly object Lock = new object();
	private static readonly List<string> Ignored = new List<string>();
	private static readonly List<string> Pending = new List<string>();
	private static int maxReports = DefaultMaxReports;
	private static int reportsSent;
	private static bool serverConfigurationReceived;

	public static void UpdateConfiguration(JSONObject configuration)
	{
		lock (Lock)
		{
			Ignored.Clear();
			foreach (JSONObject fragment in configuration.GetField(IgnoredKey).list)
			{
				// Empty fragments are skipped because every report contains the empty string and
				// would be suppressed.
				if (!string.IsNullOrEmpty(fragment.str))
					Ignored.Add(fragment.str);
			}
			JSONObject max = configuration.GetField(MaxReportsKey);
			// A missing or non-numeric value restores the default of 10; a number is truncated to
			// int.
			maxReports = max.IsNumber ? (int)max.n : DefaultMaxReports;
		}
	}

	public static JSONObject SerializeConfiguration()
	{
		JSONObject configuration = new JSONObject();
		JSONObject ignored = JSONObject.arr;
		lock (Lock)
		{
			foreach (string fragment in Ignored)
				ignored.Add(fragment);
			configuration.AddField(MaxReportsKey, maxReports);
		}
		configuration.AddField(IgnoredKey, ignored);
		return configuration;
	}

	public static void ConfigurationReceivedFromServer()
	{
		lock (Lock)
		{
			serverConfigurationReceived = true;
			foreach (string report in Pending)
				Report(report, false);
			Pending.Clear();
		}
	}

	public static void Handle(string message, string stackTrace, bool fatal)
	{
		string report = (fatal ? "Fatal: " : "Error: ") + message + "\n" + stackTrace;
		lock (Lock)
		{
			if (fatal || serverConfigurationReceived)
				Report(report, fatal);
			else if (Pending.Count < maxReports)
				Pending.Add(report);
		}
	}

	private static void Report(string report, bool fatal)
	{
		foreach (string fragment in Ignored)
		{
			if (report.Contains(fragment))
				return;
		}
		// Fatal reports also count in reportsSent, so with a cap of 10, three fatal reports leave
		// room for seven non-fatal ones.
		if (!fatal && reportsSent >= maxReports)
			return;
		reportsSent++;
		Crashlytics.Log(report);
	}
}
