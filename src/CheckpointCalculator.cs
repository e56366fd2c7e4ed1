using System.Collections.Generic;
using Generation;

// The stages of an Endless level: stage n is reached at the n-th checkpoint distance of its world
// (LevelManager.CheckpointPositionsInEndlessLevel), and past the last one every further stage is one more
// last step away. Other level types have no stages.
public class CheckpointCalculator
{
	List<int> stageDistances;

	public int currentStage { get; private set; }

	public float checkpointDistance
	{
		get { return StageDistance(stageDistances, currentStage); }
	}

	public CheckpointCalculator(LevelIdentifier level)
	{
		stageDistances = DistancesFor(level);
	}

	// The distance at which stage n is reached: stage 0 at the start, stage n at the n-th checkpoint.
	public static float GetStageDistance(World world, int stage)
	{
		return stage <= 0 ? 0f : StageDistance(LevelManager.CheckpointPositionsInEndlessLevel(world), stage - 1);
	}

	// Goes to the first stage not yet reached with the best distance; returns the last distance reached (or 0).
	public float Reset(float bestDistance, LevelIdentifier level)
	{
		stageDistances = DistancesFor(level);
		currentStage = 0;
		while (checkpointDistance <= bestDistance)
		{
			currentStage++;
		}
		return currentStage > 0 ? StageDistance(stageDistances, currentStage - 1) : 0;
	}

	public void UpdateToNextStage()
	{
		currentStage++;
	}

	public float NextTargetDistance()
	{
		return StageDistance(stageDistances, currentStage + 1);
	}

	// The x of the current target in a level whose distances are counted from startX.
	public float RealTargetDistance(float startX)
	{
		return startX + checkpointDistance;
	}

	static List<int> DistancesFor(LevelIdentifier level)
	{
		return level.levelType == LevelType.Endless ? LevelManager.CheckpointPositionsInEndlessLevel(level.world) : new List<int>();
	}

	static float StageDistance(List<int> distances, int stage)
	{
		var count = distances.Count;
		if (count == 0)
		{
			return float.PositiveInfinity;
		}
		if (stage < count)
		{
			return distances[stage];
		}
		var step = System.Math.Max(count > 1 ? distances[count - 1] - distances[count - 2] : distances[0], 1);
		return distances[count - 1] + (stage - count + 1) * (float)step;
	}
}
