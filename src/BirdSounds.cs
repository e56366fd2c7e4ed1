using DarkTonic.MasterAudio;
using PlayerPhysics;
using UnityEngine;

// The bird's voice and wing beats: Talk plays a shout, and while the bird flaps the wing sound repeats, faster
// with more effort. The pitch follows slow motion.
public class BirdSounds : MonoBehaviour
{
	[SoundGroup]
	public string wingsSound;
	[SoundGroup]
	public string successSound;
	[SoundGroup]
	public string closeCallSound;
	public float slowestFlapInterval = 0.6f;
	public float fastestFlapInterval = 0.25f;

	private AbstractPhysicsController controller;
	private bool wingSoundsEnabled = true;
	private float pitch = 1f;
	private float timeToNextFlap;

	private void Start()
	{
		controller = GetComponent<AbstractPhysicsController>();
	}

	public void Talk(BirdSoundType soundType)
	{
		MasterAudio.PlaySound3DAndForget(soundType == BirdSoundType.Success ? successSound : closeCallSound, transform, true, 1f, pitch, 0f, null);
	}

	public void EnableWingSounds(bool enable)
	{
		wingSoundsEnabled = enable;
		if (!enable)
		{
			MasterAudio.StopAllOfSound(wingsSound);
		}
	}

	public void ChangePitch(float pitch)
	{
		this.pitch = pitch;
	}

	private void Update()
	{
		float effort = controller != null && SingletonManager.StateManager.Alive ? controller.effort : 0f;
		timeToNextFlap -= Time.deltaTime;
		if (!wingSoundsEnabled || effort <= 0f || timeToNextFlap > 0f)
		{
			return;
		}
		timeToNextFlap = Mathf.Lerp(slowestFlapInterval, fastestFlapInterval, effort);
		MasterAudio.PlaySound3DAndForget(wingsSound, transform, true, effort, pitch, 0f, null);
	}
}
