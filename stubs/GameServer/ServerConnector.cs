// Stand-in for the game's server connection (the game's server is not reachable here): the client of an empty game
// server on this machine, LocalGameServer, which keeps its state in files under StorageFolder. Each request is sent as
// the JSON that the game's own types write (LoginInformation, PlatformId, GameProgress cleaned up for the server) with
// the device's id and auth token; the answer, JSON with an HTTP status, is read with the game's own parsers
// (GameProgressSummary, PlatformId, GameProgress, FriendScores, and the callers' own for races, leaderboards, the
// configuration and the time) and handed to the callbacks in the next frame (ServerAnswerQueue), as a network answer
// would come. Requests without a failure callback get no answer when they fail. Nothing goes over the network.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Connection
{
    public class ServerConnector
    {
        public enum ConflictResolution
        {
            KeepLocal,
            KeepCloud
        }

        private static string storageFolder;

        private string deviceId;
        private string authToken;
        private ServerAnswerQueue answers;

        // The folder of the server's files, by default "server" under Application.persistentDataPath (null restores
        // that). Game data folders that set the same folder share one server.
        public static string StorageFolder
        {
            get { return storageFolder ?? Path.Combine(Application.persistentDataPath, "server"); }
            set { storageFolder = value; }
        }

        public void SetDeviceAuthentication(string deviceId, string authToken)
        {
            this.deviceId = deviceId;
            this.authToken = authToken;
        }

        public void ClearDeviceAuthentication()
        {
            deviceId = null;
            authToken = null;
        }

        // This client keeps no state of its own to restore or save: it sends the whole progress every time.
        public void InitAfterPauseOrLaunch()
        {
        }

        public void SaveBeforePauseOrQuit()
        {
        }

        public void ResetLastKnownState()
        {
        }

        // The server forgets the progress of the device's account.
        public void ResetProgress()
        {
            Send(server => server.ResetProgress(deviceId, authToken));
        }

        public void UpdateLoginCount()
        {
            Send(server => server.UpdateLoginCount(deviceId, authToken));
        }

        public void RegisterDevice(Action<JSONObject> success)
        {
            ServerAnswer answer = Send(server => server.RegisterDevice());
            Answer(() =>
            {
                if (answer.IsOk)
                {
                    success.SafeInvoke(answer.body);
                }
            });
        }

        public void ActivateAccount(LoginInformation login, Action<GameProgressSummary> success, Action<int> failure)
        {
            ServerAnswer answer = Send(server => server.ActivateAccount(deviceId, authToken, login.Serialize()));
            Answer(() =>
            {
                if (answer.IsOk)
                {
                    success.SafeInvoke(new GameProgressSummary(answer.body));
                }
                else
                {
                    failure.SafeInvoke(answer.status);
                }
            });
        }

        public void LinkAccount(LoginInformation login, Action<IList<PlatformId>> success, Action<GameProgressSummary> conflict, Action<int> failure)
        {
            ServerAnswer answer = Send(server => server.LinkAccount(deviceId, authToken, login.Serialize()));
            Answer(() =>
            {
                if (answer.IsOk)
                {
                    success.SafeInvoke(PlatformId.ParsePlatformIds(answer.body.GetField("platformIds")));
                }
                else if (answer.status == ServerAnswer.Conflict)
                {
                    conflict.SafeInvoke(new GameProgressSummary(answer.body));
                }
                else
                {
                    failure.SafeInvoke(answer.status);
                }
            });
        }

        public void FetchProgress(PlatformId platformId, Action<IList<PlatformId>, GameProgress> success, Action<int> failure)
        {
            ServerAnswer answer = Send(server => server.FetchProgress(deviceId, authToken, platformId.Serialize()));
            Answer(() =>
            {
                if (answer.IsOk)
                {
                    IList<PlatformId> platformIds = PlatformId.ParsePlatformIds(answer.body.GetField("platformIds"));
                    GameProgress progress = GameProgress.ReadAsProgress(answer.body.GetField("progress"), true);
                    if (success != null)
                    {
                        success(platformIds, progress);
                    }
                }
                else
                {
                    failure.SafeInvoke(answer.status);
                }
            });
        }

        public void FetchProgressSummary(PlatformId platformId, Action<GameProgressSummary> success, Action<int> failure)
        {
            ServerAnswer answer = Send(server => server.FetchProgressSummary(deviceId, authToken, platformId.Serialize()));
            Answer(() =>
            {
                if (answer.IsOk)
                {
                    success.SafeInvoke(new GameProgressSummary(answer.body));
                }
                else
                {
                    failure.SafeInvoke(answer.status);
                }
            });
        }

        public void UpdateProgress(GameProgress progress, Action<string> success, Action<GameProgressSummary> conflict, Action failure)
        {
            JSONObject progressJson = ProgressForServer(progress);
            ServerAnswer answer = Send(server => server.UpdateProgress(deviceId, authToken, progressJson));
            Answer(() =>
            {
                if (answer.IsOk)
                {
                    success.SafeInvoke(answer.body.GetField("version").str);
                }
                else if (answer.status == ServerAnswer.Conflict)
                {
                    conflict.SafeInvoke(new GameProgressSummary(answer.body));
                }
                else
                {
                    failure.SafeInvoke();
                }
            });
        }

        public void ResolveConflict(ConflictResolution resolution, GameProgress progress, Action<GameProgress> success, Action failure)
        {
            var request = new JSONObject(JSONObject.Type.OBJECT);
            request.AddField("resolution", resolution.ToString());
            request.AddField("progress", ProgressForServer(progress));
            ServerAnswer answer = Send(server => server.ResolveConflict(deviceId, authToken, request));
            Answer(() =>
            {
                if (answer.IsOk)
                {
                    success.SafeInvoke(GameProgress.ReadAsProgress(answer.body.GetField("progress"), true));
                }
                else
                {
                    failure.SafeInvoke();
                }
            });
        }

        public void GetFriendScores(FriendScores friendScores, Action<FriendScores> success)
        {
            var request = new JSONObject(JSONObject.Type.OBJECT);
            request.AddField("timestamp", friendScores.UpdateTimestamp.ToString(CultureInfo.InvariantCulture));
            request.AddField("friendIds", friendScores.KnownFriendsIdsAsJsonArray);
            ServerAnswer answer = Send(server => server.GetFriendScores(deviceId, authToken, request));
            Answer(() =>
            {
                if (answer.IsOk)
                {
                    success.SafeInvoke(new FriendScores(answer.body));
                }
            });
        }

        public void FindRaceOpponents(LevelIdentifier levelIdentifier, int trophiesCount, Action<JSONObject> success, Action failure)
        {
            var request = new JSONObject(JSONObject.Type.OBJECT);
            request.AddField("level", levelIdentifier.levelName);
            request.AddField("trophies", trophiesCount);
            ServerAnswer answer = Send(server => server.FindRaceOpponents(deviceId, authToken, request));
            AnswerJson(answer, success, failure);
        }

        public void SuperLeagueRequest(LevelIdentifier levelIdentifier, float score, bool includeFlights, Action<JSONObject> success, Action failure)
        {
            var request = new JSONObject(JSONObject.Type.OBJECT);
            request.AddField("level", levelIdentifier.levelName);
            request.AddField("score", score);
            request.AddField("includeFlights", includeFlights);
            ServerAnswer answer = Send(server => server.SuperLeague(deviceId, authToken, request));
            AnswerJson(answer, success, failure);
        }

        public void GetLeaderboard(LevelIdentifier levelIdentifier, float score, Action<JSONObject> success, Action failure)
        {
            var request = new JSONObject(JSONObject.Type.OBJECT);
            request.AddField("level", levelIdentifier.levelName);
            request.AddField("score", score);
            ServerAnswer answer = Send(server => server.GetLeaderboard(deviceId, authToken, request));
            AnswerJson(answer, success, failure);
        }

        // One configuration for every A/B seed.
        public void GetClientConfig(int abSeed, Action<JSONObject> success, Action<string> failure)
        {
            ServerAnswer answer = Send(server => server.GetClientConfig());
            Answer(() =>
            {
                if (answer.IsOk)
                {
                    success.SafeInvoke(answer.body);
                }
                else
                {
                    failure.SafeInvoke(answer.Error);
                }
            });
        }

        public void GetServerTime(Action<JSONObject> success, Action failure)
        {
            AnswerJson(Send(server => server.GetServerTime()), success, failure);
        }

        public void LogEvents(List<string> events, Action success, Action failure)
        {
            var request = new JSONObject(JSONObject.Type.OBJECT);
            var eventList = new JSONObject(JSONObject.Type.ARRAY);
            foreach (string logEvent in events)
            {
                eventList.Add(logEvent);
            }
            request.AddField("events", eventList);
            ServerAnswer answer = Send(server => server.LogEvents(deviceId, authToken, request));
            Answer(() =>
            {
                if (answer.IsOk)
                {
                    success.SafeInvoke();
                }
                else
                {
                    failure.SafeInvoke();
                }
            });
        }

        // The progress as the server keeps it: without the fields that only the device needs.
        private static JSONObject ProgressForServer(GameProgress progress)
        {
            JSONObject progressJson = progress.Serialize();
            GameProgress.CleanupJsonObjectForServer(progressJson);
            return progressJson;
        }

        // The server's answer, passed through its printed form as over a network; a server that cannot read or write
        // its files answers 500.
        private static ServerAnswer Send(Func<LocalGameServer, ServerAnswer> request)
        {
            ServerAnswer answer;
            try
            {
                answer = request(new LocalGameServer(StorageFolder));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogException(e);
                return ServerAnswer.Failure(ServerAnswer.InternalError, e.Message);
            }
            return new ServerAnswer(answer.status, new JSONObject(answer.body.ToString()));
        }

        private void AnswerJson(ServerAnswer answer, Action<JSONObject> success, Action failure)
        {
            Answer(() =>
            {
                if (answer.IsOk)
                {
                    success.SafeInvoke(answer.body);
                }
                else
                {
                    failure.SafeInvoke();
                }
            });
        }

        private void Answer(Action answer)
        {
            if (answers == null)
            {
                answers = ServerAnswerQueue.Create();
            }
            answers.Add(answer);
        }
    }
}
