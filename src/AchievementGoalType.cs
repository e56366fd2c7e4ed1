/// <summary>
/// Lists the kinds of goal an achievement can track: a count, a distance or a time.
/// </summary>
public enum AchievementGoalType
{
    Numeric,
    Distance,
    Time
}
