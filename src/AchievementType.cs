// Only used as a saved dictionary key (parsed by name); no member is named in the code.
public enum AchievementType
{
}
