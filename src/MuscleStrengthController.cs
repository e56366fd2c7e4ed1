/*
 * Scales the slerp drive spring and maximum force of a set of joints by one shared strength value,
 * with a per-joint random factor. Start records each joint's original drive values and draws its
 * factor in the range 1 ± variation. FixedUpdate rewrites the drives only when strength has
 * changed since the last write.
 */
using System.Collections.Generic;
using Generation.Randomness;
using UnityEngine;

public class MuscleStrengthController : MonoBehaviour
{
    public float variation;
    public float strength;
    public List<ConfigurableJoint> configurableJoints;

    private List<Muscle> muscles;
    /// <summary>
    /// Starting at −1 makes the first FixedUpdate apply the strength, unless strength is about −1.
    /// </summary>
    private float previousStrength = -1f;
    private RandomizerLFSR randomizer = new RandomizerLFSR(0);

    private void Start()
    {
        muscles = new List<Muscle>(configurableJoints.Count);
        foreach (ConfigurableJoint configurableJoint in configurableJoints)
        {
            // With variation 0.2 each factor lies between 0.8 and 1.2.
            muscles.Add(new Muscle(configurableJoint, randomizer.Float(1f - variation, 1f + variation)));
        }
    }

    private void FixedUpdate()
    {
        if (Mathf.Approximately(strength, previousStrength))
        {
            return;
        }

        foreach (Muscle muscle in muscles)
        {
            muscle.UpdateStrength(strength);
        }

        previousStrength = strength;
    }

    private class Muscle
    {
        private ConfigurableJoint joint;
        private float positionSpring;
        private float maximumForce;
        private float variation;

        public Muscle(ConfigurableJoint configurableJoint, float variation)
        {
            joint = configurableJoint;
            positionSpring = configurableJoint.slerpDrive.positionSpring;
            maximumForce = configurableJoint.slerpDrive.maximumForce;
            this.variation = variation;
        }

        public void UpdateStrength(float strength)
        {
            // JointDrive is a struct, so it is copied, edited and assigned back for the joint to
            // see the change.
            JointDrive slerpDrive = joint.slerpDrive;
            // Scales the stored originals, not the current values, so repeated updates don't
            // compound. For example, spring 100 at strength 0.5 and factor 1.1 gives 55.
            slerpDrive.positionSpring = positionSpring*strength*variation;
            slerpDrive.maximumForce = maximumForce*strength*variation;
            joint.slerpDrive = slerpDrive;
        }
    }
}
