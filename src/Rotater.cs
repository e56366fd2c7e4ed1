/*
 * Rotates the object about its local Z axis at a speed that swells and shrinks periodically along
 * the turn, relative to the rotation it had when Initialize ran.
 */
using System;
using UnityEngine;

class Rotater : MonoBehaviour
{
	private bool initialized;
	
	public float angle = 0;
	public int speed = 0;
	public bool clockwise = false;
	
	[Range(1.0f,5.0f)]
	public float speedModFrequency = 2;
	[Range(-1.0f,1.0f)]
	public float speedModAmount = 0.5f;
	[Range(-0.25f,0.25f)]
	public float speedModPhase = 0.0f;
	
	protected Quaternion baseRotation;

	/// <summary>
	/// Must be called before Update does anything; it captures the starting rotation.
	/// </summary>
	public void Initialize()
	{
		baseRotation = transform.localRotation;
		// Overwritten by the first Update, which rebuilds the rotation from baseRotation.
		transform.Rotate(new Vector3(0, 0, angle));
		initialized = true;
	}
	
	public void Update()
	{
		if (!initialized)
		{
			return;
		}
		
		float val = angle / 360;
		// Angle in turns plus a sine offset whose slope is speedModAmount times a cosine, so the
		// rate varies between (1 - amount) and (1 + amount) times the base speed,
		// speedModFrequency times per turn; with amount 0.5 it swings from half to one and a half
		// times.
		float valMod = val + speedModAmount * Mathf.Sin((val + speedModPhase) * Mathf.PI * 2 * speedModFrequency) / (2 * Mathf.PI * speedModFrequency);
		float rad = valMod * 360;
		
		transform.localRotation = baseRotation * Quaternion.AngleAxis(rad, Vector3.forward);
		// Degrees per second, negated for clockwise.
		angle += speed * Time.deltaTime * (clockwise?-1:1);
	}
}
