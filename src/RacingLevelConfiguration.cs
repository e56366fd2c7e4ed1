/*
 * Holds a race level's trophy thresholds parsed from JSON and drives the refresh of its online
 * opponents. Each trophy entry carries a time limit and an experience reward, and a trophy count
 * at or above the number of entries means the super league. The state (Updated, Updating,
 * NotUpdated), together with the trophies and uptime of the last success, decides when
 * UpdateOpponentsIfNeeded sends a new request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RacingLevelConfiguration
{
    private const int MaxSecondsToRefresh = 1800;
    public readonly LevelIdentifier identifier;
    private List<TrophyParameters> trophies = new List<TrophyParameters>();
    private State state = State.NotUpdated;
    private int lastUpdateTrophies = -1;
    /// <summary>
    /// Starting 1800 seconds back makes the refresh interval count as elapsed as soon as system
    /// uptime is above zero.
    /// </summary>
    private int lastUpdateTime = -1800;

    public RacingLevelConfiguration(LevelIdentifier levelIdentifier, JSONObject jsonObject)
    {
        this.identifier = levelIdentifier;
        if (jsonObject.list != null)
        {
            foreach (JSONObject value in jsonObject.list)
            {
                this.trophies.Add(new TrophyParameters(value));
            }
        }
    }

    public bool IsUpdating
    {
        get
        {
            return this.state == State.Updating;
        }
    }

    public bool IsNotUpdated
    {
        get
        {
            return this.state == State.NotUpdated;
        }
    }

    public int MaxTrophies
    {
        get
        {
            return this.trophies.Count;
        }
    }

    /// <summary>
    /// Counts the thresholds the time beats, then clamps current plus one into the range from that
    /// count to the maximum. For example, with limits 60, 50, 40 and a time of 45, two thresholds
    /// are beaten: from 0 trophies the result is 2, and from 2 trophies it is 3.
    /// </summary>
    public int CalculateNextTrophyAchieved(float time, int currentTrophies)
    {
        int trophyAchieved = 0;
        foreach (TrophyParameters parameters in this.trophies)
        {
            if (time < parameters.time)
            {
                trophyAchieved++;
            }
        }
        return Mathf.Clamp(currentTrophies + 1, trophyAchieved, MaxTrophies);
    }

    public bool IsSuperLeague(int trophy)
    {
        return trophy >= MaxTrophies;
    }

    /// <summary>
    /// Valid trophy indices run from 0 to MaxTrophies - 1. The two getters below return 0 outside
    /// that range.
    /// </summary>
    bool IsNormalLeague(int trophy)
    {
        return trophy >= 0 && !IsSuperLeague(trophy);
    }

    public float GetTimeLimitForTrophy(int trophy)
    {
        return IsNormalLeague(trophy) ? this.trophies[trophy].time : 0f;
    }

    public int GetExperienceRewardForTrophy(int trophy)
    {
        return IsNormalLeague(trophy) ? this.trophies[trophy].xp : 0;
    }

    /// <summary>
    /// Refreshes only when no update is running and the level is unlocked. It then also needs one
    /// of these: the trophy count changed, the player is in the super league but missing from its
    /// roster, more than 1800 seconds of uptime have passed, or no update has succeeded since the
    /// last reset.
    /// </summary>
    private bool NeedToUpdateOpponents(int currentTrophies)
    {
        bool needUpdatePlayerInLeague = currentTrophies >= this.MaxTrophies && !SingletonManager.ProgressManager.RaceOpponentScores.GetPlayerRankingForLevel(this.identifier).IsPlayerInRoster;
        return !this.IsUpdating && (
            this.lastUpdateTrophies != currentTrophies || needUpdatePlayerInLeague ||
            RealTimeQuery.SystemUptimeInSeconds - this.lastUpdateTime > MaxSecondsToRefresh ||
            this.IsNotUpdated) && SingletonManager.Progress.IsLevelUnlocked(this.identifier);
    }

    public void UpdateOpponentsIfNeeded(Action onOpponentsUpdated)
    {
        // currentTrophies is captured here so that the success callback records the count the
        // request was made for.
        int currentTrophies = SingletonManager.Progress.TrophiesAchievedInLevel(this.identifier);
        if (!this.NeedToUpdateOpponents(currentTrophies))
        {
            return;
        }
        this.state = State.Updating;
        Action onSuccess = delegate ()
        {
            this.state = State.Updated;
            this.lastUpdateTrophies = currentTrophies;
            this.lastUpdateTime = RealTimeQuery.SystemUptimeInSeconds;
            onOpponentsUpdated.SafeInvoke();
            SingletonManager.StateManager.messenger.RaceHighscoresReceived(this.identifier);
        };
        Action onFailure = delegate ()
        {
            // Failure returns the state to NotUpdated so that the next call retries. Both outcomes
            // notify listeners.
            this.state = State.NotUpdated;
            SingletonManager.StateManager.messenger.RaceHighscoresReceived(this.identifier);
        };
        if (this.IsSuperLeague(currentTrophies))
        {
            float ownRaceScore = SingletonManager.Progress.ScoreForLevel(this.identifier);
            SingletonManager.ProgressManager.SuperLeagueRequest(this.identifier, ownRaceScore, true, onSuccess, onFailure);
        }
        else
        {
            SingletonManager.ProgressManager.RetrieveRaceOpponents(this.identifier, currentTrophies, onSuccess, onFailure);
        }
    }

    /// <summary>
    /// Resets the state when the new trophy list puts the last updated count on the other side of
    /// the super-league boundary. For example, 3 trophies is super league while the maximum is 3,
    /// but not once it becomes 4.
    /// </summary>
    public void UpdateConfiguration(RacingLevelConfiguration newRaceConfiguration)
    {
        if (this.IsSuperLeague(this.lastUpdateTrophies) != newRaceConfiguration.IsSuperLeague(this.lastUpdateTrophies))
        {
            this.state = State.NotUpdated;
        }
        this.trophies = newRaceConfiguration.trophies;
    }

    public void MarkAsNotUpdated()
    {
        this.state = State.NotUpdated;
    }

    private enum State
    {
        Updated,
        Updating,
        NotUpdated
    }

    private class TrophyParameters
    {
        public readonly float time;
        public readonly int xp;

        public TrophyParameters(JSONObject jsonObject)
        {
            this.time = jsonObject.GetField("time").f;
            this.xp = (int)jsonObject.GetField("xp").n;
        }
    }
}
