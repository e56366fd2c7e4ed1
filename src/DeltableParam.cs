using UnityEngine;

// A value that changes by delta per 100 units of x, up to limitX.
[System.Serializable]
public class DeltableParam
{
	public float value;
	public float delta;

	public DeltableParam(float value, float delta)
	{
		this.value = value;
		this.delta = delta;
	}

	public float GetValue(float x, float limitX)
	{
		return value + Mathf.Min(x, limitX) * 0.01f * delta;
	}
}
