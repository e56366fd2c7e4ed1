using System.Collections.Generic;
using UnityEngine;

namespace UI
{
	// The ranking on the results screen: the best flights of the player and friends in the level just played.
	public class RankingList : MonoBehaviour
	{
		public List<FriendScore> rows = new List<FriendScore>();

		public void UpdateRows()
		{
			LevelIdentifier level = SingletonManager.StateManager.SessionParameters.levelIdentifier;
			IList<RecordedFlight> flights = SingletonManager.ProgressManager.GetSortedHighscoresForLevel(level, true);
			for (int i = 0; i < rows.Count; i++)
			{
				if (i >= flights.Count || flights[i].score <= 0f)
				{
					rows[i].gameObject.SetActive(false);
					continue;
				}
				RecordedFlight flight = flights[i];
				BirdType birdType = flight.playerRef.IsSelfReference ? BirdType.Undefined : ReplayManager.DetectReplayBirdType(flight.replay);
				rows[i].ShowFriendData(flight.playerRef.name, SingletonManager.AccountManager.GetProfileImage(flight.playerRef.ids, true),
					flight.distance, flight.time, level.levelType == LevelType.Endless, birdType);
			}
		}

		// Friends' scores arrived after the player signed in on this screen.
		public void AutoUpdateRows()
		{
			if (gameObject.activeInHierarchy)
				UpdateRows();
		}

		// Prepares the players' names in the font of the given label, which the rows share.
		public void WarmupLabels(UILabel label)
		{
			LevelIdentifier level = SingletonManager.StateManager.SessionParameters.levelIdentifier;
			foreach (RecordedFlight flight in SingletonManager.ProgressManager.GetSortedHighscoresForLevel(level, true))
				MiscUtils.WarmupLabel(label, Language.ToUpper(flight.playerRef.name));
		}
	}
}
