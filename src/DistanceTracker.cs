/*
 * Tracks the farthest distance reached in the current run on one level and compares it with the
 * stored best and the level's checkpoint stages. It raises game events when a distance target or a
 * new record is passed. ResetDistance has to run at the start of each run, before the repeated
 * UpdateDistance calls that read the player's live distance.
 */
using UnityEngine;

public class DistanceTracker
{
    /// <summary>
    /// Created by the first ResetDistance and reused afterwards; TargetDistance and
    /// NextTargetDistance need it to be set.
    /// </summary>
    private CheckpointCalculator checkpoint = null;
    private LevelIdentifier currentLevel;

    public float MaxDistanceThisRun { get; private set; }

    public bool NewRecord { get; private set; }
    public bool NewTargetReached { get; private set; }

    public float LastRecord { get; private set; }
    public float FirstTargetDistanceAchieved { get; private set; }
    public float LastTargetDistanceAchieved { get; private set; }

    public int FirstStageCompleted { get; private set; }
    public int LastStageCompleted { get; private set; }

    public float TargetDistance { get { return checkpoint.checkpointDistance; } }
    public float NextTargetDistance { get { return checkpoint.NextTargetDistance(); } }

    /// <summary>
    /// Does nothing until ResetDistance has created the checkpoint, and acts only when the player's
    /// distance beats this run's maximum. Each call advances at most one checkpoint stage, and only
    /// on endless levels.
    /// </summary>
    public void UpdateDistance()
    {
        if (checkpoint == null || SingletonManager.Player == null)
        {
            return;
        }
        float distance = SingletonManager.Player.RealDistance;
        if (distance > MaxDistanceThisRun)
        {
            MaxDistanceThisRun = distance;
            // Update checkpoints
            if (MaxDistanceThisRun > checkpoint.checkpointDistance
            && currentLevel.levelType == LevelType.Endless)
            {
                // Target reached.
                SingletonManager.StateManager.TriggerEvent(State.GameEventType.DistanceTargetReached);
                LastTargetDistanceAchieved = checkpoint.checkpointDistance;
                this.NewTargetReached = true;
                checkpoint.UpdateToNextStage();
                LastStageCompleted = checkpoint.currentStage;
            }

            // First realisation of new high score.
            if (!NewRecord && MaxDistanceThisRun > LastRecord)
            {
                NewRecord = true;
                // Now notify.
                if (LastRecord > 0)
                {
                    SingletonManager.StateManager.TriggerEvent(State.GameEventType.NewRecordReached);
                }
            }
        }
    }

    public void ResetDistance()
    {
        MaxDistanceThisRun = 0;
        NewRecord = false;
        NewTargetReached = false;

        currentLevel = SingletonManager.LevelManager.currentLevel.levelParameters.Identifier;
        // Has to follow the currentLevel assignment, since BestDistance looks up the best for
        // currentLevel.
        LastRecord = BestDistance();

        if (checkpoint == null)
            checkpoint = new CheckpointCalculator(currentLevel);

        // Reset positions the checkpoint from the stored best and returns the target distance
        // already achieved. The first and last values start equal until UpdateDistance moves the
        // last ones.
        FirstTargetDistanceAchieved = checkpoint.Reset(LastRecord, currentLevel);
        FirstStageCompleted = checkpoint.currentStage;

        LastTargetDistanceAchieved = FirstTargetDistanceAchieved;
        LastStageCompleted = FirstStageCompleted;
    }

    public float BestDistance()
    {
        return SingletonManager.Progress.BestDistanceInLevel(currentLevel);
    }
}
