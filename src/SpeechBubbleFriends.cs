/*
 * Friendly speech bubble that shows one of several bird characters. SetCharacter picks a sprite
 * name and fixed local positions for the character and its eye sprite, applies them, and activates
 * the character. Sound groups play on appearing, on each bubble pop, on each next message and on
 * closing. A context-menu command steps through the SpeechCharacter values for previewing layouts.
 */
using System;
using UnityEngine;
using DarkTonic.MasterAudio;

public class SpeechBubbleFriends : SpeechBubbleDialog
{
	private const string FrankySpriteName = "BirdSelection_Bird01";
	private const string FreedaSpriteName = "BirdSelection_Bird02";
	private const string BrainySpriteName = "BirdSelection_Bird03";
	private const string RamsesSpriteName = "BirdSelection_Bird04";
	private const string RockySpriteName = "BirdSelection_Bird05";
	private const string PinkbatSpriteName = "BirdSelection_PinkBat";
	private const string PhoenixSpriteName = "BirdSelection_Phoenix";
	private const string DragonSpriteName = "BirdSelection_Dragon";

	public GameObject characterSprite;
	public GameObject eyeGameObject;

	[SoundGroup]
	public string friendlyCharacter = "FrankyAppear";
	[SoundGroup]
	public string bubblePop = "BubbleAppear";

	/// <summary>
	/// Local positions of the character sprite for each bird; each is used together with the eye
	/// position of the same name below.
	/// </summary>
	private readonly Vector2 positionFranky = new Vector2(-80f, -94f);
	private readonly Vector2 positionFrida = new Vector2(-80f, -56f);
	private readonly Vector2 positionBrainy = new Vector2(-47f, -25f);
	private readonly Vector2 positionRamses = new Vector2(-100f, -120f);
	private readonly Vector2 positionPinkBat = new Vector2(-53f, -62f);
	private readonly Vector2 positionRocky = new Vector2(-60f, -90f);
	private readonly Vector2 positionPhoenix = new Vector2(-56f, -80f);
	private readonly Vector2 positionDragon = new Vector2(-92f, -112f);

	/// <summary>
	/// Local positions of the eye sprite, applied after its sprite is set and made pixel perfect.
	/// </summary>
	private readonly Vector2 positionEyeFranky = new Vector2(-82f, 113f);
	private readonly Vector2 positionEyeFrida = new Vector2(-75f, 88f);
	private readonly Vector2 positionEyeBrainy = new Vector2(-59, 23f);
	private readonly Vector2 positionEyeRamses = new Vector2(-94f, 154f);
	private readonly Vector2 positionEyePinkBat = new Vector2(-82f, 100f);
	private readonly Vector2 positionEyeRocky = new Vector2(-46f, 96f);
	private readonly Vector2 positionEyePhoenix = new Vector2(-101f, 133f);
	private readonly Vector2 positionEyeDragon = new Vector2(-135f, 182f);

	/// <summary>
	/// Index of the next enum value for SwitchCharacter; starting at 1, the first call shows the
	/// value at index 1.
	/// </summary>
	private int counter = 1;

	public void DisableDialog()
	{
		characterSprite.SetActive(false);
	}

	protected override void OnStartShowing()
	{
		MasterAudio.PlaySoundAndForget(friendlyCharacter);
	}

	protected override void OnBubbleStartShowing()
	{
		MasterAudio.PlaySoundAndForget(bubblePop);
	}

	protected override void OnBubbleFinishedShowing() {}

	protected override void OnBubbleFinishedClosing()
	{
		MasterAudio.PlaySoundAndForget(friendlyCharacter);
	}

	protected override void OnShowNextMessage()
	{
		MasterAudio.PlaySoundAndForget(bubblePop);
	}

	protected override void SetCharacter(SpeechCharacter character)
	{
		// An unmatched value leaves the previous sprite and positions in place, but the character
		// is still activated.
		switch (character) {
		case SpeechCharacter.Franky:
			SetupCharacter(FrankySpriteName,positionFranky,positionEyeFranky);
			break;
		case SpeechCharacter.Frida:
			SetupCharacter(FreedaSpriteName,positionFrida,positionEyeFrida);
			break;
		case SpeechCharacter.Brainy:
			SetupCharacter(BrainySpriteName,positionBrainy,positionEyeBrainy);
			break;
		case SpeechCharacter.Ramses:
			SetupCharacter(RamsesSpriteName,positionRamses,positionEyeRamses);
			break;
		case SpeechCharacter.Rocky:
			SetupCharacter(RockySpriteName,positionRocky,positionEyeRocky);
			break;
		case SpeechCharacter.PinkBat:
			SetupCharacter(PinkbatSpriteName,positionPinkBat,positionEyePinkBat);
			break;
		case SpeechCharacter.Phoenix:
			SetupCharacter(PhoenixSpriteName,positionPhoenix,positionEyePhoenix);
			break;
		case SpeechCharacter.Dragon:
			SetupCharacter(DragonSpriteName,positionDragon,positionEyeDragon);
			break;
		}
		EnableCharacter();
	}

	/// <summary>
	/// The Vector2 fields convert to Vector3 with z = 0. MakePixelPerfect resizes each sprite to
	/// its new image before it is moved.
	/// </summary>
	private void SetupCharacter(string characterSpriteName, Vector3 characterPosition, Vector3 eyePosition)
	{
		UISprite characterUISprite = characterSprite.GetComponent<UISprite>();
		UISprite eyeUISprite = eyeGameObject.GetComponent<UISprite>();

		characterUISprite.spriteName = characterSpriteName;
		characterUISprite.MakePixelPerfect();
		characterSprite.transform.localPosition = characterPosition;

		// The eye sprite name is the character sprite name plus "_eye", for example
		// "BirdSelection_Bird01_eye".
		eyeUISprite.spriteName = characterSpriteName +"_eye";
		eyeUISprite.MakePixelPerfect();
		eyeGameObject.transform.localPosition = eyePosition;
	}

	public void EnableCharacter()
	{
		characterSprite.SetActive(true);
	}

	[ContextMenu("switchCharacter")]
	private void SwitchCharacter()
	{
		var result = NextCharacter<SpeechCharacter>(ref counter);
		
		SetCharacter(result);
	}
	
	/// <summary>
	/// Returns the value at the current index and advances the index. Once current reaches the last
	/// index, it resets to 0 and returns the first value.
	/// </summary>
	private static T NextCharacter<T>(ref int current)
	{
		var values = Enum.GetValues(typeof(T));
		if (current < values.Length -1) {
			var result = (T)(values.GetValue(current++));
			return result;
		}
		current = 0;
		return (T)(values.GetValue(current++));
	}
}
