/*
 * Spins an object at a constant rate per axis, on top of the rotation it had at Start.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
	public Vector3 rotationAmount; //x, y, z rotation

	protected Quaternion originalRotation;
	protected Quaternion currentRotation;

	protected Vector3 currentEuler;

	void Start ()
	{
		this.originalRotation = this.transform.rotation;
	}

	void LateUpdate ()
	{
		// The rotation is built before this frame's increment, so the first frame applies the
		// starting rotation alone.
		this.currentRotation = Quaternion.Euler (this.currentEuler);
		this.currentEuler += this.rotationAmount * Time.deltaTime;
		this.transform.rotation = this.originalRotation * this.currentRotation;
	}
}
