using UnityEngine;

class Crashlytics
{
	/// <summary>
	/// The Java class is looked up once, when this type is first used, and shared by every call
	/// after that.
	/// </summary>
	private static AndroidJavaClass crashlyticsClass = new AndroidJavaClass("com.ixlavex.android.CrashlyticsHelper");
	private static AndroidJavaClass CrashlyticsClass {
		get {

			// Every native call goes through this getter, so the calling thread is attached to the
			// Java VM before the call is made.
			AndroidJNI.AttachCurrentThread();
			return crashlyticsClass;
		}
    }

    /// <summary>
    /// A simple log message that gets attached through to Crashlytics.
    /// </summary>
    /// <param name="message">Message to log</param>
    static void CrashlyticsLog(string message)
    {
        CrashlyticsClass.CallStatic("log", message);
    }

    /// <summary>
    /// Sets a key/value pair that gets attached through Crashlytics.
    /// </summary>
    /// <param name="key">Key</param>
    /// <param name="message">Value</param>
    static void CrashlyticsContext(string key, string message)
    {
        CrashlyticsClass.CallStatic("setString", key, message);
    }

    /// <summary>
    /// Sets our user identifier which is made available through the Crashlytics dashboard.
    /// </summary>
    /// <param name="identifier"></param>
    static void CrashlyticsUserIdentifier(string identifier)
    {
        CrashlyticsClass.CallStatic("setUserIdentifier", identifier);
    }

    /// <summary>
    /// Crash the application (if pressing volume up or down while app is in foreground).
    /// </summary>
    static void CrashlyticsCrash()
    {
        // This does not crash at once. The log tells the tester to press a volume key to trigger
        // it.
        CrashlyticsClass.CallStatic("scheduleCrash");
        Debug.LogError("Press Volume Up/Down to crash");
    }

    #region Tech Debt Visitors
    ///<summary>
    /// <para>Used to record the line of code in the log message that gets attached through to Crashlytics.</para>
    /// </summary>
    /// <param name="line">The line of code in the format: Filename.cs:####</param>
    public static void Line(string line = "Unknown:0")
    {
        // Every call writes to the same "Line" key, so only the most recent line is kept.
        Crashlytics.SetContext("Line", line);   
    }

    ///<summary>
    /// <para>Used to log a simple message that gets attached through to Crashlytics.</para>
    /// </summary>
    /// <param name="message">The value of the log message.</param>
    public static void Log(string message) { 
        Crashlytics.CrashlyticsLog(message); 
    }

    ///<summary>
    /// <para>Used to record if a sepecific object is null.</para>
    /// </summary>
    /// <param name="key">Key that the value is listed under. Will append ' Null?' to the end.</param>
    /// <param name="value">Object in question reference.</param>
    public static void IsNull(string key, System.Object value) {
        // For example, IsNull("player", null) sets "player Null?" to "True". The check uses
        // System.Object reference equality, not UnityEngine.Object's overloaded ==.
        Crashlytics.SetContext(key + " Null?", value == null);
    }

    ///<summary>
    /// <para>Used to log a simple message that gets attached through to Crashlytics.</para>
    /// </summary>
    /// <param name="key">The unique value of the log message.</param>
    /// <param name="value">The value of the log message.</param>
    public static void SetContext(string key, bool value) {
        // The value is stored as the text "True" or "False".
        Crashlytics.SetContext(key, value.ToString()); 
    }

    ///<summary>
    /// <para>Used to log a simple message that gets attached through to Crashlytics.</para>
    /// </summary>
    /// <param name="key">The unique value of the log message.</param>
    /// <param name="value">The value of the log message.</param>
    public static void SetContext(string key, string value) { 
        Crashlytics.CrashlyticsContext(key, value); 
    }

    ///<summary>
    /// <para>Used to log the user identifier, this should be unique but not include any personal info.</para>
    /// </summary>
    /// <param name="identifier">The user identifier.</param>
    public static void SetUserIdentifier(string identifier) { 
        Crashlytics.CrashlyticsUserIdentifier(identifier); 
    }

    ///<summary>
    /// <para>FOR TEST USE ONLY. Used to force an application crash to test the logs.</para>
    /// </summary>
    public static void Crash() { 
        Crashlytics.CrashlyticsCrash(); 
    }
    #endregion
}
