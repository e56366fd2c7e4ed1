// Stand-in for NGUI's UITexture (NGUI is not available here): a plain holder for the texture shown.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    public Texture mainTexture;
}
