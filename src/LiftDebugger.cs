/*
 * Inspector settings for debugging lift: a mode, plus angles in degrees about the z axis that are
 * turned into a unit direction and a scaled velocity vector.
 */
using UnityEngine;

[System.Serializable]
public class LiftDebugger {
    public enum Mode {
        Off,
        Gizmos,
        Simulation
    }

    public Mode mode;

    public int playerAngle;

    public int velocityAngle;
    public float velocityMagnitude = 1.5f;

    public Vector3 direction() {
        return Quaternion.Euler(0f, 0f, this.playerAngle) * Vector3.right;
    }
    public Vector3 velocity() {
        // For example, an angle of 90 with magnitude 1.5 gives (0, 1.5, 0).
        return Quaternion.Euler(0f, 0f, this.velocityAngle) * Vector3.right * this.velocityMagnitude;
    }
}
