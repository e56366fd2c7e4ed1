/*
 * Spins the object about Z at a steady rate plus a periodic jump, replacing its whole world or
 * local rotation each frame.
 */
using UnityEngine;

public class SimpleRotater : MonoBehaviour
{
    public float increment = 0;
    public float stepRandomAmount;
    public float stepIncrement;
    [Range(0, 1)]
    public float stepInterval;
    
    protected float angle = 0;

	protected float stepTime;
	public bool worldSpace;

	private void Start()
	{
		
	}

	private void LateUpdate()
	{
		angle += increment * Time.deltaTime;
		stepTime += Time.deltaTime;
		// At most one step per frame; keeping the remainder keeps step timing from drifting. An
		// interval of 0 steps every frame.
		if (stepTime > stepInterval)
		{
			stepTime -= stepInterval;
			// Each step adds a random amount between 0 and stepRandomAmount on top of the fixed
			// stepIncrement.
			angle += Random.value * stepRandomAmount + stepIncrement;
        }
        
        Quaternion rot = Quaternion.AngleAxis(angle, Vector3.forward);
        
        if (worldSpace)
        {
            transform.rotation = rot;
        }
        else
        {
            transform.localRotation = rot;
        }
    }
}
