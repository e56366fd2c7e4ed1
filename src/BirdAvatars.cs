using UnityEngine;

// The bird pictures shown in place of a player's missing photo, one per bird type.
public class BirdAvatars : MonoBehaviour
{
	public Texture[] textures = new Texture[0];

	public Texture GetTexture(BirdType birdType)
	{
		int index = (int)birdType;
		return index >= 0 && index < textures.Length ? textures[index] : null;
	}
}
