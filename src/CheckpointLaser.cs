/*
 * Forwards this object's trigger entries to the CheckpointMarker on a parent.
 */
using UnityEngine;

public class CheckpointLaser : MonoBehaviour {

    void OnTriggerEnter(Collider c) {
        GetComponentInParent<CheckpointMarker>().TriggerEnter(c);
    }

}
