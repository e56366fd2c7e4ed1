using UnityEngine;

// Shows an account a profile is linked to (platform icon and name); hidden when there is none.
public class PlatformIdLabel : MonoBehaviour
{
	public UISprite platformIcon;
	public UILabel nameLabel;

	public PlatformId PlatformId
	{
		set
		{
			gameObject.SetActive(value != null);
			if (value == null)
				return;
			platformIcon.spriteName = value.platform;
			nameLabel.text = value.fullName ?? value.name;
		}
	}
}
