/*
 * Drives an additive key-turn animation from the game session's energy. In static mode it plays at
 * maxSpeed while any energy remains, and otherwise its speed scales linearly with energy. Start
 * looks up the animation state and session, so Update, Enable and Disable depend on it having run.
 */
using UnityEngine;

public class KeyAnimationController : MonoBehaviour {

    public float maxSpeed;
    public bool staticSpeed;

    private AnimationState stateKeyTurn;
    private State.GameSession gameSession;

    private void Start()
    {
        Animation animation = GetComponentInChildren<Animation>();
        stateKeyTurn = animation["key_turn"];
        stateKeyTurn.enabled = true;
        stateKeyTurn.weight = 1;
        stateKeyTurn.blendMode = AnimationBlendMode.Additive;

        gameSession = SingletonManager.StateManager.gameSession;
    }

    public void Disable()
    {
        stateKeyTurn.enabled = false;
        // Turning off the component also stops Update, so the animation speed stays where it was
        // left.
        enabled = false;
    }

    public void Enable()
    {
        stateKeyTurn.enabled = true;
        enabled = true;
    }

    private void Update()
    {
        float energyRemaining = gameSession.energy;
        if (staticSpeed)
        {
            stateKeyTurn.speed = (energyRemaining > 0 ? maxSpeed : 0);
        }
        else
        {
            // For example, energy 0.5 with maxSpeed 2 plays the turn at speed 1, and zero energy
            // stops it.
            stateKeyTurn.speed = (energyRemaining * maxSpeed);
        }
    }
}
