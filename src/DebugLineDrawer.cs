/*
 * A Unity component with an empty constructor and no behaviour.
 */
using UnityEngine;

public class DebugLineDrawer : MonoBehaviour {
	
	public DebugLineDrawer () {
	}
}
