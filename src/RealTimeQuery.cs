using System;
using System.Diagnostics;

// Clocks for timers that must survive the app being paused and the user changing the device time.
public static class RealTimeQuery
{
	// Seconds of a monotonic clock (the device's uptime); unaffected by changes to the date.
	public static int SystemUptimeInSeconds
	{
		get { return (int)(Stopwatch.GetTimestamp() / Stopwatch.Frequency); }
	}

	// Seconds of UTC wall-clock time since 1970.
	public static int AbsoluteTimeInSeconds
	{
		get { return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }
	}
}
