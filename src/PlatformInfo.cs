using UnityEngine;

// What the game adapts to on the device it runs on.
public static class PlatformInfo
{
	// A phone-sized screen (diagonal under 7 inches); unknown when the dpi is not reported.
	public static bool IsSmallDisplay
	{
		get
		{
			if (Screen.dpi <= 0f)
				return false;
			float diagonalInches = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;
			return diagonalInches < 7f;
		}
	}

	// Wider than 16:10, e.g. 16:9 phones rather than 4:3 or 3:2 screens.
	public static bool IsWideScreen
	{
		get
		{
			float longSide = Mathf.Max(Screen.width, Screen.height);
			float shortSide = Mathf.Min(Screen.width, Screen.height);
			return shortSide > 0f && longSide / shortSide > 1.65f;
		}
	}

	// No CPU or GPU information is available here: treated as capable, so that runs are the same on every machine.
	public static bool IsSlowCPU
	{
		get { return false; }
	}

	public static bool IsSlowGPU
	{
		get { return false; }
	}

	// Low-resolution screens load textures at half size.
	public static bool UseHalfSizeAssets
	{
		get { return Screen.width > 0 && Mathf.Max(Screen.width, Screen.height) < 960; }
	}

	public static bool SupportsAlphaParticles
	{
		get { return !IsSlowGPU; }
	}
}
