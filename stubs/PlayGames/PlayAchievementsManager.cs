// Stand-in for the game's Google Play Games achievements reporter (Play Games services are not available here and
// the player is never signed in to them): there is nothing to report.
public class PlayAchievementsManager
{
    public void UpdateAchievementsIfNeeded()
    {
    }
}
