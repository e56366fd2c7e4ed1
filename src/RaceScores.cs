/*
 * Caches leaderboard data per level name: UpdateFromJson parses a server JSON reply into a flight
 * list and a ranking, and the getters read those caches back for display. Each part of the reply
 * replaces its own cache entry only when its field is present, so a reply carrying just a ranking
 * keeps the flights stored earlier.
 */
using System;
using System.Collections.Generic;

public class RaceScores
{
	public readonly Dictionary<string, List<RecordedFlight>> flightsByLevel = new Dictionary<string, List<RecordedFlight>>();

	public readonly Dictionary<string, Ranking> rankingByLevel = new Dictionary<string, Ranking>();

	public void UpdateFromJson(string level, JSONObject jsonObject)
	{
		if (jsonObject.HasField("flights"))
		{
			// Removing first lets Add replace an existing entry instead of throwing on a duplicate
			// key.
			flightsByLevel.Remove(level);
			flightsByLevel.Add(level, ParseFlights(jsonObject.GetField("flights")));
		}
		if (jsonObject.HasField("ranking"))
		{
			rankingByLevel.Remove(level);
			rankingByLevel.Add(level, ParseRanking(jsonObject.GetField("ranking")));
		}
	}

	private Ranking ParseRanking(JSONObject rankingObject)
	{
		int playerPosition = (int)rankingObject.GetField("position").n;
		int totalPlayers = (int)rankingObject.GetField("total").n;
		return new Ranking(playerPosition, totalPlayers);
	}

	private List<RecordedFlight> ParseFlights(JSONObject flightsObject)
	{
		List<RecordedFlight> list = new List<RecordedFlight>();
		// Input that is not an array yields an empty list rather than an error.
		if (flightsObject.type == JSONObject.Type.ARRAY)
		{
			foreach (JSONObject item in flightsObject.list)
			{
				RecordedFlight recordedFlight = new RecordedFlight(item);
				// Flights with a score of zero or less are dropped, so they never count as
				// opponents.
				if (recordedFlight.score > 0f)
				{
					list.Add(recordedFlight);
				}
			}
		}
		return list;
	}

	public Ranking GetPlayerRankingForLevel(LevelIdentifier levelIdentifier)
	{
		Ranking value;
		// Levels without a cached ranking get Ranking(0, 0), which IsPlayerInRoster reports as
		// false.
		return (!rankingByLevel.TryGetValue(levelIdentifier.levelName, out value)) ? new Ranking(0, 0) : value;
	}

	public IList<RecordedFlight> GetSortedFlightsForLevel(string level, RecordedFlight ownScore = null)
	{
		List<RecordedFlight> list = new List<RecordedFlight>();
		if (ownScore != null && ownScore.score > 0f)
		{
			list.Add(ownScore);
		}
		if (flightsByLevel.TryGetValue(level, out var value))
		{
			foreach (RecordedFlight item in value)
			{
				list.Add(item);
			}
			// Comparing score2 to score1 sorts descending, so a 900 score comes before 400 and the
			// player's own flight lands at its rank among the others.
			list.Sort((RecordedFlight score1, RecordedFlight score2) => score2.score.CompareTo(score1.score));
			return list;
		}
		return new List<RecordedFlight>();
	}

	public int NumberOfOponentsInLevel(string level)
	{
		if (flightsByLevel.TryGetValue(level, out var value))
		{
			return value.Count;
		}
		return 0;
	}

	public bool HasOpponentsInLevel(string level)
	{
		if (flightsByLevel.TryGetValue(level, out var value))
		{
			return value.Count > 0;
		}
		return false;
	}

	public class Ranking
	{
		public int PlayerPosition { get; private set; }

		public int TotalPlayers { get; private set; }

		/// <summary>
		/// Position 0 marks a player who has no place in the ranking.
		/// </summary>
		public bool IsPlayerInRoster
		{
			get
			{
				return PlayerPosition != 0;
			}
		}

		public Ranking(int playerPosition, int totalPlayers)
		{
			PlayerPosition = playerPosition;
			TotalPlayers = totalPlayers;
		}
	}
}
