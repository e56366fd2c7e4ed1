/*
 * Holds editable replay threshold values on a component that DontDestroyOnLoad keeps alive across
 * scene loads; the shown code only stores them.
 */
using UnityEngine;

public class ReplayParameterAdjuster : MonoBehaviour
{

	public float timestampThresholdLongTerm = 10000;
	public float orientationThresholdLongTerm = 45;
	public float positionThresholdLongTerm = 300;
	public float velocityThresholdLongTerm = 50;
	public float orientationThresholdImmediate = 10000;
	public float positionThresholdImmediate = 100;
	public float velocityThresholdImmediate = 50;

	void Awake ()
	{
		DontDestroyOnLoad (gameObject);
	}

	void Update ()
	{

	}
}
