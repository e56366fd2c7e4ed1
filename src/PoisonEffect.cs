/*
 * Poisons a bird: each hit picks one random body part to swell and grow heavier, while the other
 * parts only have their active time refreshed. The first hit turns on the particles and physics
 * poison. Every part runs its own cycle, growing for 1 s, staying poisoned for 5 s and shrinking
 * for 0.5 s, and Update ends the bird-wide effect only when no part is still growing or poisoned.
 */
using UnityEngine;

public class PoisonEffect : MonoBehaviour
{
    const float TimeGrowing = 1f;
    const float TimeActive = 5f;
    const float TimeShrinking = 0.5f;
    const float PoisonStrength = 18;

    public AnimationCurve poisonEffectAnimation;
    public ParticleSystem effectParticles;

    public PoisonableBodyPart[] poisonableBodyParts;

    bool poisoned;

    void Start()
    {
        // Stopped before being activated so the particles are ready but not playing until the
        // first poisoning.
        this.effectParticles.Stop();
        this.effectParticles.gameObject.SetActive(true);
        foreach (PoisonableBodyPart p in this.poisonableBodyParts)
        {
            p.Initialize(this.poisonEffectAnimation);
        }
    }

    void Update()
    {
        if (Application.isEditor && Input.GetKeyDown(KeyCode.P))
        {
            this.Poisoned();
        }

        // Every part is updated each frame; the effect switches off only on the frame where "any
        // part poisoned" turns from true to false.
        bool poisoned = false;
        foreach (PoisonableBodyPart p in this.poisonableBodyParts)
        {
            p.Update();
            poisoned = poisoned || p.poisoned;
        }

        if (this.poisoned && !poisoned)
        {
            this.poisoned = false;
            this.effectParticles.Stop();
            GetComponent<Bird>().physicsController.EnablePoison(false);
        }
    }

    public void Poisoned()
    {
        // Only the first hit of an episode starts the particles and physics poison; later hits
        // still play the sound and retarget a part.
        if (!poisoned)
        {
            this.poisoned = true;
            this.effectParticles.Play();
            GetComponent<Bird>().physicsController.EnablePoison(true);
        }
        GetComponent<BirdSounds>().Talk(BirdSoundType.CloseCall);

        // The integer Random.Range excludes its upper bound, so any index can be picked; the array
        // needs at least one entry.
        int targettedBodyPart = Random.Range(0, this.poisonableBodyParts.Length);
        PoisonableBodyPart mainTarget = this.poisonableBodyParts[targettedBodyPart];

        foreach (PoisonableBodyPart p in this.poisonableBodyParts)
        {
            p.BirdPoisoned(mainTarget == p);
        }
    }

    [System.Serializable]
    public class PoisonableBodyPart
    {
        enum State
        {
            NotPoisoned,
            Growing,
            Poisoned,
            Shrinking
        }

        public Transform transform;
        public float scaleMultiplier = 2f;
        public float massMultiplier = 1.5f;

        State state;
        Rigidbody[] rigidBodies;
        float[] originalMasses;
        float startScale;
        float targetScale;
        float time;
        AnimationCurve growthAnimation;
        AnimationCurve shrinkAnimation;
        int multiplier;

        public bool poisoned { get { return this.state == State.Growing || this.state == State.Poisoned; } }

        public void Initialize(AnimationCurve growthAnimation)
        {
            // Original masses are captured once here, so poisoned masses are always computed from
            // them rather than compounding.
            this.rigidBodies = this.transform.GetComponentsInChildren<Rigidbody>();
            this.originalMasses = new float[this.rigidBodies.Length];

            for (int i = 0; i < rigidBodies.Length; i++)
            {
                Rigidbody rb = rigidBodies[i];
                originalMasses[i] = rb.mass;
            }

            this.growthAnimation = growthAnimation;
        }

        public void BirdPoisoned(bool mainTarget)
        {
            if (mainTarget)
            {
                this.state = State.Growing;
                this.time = 0;
                // Consecutive hits on the same part raise the multiplier to at most 3; with
                // scaleMultiplier 2 the target scale runs 2, 3, 4.
                ++this.multiplier;
                this.multiplier = System.Math.Min(3, this.multiplier);
                this.startScale = this.transform.localScale.x;
                this.targetScale = 1 + (scaleMultiplier - 1) * this.multiplier;


                if (SingletonManager.debug)
                {
                    Debug.Log("Poison -> target scale: " + targetScale);
                }
            }
            else if (state == State.Poisoned)
            {
                this.time = 0;
            }
        }

        public bool Update()
        {
            if (this.state == State.NotPoisoned) return false;

            this.time += Time.deltaTime;

            switch (this.state)
            {
                case State.Growing:
                    this.transform.localScale = Vector3.one * (Mathf.Lerp(this.startScale, this.targetScale, this.time / TimeGrowing) * this.growthAnimation.Evaluate(this.time / TimeGrowing));

                    if (this.time >= TimeGrowing)
                    {
                        for (int i = 0; i < this.rigidBodies.Length; i++)
                        {
                            if (this.rigidBodies[i] == null) continue;

                            // Mass scales by massMultiplier per stack: at 1.5 and multiplier 2,
                            // each body weighs 2.25 times its original; destroyed bodies are
                            // skipped.
                            this.rigidBodies[i].mass = this.originalMasses[i] * Mathf.Pow(this.massMultiplier, this.multiplier);
                        }
                        this.state = State.Poisoned;
                        this.time = 0;
                    }

                    return true;

                case State.Poisoned:
                    if (this.time >= TimeActive)
                    {
                        for (int i = 0; i < this.rigidBodies.Length; i++)
                        {
                            if (this.rigidBodies[i] == null) continue;

                            this.rigidBodies[i].mass = this.originalMasses[i];
                        }
                        this.state = State.Shrinking;
                        // Eases from scaleMultiplier times the multiplier down to 1 over a unit
                        // span; sampling at time / 0.5 finishes it in half a second.
                        this.shrinkAnimation = AnimationCurve.EaseInOut(0, this.scaleMultiplier * this.multiplier, 1, 1);
                        this.time = 0;
                    }

                    return true;

                case State.Shrinking:
                    float s = this.shrinkAnimation.Evaluate(this.time / TimeShrinking);
                    this.transform.localScale = new Vector3(s, s, s);

                    if (this.time > TimeShrinking)
                    {
                        this.state = State.NotPoisoned;
                        // Resetting the multiplier makes the next hit on this part start again
                        // from one stack.
                        this.multiplier = 0;
                    }

                    return false;
            }

            return false;
        }
    }
}
