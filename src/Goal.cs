// GameOverStar calls the beat-the-time goal by this older name; it is GoalType.FinishWithinTime (text "goal.beattime").
public static class Goal
{
	public const GoalType BeatTime = GoalType.FinishWithinTime;
}
