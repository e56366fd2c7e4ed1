/*
 * Rooster variant of the speech bubble: it plays sound groups at each show and close stage and
 * ignores the character argument.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SpeechBubbleEvil : SpeechBubbleDialog
{
	[SoundGroup]
	public string roosterCharacter = "RoosterIn";
	[SoundGroup]
	public string roosterLoop = "RoosterDroneLoop";
	[SoundGroup]
	public string roosterLaugh = "RoosterLaugh";

	protected override void SetCharacter(SpeechCharacter character) {}

	protected override void OnStartShowing()
	{
		MasterAudio.PlaySoundAndForget(roosterCharacter);
		MasterAudio.FadeAllPlaylistsToVolume(0.3f, 0.2f);
	}

	protected override void OnBubbleStartShowing()
	{
		// The drone loop is started with PlaySound and is stopped by StopAllOfSound once the
		// bubble has closed.
		MasterAudio.PlaySound(roosterLoop);
	}

	protected override void OnBubbleFinishedShowing()
	{
		MasterAudio.PlaySoundAndForget(roosterLaugh);
	}

	protected override void OnBubbleFinishedClosing()
	{
		MasterAudio.StopAllOfSound(roosterLoop);
		MasterAudio.PlaySoundAndForget(roosterCharacter);
		MasterAudio.FadeAllPlaylistsToVolume(1f, 0.2f);
	}

	protected override void OnShowNextMessage() {}
}
