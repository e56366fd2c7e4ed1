/*
 * Show resets the panel: an empty list hides every row, the waiting items appear, and the
 * leaderboard is asked for the level together with the player's best score there, or 0 without
 * one. Both callbacks carry the level they were made for, and OnAnswer drops any answer for a
 * level no longer shown, since Show can run again before a reply arrives. ShowRows fills rows by
 * index and hides the ones left over; flights beyond the row count are not shown.
 */
using System.Collections.Generic;
using UnityEngine;

// The map dialog's ranking: asks the game's server for the top scores of the selected level and lists them;
// says so when the scores can't be had (offline, not registered). A tap on the panel closes it.
public class MapRankingPanel : MonoBehaviour
{
    public UISprite titleBackground;
    public TextHandler levelNameText;
    public List<FriendScore> rows;
    public GameObject waitingItems;
    public GameObject unavailableItems;

    /// <summary>
    /// One instance for every request; its ranking list is read only after a successful answer.
    /// </summary>
    private readonly TopScores topScores = new TopScores();
    private LevelIdentifier levelIdentifier;

    public void Show(LevelIdentifier level, Color color)
    {
        levelIdentifier = level;
        titleBackground.color = color;
        levelNameText.Key = Language.GetLevelName(level);
        ShowRows(new List<RecordedFlight>());
        waitingItems.SetActive(true);
        unavailableItems.SetActive(false);
        gameObject.SetActive(true);

        OwnFlightData best = SingletonManager.Progress.BestFlightDataInLevel(level);
        topScores.LeaderboardRequest(level, best == null ? 0f : best.score,
            () => OnAnswer(level, true), () => OnAnswer(level, false));
    }

    private void OnAnswer(LevelIdentifier level, bool received)
    {
        // An answer from an earlier Show for another level is ignored here.
        if (level != levelIdentifier)
        {
            return;
        }

        waitingItems.SetActive(false);
        // The unavailable items appear only when the request failed.
        unavailableItems.SetActive(!received);
        if (received)
        {
            ShowRows(topScores.GetTopRankingList());
        }
    }

    private void ShowRows(List<RecordedFlight> flights)
    {
        for (int i = 0; i < rows.Count; i++)
        {
            if (i >= flights.Count)
            {
                rows[i].gameObject.SetActive(false);
                continue;
            }

            RecordedFlight flight = flights[i];
            // Each row is also told whether the level is endless, from its level type.
            rows[i].ShowFriendData(flight.playerRef.name, SingletonManager.AccountManager.GetProfileImage(flight.playerRef.ids, true),
                flight.distance, flight.time, levelIdentifier.levelType == LevelType.Endless, flight.birdType);
        }
    }

    private void OnClick()
    {
        // Hiding does not stop the request; a later answer for the same level still fills the
        // hidden rows.
        gameObject.SetActive(false);
    }
}
