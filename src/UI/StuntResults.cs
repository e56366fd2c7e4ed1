using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
	// The results of a stunt level: a star per goal, lit for the goals met in this run; each new star brings experience and coins.
	public class StuntResults : MonoBehaviour
	{
		public GameOverStar[] stars = new GameOverStar[0];

		private EconomyParameters.LevelEconomyParameters economy;
		private LevelUnlockRequirements unlockRequirements;
		private int experience;

		// Star n shows the n-th goal, the goals met coming first, and is lit when n goals were met (as the progress counts stars).
		public IEnumerator Initialize(LevelIdentifier level, int previousStars, int previousExperience, float previousBestTime)
		{
			economy = ConfigurationManager.EconomyParameters.GetWorldEconomyParams(level.world);
			unlockRequirements = ConfigurationManager.MapData.GetUnlockRequirements(level);
			experience = previousExperience;

			List<GoalDefinition> achieved = SingletonManager.StateManager.GoalManager.AchievedGoals;
			var goals = new List<GoalDefinition>(achieved);
			foreach (GoalDefinition goal in LevelManager.GetActiveLevelMission(level).goals)
			{
				if (!achieved.Contains(goal))
					goals.Add(goal);
			}
			for (int i = 0; i < stars.Length; i++)
				stars[i].Initialize(i < goals.Count ? goals[i] : null, i < achieved.Count, i < previousStars);
			yield break;
		}

		public IEnumerator AnimateStar(int starNumber, ExperienceView experienceView)
		{
			GameOverStar star = stars[starNumber - 1];
			yield return StartCoroutine(star.AnimateStarText(!star.GoalAchieved));
			if (!star.GoalAchieved || star.GoalPreviouslyAchieved)
				yield break;

			experience += economy.GetXpRewardForStuntStars(starNumber, unlockRequirements);
			experienceView.AnimateExperienceToValue(experience, GameOverStar.ExperienceEmissionDuration);
			yield return StartCoroutine(star.AnimateStar(economy.GetCoinsRewardForStuntStars(starNumber, unlockRequirements)));
		}

		// The stars' coins fly to the total; then sendCoins adds them there and triggers finishSignal.
		public IEnumerator SendStarsCoins(Action<int, FinishSignal> sendCoins, FinishSignal finishSignal)
		{
			int coins = 0;
			float flightTime = 0f;
			foreach (GameOverStar star in stars)
			{
				if (star.CoinsReward <= 0)
					continue;
				star.SendCoins();
				coins += star.CoinsReward;
				flightTime = star.coinParticles.particleLifeTime;
			}
			yield return this.WaitForUnscaledSeconds(flightTime);
			sendCoins(coins, finishSignal);
		}

		public void WarmupLabels()
		{
			LevelIdentifier level = SingletonManager.StateManager.SessionParameters.levelIdentifier;
			foreach (GameOverStar star in stars)
			{
				MiscUtils.WarmupLabel(star.coinRewardLabel, "0123456789");
				foreach (GoalDefinition goal in LevelManager.GetActiveLevelMission(level).goals)
				{
					TextKey text = goal.type == GoalType.FinishWithinTime ? new TextKey("goal.beattime.star", Language.GetFormattedTimespan(goal.seconds)) : goal.ObjectiveMessage();
					MiscUtils.WarmupLabel(star.goalText, Language.GetText(text));
				}
			}
		}
	}
}
