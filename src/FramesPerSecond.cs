/*
 * Holds the settings and running state of a frame-rate monitor. This covers sampling intervals,
 * accumulated time and frame counts, and per-frame delta min/max/average. It also holds
 * fixed-update counters and a 256×32 texture backed by cyclic histories of frame rates and
 * dropped-frame tags.
 */
using UnityEngine;

public class FramesPerSecond : MonoBehaviour
{
	private const int fpsTextureWidth = 256;
	private const int fpsTextureHeight = 32;

	/// <summary>
	/// Separate intervals govern the average and the min/max figures.
	/// </summary>
	public float updateInterval = 0.5f;
	public float updateIntervalMinMax = 2.0f;

	private float accum = 0.0f;
	private int frames = 0;
	private float deltaTimeMin = 0;
	private float deltaTimeMax = 0;
	private float deltaTimeAvg = 0;	
	private int fixedUpdatesMin = 0;
	private int fixedUpdatesMax = 0;
	private int fixedUpdates0 = 0;
	private int fixedUpdates1 = 0;
	private int fixedUpdates2 = 0;
	private int fixedUpdatesN = 0;
	
	private string fpsOut = string.Empty;
	private float timeleft;
	private float timeleftminmax;
	public GUIStyle myGUIStyle;
	private int fixedUpdates = 0;
	private Texture2D fpsTexture;
	private CyclicList<float> fpsData;
	private CyclicList<int> tagData; //0 = normal, 1 = dropped frame

	private Color32[] fpsPixels;
	private float timeToUpdateFPSTexture;
	private int slowFrameCount;
}
