/*
 * Fills one friend's score entry. Endless levels show the best distance in meters and other levels
 * a formatted time. The name is upper-cased and goes through a TextHandler when there is one,
 * otherwise straight into the label. The avatar is applied when it loads; the second callback uses
 * the bird type's texture instead.
 */
using UnityEngine;
using System;

public class FriendScore : MonoBehaviour
{
	public UITexture picture;
	public UILabel distance;
	public UILabel friendName;

	public void ShowFriendData(string playerName, LazyImage playerAvatar,
		float bestDistance, float time, bool isEndlessLevel, BirdType birdType)
	{
		// "f0" prints whole meters, so 123.6 shows as 124.
		distance.GetComponent<TextHandler>().Key = isEndlessLevel
			? new TextKey("quantity.meter", bestDistance.ToString("f0")) : Language.Literal(Language.GetFormattedTimespan(time, true, false));
		TextHandler nameHandler = friendName.GetComponent<TextHandler>();
		if (nameHandler != null)
			nameHandler.Key = Language.Literal(Language.ToUpper(playerName));
		else
			friendName.text = Language.ToUpper(playerName);

		playerAvatar.Await((image) =>
		{
			//Safety check in case component has been deleted in the meantime
			if (gameObject != null && picture != null)
				picture.mainTexture = image;
		},
		() =>
		{
			//Safety check in case component has been deleted in the meantime
			if (gameObject == null || picture == null)
				return;

			Texture birdTexture = SingletonManager.StateManager.MenuManager.birdAvatars.GetTexture(birdType);
			if (birdTexture != null)
				picture.mainTexture = birdTexture;
		});

		// The entry is shown at once, before the avatar has arrived.
		gameObject.SetActive(true);
	}
}
