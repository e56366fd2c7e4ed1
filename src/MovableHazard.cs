/*
 * Moves a hazard around a fixed centre, cosine on the horizontal axis and sine on the vertical,
 * driven by game-session time. ConfigureMovable must run first: it stores the parameters, derives
 * a phase start from the frequency ratios, places the hazard at its offset time and decides
 * whether it moves at once. Hazards set to move only when overtaken stay put until the player
 * passes a threshold, then start their clock from that moment.
 */
using UnityEngine;

public abstract class MovableHazard : Hazard
{
    MovableHazardParameters movableParameters;

    Vector2 startingPoint;
    Vector3 centerPosition { get; set; }
    float timeOffset;

    bool moving;
    Transform birdTransform;
    float startMovingTime;
    float playerStartingX;

    public void ConfigureMovable(Vector2 point, MovableHazardParameters movableHazardParameters, float timeOffset)
    {
        movableParameters = movableHazardParameters;
        this.timeOffset = timeOffset;
        centerPosition = point;

        float minimumFrequency = movableParameters.GetMinimumValidFrequency();
        // Each axis's phase start is its frequency divided by the minimum valid frequency, times
        // the configured starting point; frequencies 0.5 and 1 with a minimum of 0.5 give ratios
        // (1, 2). A minimum below 0.001 makes both zero.
        startingPoint = new Vector2(minimumFrequency < 0.001f ? 0 : movableParameters.horizontalMovementFrequency / minimumFrequency,
                                    minimumFrequency < 0.001f ? 0 : movableParameters.verticalMovementFrequency / minimumFrequency) * movableParameters.startingPoint;

        UpdatePosition(timeOffset);

        // Amplitudes under 0.01 on both axes count as stationary.
        moving = !movableParameters.moveOnlyWhenOvertake && 
            (Mathf.Abs(movableParameters.horizontalMovementAmplitude) >= 0.01f || Mathf.Abs(movableParameters.verticalMovementAmplitude) >= 0.01f);
    
        startMovingTime = SingletonManager.StateManager.TimeSpentInGameSession;
        playerStartingX = SingletonManager.LevelManager.currentLevel.levelParameters.playerPosition.x;
    }

    protected void UpdateMovement()
    {
        if (!this.moving && !movableParameters.moveOnlyWhenOvertake) return; //it is not moving and it is supposed to NOT change
        if (!this.moving && movableParameters.moveOnlyWhenOvertake) //it is not moving but it must check for overtake
        {
            if (birdTransform == null)
            {
                if (SingletonManager.Player == null) return; // can happen during early init
                birdTransform = SingletonManager.Player.transform; //store player reference when possible
            }
            if (movableParameters.absoluteOvertakeMeters > 0)
            {
                // Positive absolute meters are measured from the level's player start, regardless
                // of where the hazard sits.
                if (birdTransform.position.x >= movableParameters.absoluteOvertakeMeters + this.playerStartingX) //check if bird has passed the spot (using completely fixed meters)
                {
                    this.moving = true;
                    this.startMovingTime = SingletonManager.StateManager.TimeSpentInGameSession;
                }
            }
            else
            {
                // With overtakeDistance 5 and the hazard at x = 100, the bird starts it moving
                // once it is past x = 105.
                float distanceBird = birdTransform.position.x - transform.position.x; //check how far in x has the bird PASSED the hazard
                if (distanceBird > movableParameters.overtakeDistance) //check if the bird has surpassed us
                {
                    this.moving = true;
                    this.startMovingTime = SingletonManager.StateManager.TimeSpentInGameSession;
                }
            }
            return;
        }

        // Subtracting startMovingTime makes the phase on the first moving frame equal timeOffset,
        // matching the position set in ConfigureMovable.
        UpdatePosition(SingletonManager.StateManager.TimeSpentInGameSession + timeOffset - startMovingTime); //otherwise update position
    }

    void UpdatePosition(float time)
    {
        // Phases are in cycles, turned into radians by 2π; at frequency 1 and time 0.25 with zero
        // offsets, the horizontal term is 0 and the vertical term is the full amplitude.
        float horizontalOffset = (Mathf.Cos((movableParameters.horizontalMovementFrequency * time + startingPoint.x + movableParameters.horizontalMovementOffset) * 2 * Mathf.PI)) * movableParameters.horizontalMovementAmplitude;
        float verticalOffset = (Mathf.Sin((movableParameters.verticalMovementFrequency * time + startingPoint.y + movableParameters.verticalMovementOffset) * 2 * Mathf.PI)) * movableParameters.verticalMovementAmplitude;

        transform.position = centerPosition + new Vector3(horizontalOffset, verticalOffset, 0);
    }
}
