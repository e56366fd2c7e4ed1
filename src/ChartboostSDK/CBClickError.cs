namespace ChartboostSDK
{
	public enum CBClickError
	{
		/// <summary>
		/// Values follow declaration order from UriInvalid = 0 to Internal = 3.
		/// </summary>
		UriInvalid,		//The given URI is invalid.
		UriUnrecognized,	//The given URI cannot be handled by the device.
		AgeGateFailure,		//When attempting to show the URI in the WebView the age gate failed to present.
		Internal		//An unexpected error occured during processing.
	}
}
