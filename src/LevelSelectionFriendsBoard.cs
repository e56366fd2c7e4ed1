/*
 * Shows up to three highscore entries for the selected level, or a Facebook connect or invite
 * panel when no friend scores exist. LevelSelected stores the level and fills the entries. While
 * the board is enabled, messenger events re-run Refresh, or refill the entries and then refresh.
 * Refresh makes exactly one of the three content objects active; if there are no scores at all, it
 * fills the first slot with a zero entry for the player. Two parallel entry lists exist, and
 * SelectFriendsBoard picks one by the current language, so it has to run before any entry is
 * written.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class LevelSelectionFriendsBoard : MonoBehaviour
{
	/// <summary>
	/// Number of entry slots. Slots 0 to 2 are indexed directly, so each list needs at least this
	/// many entries.
	/// </summary>
	private const int FriendsBoardSize = 3;

	public GameObject facebookConnect;
	public GameObject friendsScores;
	public GameObject InviteFriends;

	public List<FriendScore> friendsBoard;
	public List<FriendScore> arabicFriendsBoard;

	/// <summary>
	/// OnHighscoresReceived returns early while this stored level's name is empty.
	/// </summary>
	private LevelIdentifier lastLevelSelected = LevelIdentifier.Disabled();

	private enum ContentType
	{
		FacebookConnect,
		FacebookInvite,
		FriendScores
	}

	[UsedImplicitly]
	private void OnEnable()
	{
		// Each subscription is paired with a removal in OnDisable, so a disabled board gets no
		// events.
		State.Messenger.connectionStateChanged += Refresh;
		State.Messenger.friendsHighscoresReceived += OnHighscoresReceived;
		State.Messenger.syncProgress += OnSyncProgress;

		Refresh();
	}

	[UsedImplicitly]
	private void OnDisable()
	{
		State.Messenger.connectionStateChanged -= Refresh;
		State.Messenger.friendsHighscoresReceived -= OnHighscoresReceived;
		State.Messenger.syncProgress -= OnSyncProgress;
	}

	private void OnSyncProgress(bool progressChanged)
	{
		if (progressChanged)
		{
			Refresh();
		}
	}

	private void Refresh()
	{
		var localHighscores = SingletonManager.ProgressManager.GetSortedHighscoresForLevel(lastLevelSelected, true);
		// The board counts as "only local" when there are no scores, or when the one score belongs
		// to a level the player has played. For example, one score on an unplayed level gives
		// false, and the friend scores are shown.
		var onlyLocalScoreExists = localHighscores.Count == 0 ||
		                           localHighscores.Count == 1 &&
		                           SingletonManager.Progress.LevelHasBeenPlayed(lastLevelSelected);

		var facebookAvailable = onlyLocalScoreExists && SingletonManager.AccountManager.CanConnectToFacebook && FacebookElementEnabler.FacebookAvailable();
		if (facebookAvailable) // show connect dialog if there are no friend scores and we're able to connect
		{
			EnableContent(ContentType.FacebookConnect);
		}
		else if (onlyLocalScoreExists && FacebookElementEnabler.FacebookAvailable())
		{
			if (SingletonManager.AccountManager.CanConnectToFacebook) // connect facebook first if that is an option
			{
				EnableContent(ContentType.FacebookConnect);
			}
			else if (SingletonManager.AccountManager.IsAuthenticatedViaFacebook) // facebook is connected - show invite dialog
			{
				EnableContent(ContentType.FacebookInvite);
			}
			else
			{
				EnableContent(ContentType.FriendScores);
			}
		}
		else
		{
			EnableContent(ContentType.FriendScores);
		}

		// This runs after EnableContent, so the placeholder is written only when the score list is
		// the visible content.
		if (localHighscores.Count == 0 && friendsScores.activeInHierarchy)
		{
			ActivateEmptyScoreForSelf();
		}
	}

	/// <summary>
	/// Exactly one of the three content objects is left active.
	/// </summary>
	private void EnableContent(ContentType type)
	{
		friendsScores.SetActive(type == ContentType.FriendScores);
		InviteFriends.SetActive(type == ContentType.FacebookInvite);
		facebookConnect.SetActive(type == ContentType.FacebookConnect);
	}

	public void OnHighscoresReceived()
	{
		if (lastLevelSelected.levelName == string.Empty) return;
		SetHighscoresForLevel(lastLevelSelected);
		// Refresh runs only while the board is in the active hierarchy; OnEnable refreshes on the
		// next activation.
		if (gameObject.activeInHierarchy) Refresh();
	}

	public void LevelSelected(LevelIdentifier levelIdentifier)
	{
		lastLevelSelected = levelIdentifier;
		SetHighscoresForLevel(levelIdentifier);
		if (gameObject.activeInHierarchy) Refresh();
	}

	private void SetHighscoresForLevel(LevelIdentifier levelIdentifier)
	{
		var sortedHighscores = SingletonManager.ProgressManager.GetSortedHighscoresForLevel(levelIdentifier, true);

		var currentReplayCount = 0;
		var friendsBoard = SelectFriendsBoard();
		foreach (var highScore in sortedHighscores)
		{
			// Stops after three entries, or at the first score that is zero or below.
			if (currentReplayCount >= FriendsBoardSize || highScore.score <= 0) break;
			var birdType = ReplayManager.DetectReplayBirdType(highScore.replay);
			if (highScore.playerRef.IsSelfReference)
			{
				// The player's own entry gets BirdType.Undefined instead of the detected bird.
				birdType = BirdType.Undefined; // Disable showing AI bird for own highscore
			}

			friendsBoard[currentReplayCount].ShowFriendData(
				highScore.playerRef.name,
				SingletonManager.AccountManager.GetProfileImage(highScore.playerRef.ids, true),
				highScore.distance, highScore.time,
				levelIdentifier.levelType == LevelType.Endless,
				birdType);
			currentReplayCount++;
		}

		// Hides the slots that were not filled; for example, two scores fill slots 0 and 1, and
		// this loop hides slot 2.
		for (; currentReplayCount < FriendsBoardSize; ++currentReplayCount) // hide friends/highscores for all remaining places
		{
			friendsBoard[currentReplayCount].gameObject.SetActive(false);
		}
	}

	private void ActivateEmptyScoreForSelf()
	{
		// A zero-score record that supplies the name, distance and time shown in the first slot.
		var flight = new RecordedFlight(
			new PlayerRef(Language.GetText("social.you"), SingletonManager.AccountManager.LinkedPlatformIds),
			lastLevelSelected.version,
			OwnFlightData.RacingScore(0),
			0, 0, 0,
			null,
			BirdType.Undefined);
		var friendsBoard = SelectFriendsBoard();
		friendsBoard[0].ShowFriendData(
			flight.playerRef.name,
			SingletonManager.AccountManager.GetProfileImage(flight.playerRef.ids, false),
			flight.distance, flight.time,
			lastLevelSelected.levelType == LevelType.Endless,
			BirdType.Undefined);
		// Indices 1 and 2 are the remaining slots of the three-slot board.
		friendsBoard[1].gameObject.SetActive(false);
		friendsBoard[2].gameObject.SetActive(false);
	}

	private List<FriendScore> SelectFriendsBoard()
	{
		bool isArabic = Language.Current == LanguageType.Arabic;
		var result = isArabic ? arabicFriendsBoard : friendsBoard;

		// The loop runs over the default list's count and indexes the Arabic list by the same
		// index, so the Arabic list must be at least as long. Every entry of the chosen list is
		// activated and every entry of the other list is hidden.
		for (var i = 0; i < friendsBoard.Count; i++)
		{
			var entry = friendsBoard[i];
			var arabicEntry = arabicFriendsBoard[i];
			entry.gameObject.SetActive(!isArabic);
			arabicEntry.gameObject.SetActive(isArabic);
		}

		return result;
	}
}
