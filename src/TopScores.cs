/*
 * Fetches a level's leaderboard for a registered player, keeps the top flights and the player's
 * position, and builds a list that can slot in the player's own best flight. LeaderboardRequest
 * records the level that GetTopRankingList later uses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TopScores
{
	private int totalScores;

	private LevelIdentifier lastLevelIdentifier;

	private readonly List<RecordedFlight> bestFlights = new List<RecordedFlight>();

	public int PlayerPosition { get; private set; }

	public void LeaderboardRequest(LevelIdentifier levelIdentifier, float score, Action onLeaderboardReceived = null, Action onCancel = null)
	{
		lastLevelIdentifier = levelIdentifier;
		if (!SingletonManager.AccountManager.IsRegistered)
		{
			onCancel.SafeInvoke();
		}
		else
		{
			SingletonManager.ServerConnector.GetLeaderboard(levelIdentifier, score, delegate(JSONObject result)
			{
				UpdateTopRankingList(result);
				onLeaderboardReceived.SafeInvoke();
			}, onCancel);
		}
	}

	private void UpdateTopRankingList(JSONObject result)
	{
		ParseFlights(result.GetField("flights"));
		ParseRanking(result.GetField("ranking"));
	}

	private void ParseFlights(JSONObject flights)
	{
		// A null flights field keeps the previous list; any other value clears it, and a non-array
		// leaves it empty.
		if (!flights.IsNull)
		{
			bestFlights.Clear();
			if (flights.IsArray)
			{
				foreach (JSONObject list in flights.list)
				{
					bestFlights.Add(new RecordedFlight(list));
				}
			}
		}
	}

	private void ParseRanking(JSONObject rankingObject)
	{
		if (!rankingObject.IsNull)
		{
			PlayerPosition = (int)rankingObject.GetField("position").n;
			totalScores = (int)rankingObject.GetField("total").n;
		}
	}

	public List<RecordedFlight> GetTopRankingList(bool includeOwnScore = true)
	{
		// With own score excluded, the level never played, or the player ranked below 100, the
		// stored list itself is returned, not a copy.
		if (!includeOwnScore || !LevelManager.LevelHasBeenPlayed(lastLevelIdentifier) || PlayerPosition > 100)
		{
			return bestFlights;
		}
		List<RecordedFlight> list = new List<RecordedFlight>(bestFlights);
		OwnFlightData ownFlightData = SingletonManager.Progress.BestFlightDataInLevel(lastLevelIdentifier);
		RecordedFlight item = new RecordedFlight(new PlayerRef(Language.GetText("social.you"), SingletonManager.AccountManager.LinkedPlatformIds), lastLevelIdentifier.version, ownFlightData.score, ownFlightData.distance, ownFlightData.timeInSeconds, ownFlightData.starsAchieved, null, ownFlightData.birdType);
		list.Add(item);
		list.Sort((RecordedFlight flight1, RecordedFlight flight2) => flight2.score.CompareTo(flight1.score));
		// Exactly one flight was added, so removing index 100 restores the 100-entry cap by
		// dropping the lowest score.
		if (list.Count > 100)
		{
			list.RemoveAt(100);
		}
		return list;
	}
}
