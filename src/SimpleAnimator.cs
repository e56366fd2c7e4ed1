using UnityEngine;

// Flips a sprite renderer through frames at a fixed rate; SetFrame offsets the cycle (coins in a row then wave).
public class SimpleAnimator : MonoBehaviour
{
	public Sprite[] frames = new Sprite[0];
	public float framesPerSecond = 12f;

	private SpriteRenderer spriteRenderer;
	private int frameOffset;

	private void Start()
	{
		spriteRenderer = GetComponent<SpriteRenderer>();
	}

	public void SetFrame(int frame)
	{
		frameOffset = frame;
	}

	private void Update()
	{
		if (spriteRenderer == null || frames.Length == 0)
		{
			return;
		}
		int frame = (Mathf.FloorToInt(Time.time * framesPerSecond) + frameOffset) % frames.Length;
		spriteRenderer.sprite = frames[frame];
	}
}
