/*
 * An ice-cube hazard that explodes on anything except other cubes and the ground, is never
 * tracked, and on exploding has its parent CubeContainer blow up the whole group.
 */
using UnityEngine;

public class ObstacleCube : Hazard
{
    public bool dangerous;
    const float CollisionStrength = 13;

    protected override Type HazardType()
    {
        return Type.IceCube;
    }

    protected override bool ExplodeOnCollision(string otherTag, int otherLayer)
    {
        return otherTag != "SoftCube" && otherTag != "HardCube" && otherLayer != LayerMask.NameToLayer("Ground");
    }

    protected override bool DangerousToPlayer()
    {
        return dangerous;
    }

    protected override void Exploded(bool player)
    {
        // The parent must carry a CubeContainer; damage is flagged only when the player hit a
        // dangerous cube.
        transform.parent.GetComponent<CubeContainer>().ExplodeAll(transform.position, player && dangerous);
    }

    protected override float ExplosionVelocity()
    {
        return CollisionStrength;
    }

    protected override bool Tracked()
    {
        return false;
    }
}
