/*
 * Sets the physics solver iteration count of each listed rigidbody to iterationCount once, in
 * Awake.
 */
using JetBrains.Annotations;
using UnityEngine;

public class IterationCountModifier : MonoBehaviour {
    public int iterationCount;
    public Rigidbody[] bodies;

    [UsedImplicitly]
    private void Awake() {
        foreach (Rigidbody body in bodies) {
            body.solverIterationCount = iterationCount;
        }
    }
}
