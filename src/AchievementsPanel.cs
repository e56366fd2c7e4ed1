using UnityEngine;

// The achievements screen: a row of badges per achievement, lit as far as the player has collected them.
public class AchievementsPanel : MonoBehaviour
{
	public AchievementType[] achievements = new AchievementType[0];
	public AchievementBadge[] badges = new AchievementBadge[0];
	public int badgesPerAchievement = 3;

	public void InitializeAchievements()
	{
		for (int i = 0; i < badges.Length; i++)
		{
			int collected = SingletonManager.Progress.GetAchievementBadgesCollected(achievements[i / badgesPerAchievement]);
			badges[i].Initialize(i % badgesPerAchievement < collected);
		}
	}
}
