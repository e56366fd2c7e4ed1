/*
 * Base for hazards that blow up on contact: trigger and collision callbacks both feed one handler.
 * That handler lets the subclass filter the other object, pushes the player away if the subclass
 * says it is dangerous, reports tracked hits, lets the subclass react, then plays a pooled
 * explosion effect and releases this object to its pool owner. One flag, cleared on reuse, stops
 * an instance from exploding twice.
 */
using UnityEngine;

public abstract class Hazard : MonoBehaviour
{
    public GameObject explosionEffect;

    bool hazardExploded;
    protected abstract Type HazardType();

    /// <summary>
    /// Clears the exploded flag so a reused pooled instance can explode again; overrides that skip
    /// the base call leave it set.
    /// </summary>
    protected virtual void InstantiatedFromPool()
    {
        hazardExploded = false;
    }
    
    public void OnTriggerEnter(Collider c)
    {
        // Trigger contacts carry no contact points, so the other object's position is used as the
        // contact point.
        HandleCollision(c.gameObject, c.gameObject.transform.position);
    }

    public void OnCollisionEnter(Collision collision)
    {
        GameObject other = collision.gameObject;
        Vector3 contactPoint = collision.contacts[0].point;

        HandleCollision(other, contactPoint);
    }

    void HandleCollision(GameObject otherParty, Vector3 contactPoint)
    {
        if (!ExplodeOnCollision(otherParty.tag, otherParty.layer)) return;
        if (hazardExploded) return;
        bool player = otherParty.layer == LayerMask.NameToLayer("PlayerMesh");
        SimpleBodyPart otherSimplePart = otherParty.GetComponent<SimpleBodyPart>();
        if (otherSimplePart != null && otherSimplePart.ignoreHazards) player = false;
        if (player && DangerousToPlayer())
        {
            // The push runs from the hazard centre to the contact, lifted one unit upward and
            // floored at -0.1 before normalizing; a contact 2 units to the left at equal height
            // gives (-2, 1, 0), about (-0.89, 0.45, 0).
            Vector3 hit = contactPoint - transform.position;
            hit.y = Mathf.Max(-0.1f, hit.y + 1);
            hit.Normalize();
            SingletonManager.Player.HazardCollision(hit * ExplosionVelocity());
        }

        if (Tracked())
        {
            // The second flag is true only when the player was hit without an active shield.
            SingletonManager.StateManager.GoalManager.TrackHazard(HazardType(), 
                player && !SingletonManager.Player.IsPowerActive(EffectType.Shield));
        }

        Exploded(player);
        AnimateExplosion();
    }

    public void AnimateExplosion()
    {
        if (hazardExploded) return;
        hazardExploded = true;

        object owner = GetComponent<Poolable>().owner;

        GameObject effect = SingletonManager.PoolManager.Take(explosionEffect, owner, transform.position);
        ParticleSystem pSys = effect.GetComponent<ParticleSystem>();
        // Stopping and clearing before playing restarts a reused pooled effect from an empty
        // state.
        pSys.Stop(true);
        pSys.Clear(true);
        pSys.Play(true);
        // Objects owned by a multi-segment owner are removed through it; everything else goes
        // straight back to the pool.
        MultiSegmentObjects multiSegment = owner as MultiSegmentObjects;
        if (multiSegment != null)
        {
            multiSegment.RemoveDynamic(transform);
        }
        else
        {
            SingletonManager.PoolManager.Return(gameObject, owner);
        }
    }

    public void DisableColliderTemporary(float time)
    {
        Collider c = GetComponent<Collider>();
        if (c != null)
        {
            c.enabled = false;
            SingletonManager.TimeManager.NotifyAfter(time, () => { c.enabled = true; });
        }
    }

    protected abstract bool ExplodeOnCollision(string otherTag, int otherLayer);
    protected abstract bool DangerousToPlayer();
    protected abstract void Exploded(bool player);
    protected abstract float ExplosionVelocity();
    protected abstract bool Tracked();

    public enum Type
    {
        Airbomb,
        Blackhole,
        Bush,
        IceCube = 4,
        PillarCube,
        Poison,
        Rock
    }
}
