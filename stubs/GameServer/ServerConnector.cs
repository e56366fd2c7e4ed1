// Stand-in for the game's server connection (the game server is not reachable here): no request reaches a server;
// every request with a failure callback gets it (HTTP status 0 = no network), the others get no answer.
using System;
using System.Collections.Generic;

namespace Connection
{
    public class ServerConnector
    {
        public enum ConflictResolution
        {
            KeepLocal,
            KeepCloud
        }

        private const int NoNetwork = 0;

        public void SetDeviceAuthentication(string deviceId, string authToken)
        {
        }

        public void ClearDeviceAuthentication()
        {
        }

        public void InitAfterPauseOrLaunch()
        {
        }

        public void SaveBeforePauseOrQuit()
        {
        }

        public void ResetProgress()
        {
        }

        public void ResetLastKnownState()
        {
        }

        public void UpdateLoginCount()
        {
        }

        public void RegisterDevice(Action<JSONObject> success)
        {
        }

        public void ActivateAccount(LoginInformation login, Action<GameProgressSummary> success, Action<int> failure)
        {
            failure.SafeInvoke(NoNetwork);
        }

        public void LinkAccount(LoginInformation login, Action<IList<PlatformId>> success, Action<GameProgressSummary> conflict, Action<int> failure)
        {
            failure.SafeInvoke(NoNetwork);
        }

        public void FetchProgress(PlatformId platformId, Action<IList<PlatformId>, GameProgress> success, Action<int> failure)
        {
            failure.SafeInvoke(NoNetwork);
        }

        public void FetchProgressSummary(PlatformId platformId, Action<GameProgressSummary> success, Action<int> failure)
        {
            failure.SafeInvoke(NoNetwork);
        }

        public void UpdateProgress(GameProgress progress, Action<string> success, Action<GameProgressSummary> conflict, Action failure)
        {
            failure.SafeInvoke();
        }

        public void ResolveConflict(ConflictResolution resolution, GameProgress progress, Action<GameProgress> success, Action failure)
        {
            failure.SafeInvoke();
        }

        public void GetFriendScores(FriendScores friendScores, Action<FriendScores> success)
        {
        }

        public void FindRaceOpponents(LevelIdentifier levelIdentifier, int trophiesCount, Action<JSONObject> success, Action failure)
        {
            failure.SafeInvoke();
        }

        public void SuperLeagueRequest(LevelIdentifier levelIdentifier, float score, bool includeFlights, Action<JSONObject> success, Action failure)
        {
            failure.SafeInvoke();
        }

        public void GetLeaderboard(LevelIdentifier levelIdentifier, float score, Action<JSONObject> success, Action failure)
        {
            failure.SafeInvoke();
        }

        public void GetClientConfig(int abSeed, Action<JSONObject> success, Action<string> failure)
        {
            failure.SafeInvoke("no game server available");
        }

        public void GetServerTime(Action<JSONObject> success, Action failure)
        {
            failure.SafeInvoke();
        }

        public void LogEvents(List<string> events, Action success, Action failure)
        {
            failure.SafeInvoke();
        }
    }
}
