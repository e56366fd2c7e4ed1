namespace ChartboostSDK
{
	public enum CBStatusBarBehavior
	{
		/// <summary>
		/// Explicit values 0 to 2; Ignore = 0 is the default.
		/// </summary>
		Ignore = 0,		// Ignore any status bar issues that might arise (This can cause bad UI when interstitials pop up).
		RespectButtons = 1,		// Hide the button padding on Android.
		Respect = 2		// Take into account all status bar settings.
	}
}
