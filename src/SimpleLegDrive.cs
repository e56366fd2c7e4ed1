/*
 * While boost is active, eases each listed leg transform toward its configured Euler rotation; the
 * drive strength also fades back to zero after boost ends.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class LegDrive
{
	public Transform transform;
	public Vector3 rotation;
}

public class SimpleLegDrive : MonoBehaviour
{
	public List<LegDrive> m_items = new List<LegDrive> ();
	public float m_strength = 10f;
	protected float m_currentStrength = 0;
	
	protected PlayerPhysics.AbstractPhysicsController m_physics;
	
	void FixedUpdate ()
	{
		if (!m_physics) {
			m_physics = GetComponent <PlayerPhysics.AbstractPhysicsController>();
		}
		
		if (!m_physics) {
			return;
		}
		
		// Strength lerps toward its target at rate 5 and keeps driving until it drops below 0.05;
		// it is also the per-second slerp rate.
		if (m_physics.boostActive || m_currentStrength > 0.05f) {
			m_currentStrength = Mathf.Lerp (m_currentStrength, m_physics.boostActive ? m_strength : 0f, 5f * Time.deltaTime);
			foreach (var i in m_items) {
				var q = Quaternion.Euler (i.rotation);
				if (i.transform) {
					i.transform.localRotation = Quaternion.Slerp (
						i.transform.localRotation,
						q,
						m_currentStrength * Time.deltaTime
					);
				}
			}
		}
	}
}
