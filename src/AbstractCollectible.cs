/*
 * A pooled pickup moves from Active when taken from the pool, to Vanishing when the player's mesh
 * touches it or a collision ends it. While Vanishing, the subclass's animation runs each frame
 * until it reports completion, and the pickup then returns to the pool as Inactive. A Shield
 * contact passes it to the player's magnet instead.
 */
using UnityEngine;

public abstract class AbstractCollectible : Poolable {
    public int id{ get; set; }

    [SoundGroup]
    public string onCollectedSound;

    public enum State {
        Inactive,
        Active,
        Vanishing,
    }

    public enum Type {
        Coin,
        Energy,
        Boost,
        Shield,
        Key,
        Balloon,
        SlowMotion,
        SuperMagnet,
        Teleport,
        BigCoin,
        None = 1000,
        Reserved = 1001,
    }

    State state = State.Inactive;

    /// <summary>
    /// Set when collected so subclasses can animate the vanish from this time and place.
    /// </summary>
    protected float vanishStartTime;
    protected Vector3 vanishStartPosition;

    public abstract Type CollectibleType{ get; }

    // Return true when completed vanishing
    public abstract bool UpdateVanishing();

    public abstract void Collected();

    protected abstract bool CollectWhenDead();

    /// <summary>
    /// Only the Vanishing state does work here.
    /// </summary>
    void Update() {
        if (state == State.Vanishing) {
            if (UpdateVanishing()) {
                Vanished();
            }
        }
    }

    public bool IsVanishing{
        get{ return state == State.Vanishing; }
    }

    void Vanished() {
        state = State.Inactive;
        Rigidbody body = GetComponent<Rigidbody>();
        if (body) {
            // Remove temporary rigidbody
            Destroy(body);
        }
        SingletonManager.PoolManager.Return(this.gameObject, owner);
    }

    void OnTriggerEnter(Collider c) {
        // Blocks double collection while vanishing or pooled.
        if (state != State.Active) {
            return;
        }

        // A dead player collects only types whose CollectWhenDead returns true.
        if (c.gameObject.layer == LayerMask.NameToLayer("PlayerMesh") && 
            ( SingletonManager.StateManager.Alive || CollectWhenDead() ) ) {
            CollectedByPlayer(true);
        }
        else if (c.gameObject.layer == LayerMask.NameToLayer("Shield")){
            SingletonManager.Player.magnet.Capture(collider);
        }
    }

    public void CollectedByPlayer(bool triggerSoundEffect){
        Collected();
        if(triggerSoundEffect){
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(onCollectedSound);
        }
        vanishStartTime = Time.time;
        vanishStartPosition = transform.position;
        state = State.Vanishing;
    }

    public override void TakenBy(object newOwner) {
        base.TakenBy(newOwner);
        state = State.Active;
        // Each reuse starts on the collectibles layer with an untinted opaque sprite.
        gameObject.layer = LayerMask.NameToLayer("Collectibles");
        GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
    }

    public virtual void VanishOnCollision(){
        // Skips Collected and the sound, and never restarts a vanish already underway.
        if (state == State.Active) {
            state = State.Vanishing;
        }
    }
}
