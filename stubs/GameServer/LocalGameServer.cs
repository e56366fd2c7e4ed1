// Part of the game server stand-in (no counterpart in the game): an empty game server on this machine. It answers
// ServerConnector's requests, which come as the JSON that the game's own types write, with JSON that the game's own
// parsers read. Its state is only in files under one folder, re-read on every request, so that game data folders that
// name the same folder share one server:
//   devices/<deviceId>.json   {"deviceId", "authToken", "loginCount", "playerId" (the account it last signed in to)}
//   accounts/<playerId>.json  {"playerId", "platformIds": [PlatformId], "version", "updateTime" (ticks, "0" before the
//                             first upload), "progress" (GameProgress as uploaded, once there is one)}
//   clientConfig.json         the client configuration, if one is put there
//   events.log                the logged events, one a line, each after the quoted id of the player who sent it
// The scores and flights of an account are the best flights in its progress; friends, leaderboards and race opponents
// are all the other accounts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Connection
{
    internal class LocalGameServer
    {
        private const int MaxLeaderboardFlights = 100;
        private const int MaxRaceOpponents = 20;
        private const string AccountSuffix = "Account";

        private static readonly DateTime Epoch2k = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly string folder;

        public LocalGameServer(string folder)
        {
            this.folder = folder;
        }

        private string DevicesFolder
        {
            get { return Path.Combine(folder, "devices"); }
        }

        private string AccountsFolder
        {
            get { return Path.Combine(folder, "accounts"); }
        }

        // <- Devices and accounts

        public ServerAnswer RegisterDevice()
        {
            var device = new JSONObject(JSONObject.Type.OBJECT);
            device.AddField("deviceId", NewId());
            device.AddField("authToken", NewId());
            device.AddField("loginCount", 0);
            WriteDevice(device);

            var answer = new JSONObject(JSONObject.Type.OBJECT);
            answer.AddField("deviceId", device.GetField("deviceId").str);
            answer.AddField("authToken", device.GetField("authToken").str);
            return ServerAnswer.Success(answer);
        }

        public ServerAnswer UpdateLoginCount(string deviceId, string authToken)
        {
            JSONObject device = ReadDevice(deviceId, authToken);
            if (device == null)
            {
                return UnknownDevice();
            }

            int count = (int)device.GetField("loginCount").n + 1;
            SetField(device, "loginCount", new JSONObject(count));
            WriteDevice(device);
            return ServerAnswer.Success(null);
        }

        // Signs the device in to the account of the login's platform id, a new one if no account has it.
        public ServerAnswer ActivateAccount(string deviceId, string authToken, JSONObject login)
        {
            JSONObject device = ReadDevice(deviceId, authToken);
            if (device == null)
            {
                return UnknownDevice();
            }
            JSONObject platformId = PlatformIdOfLogin(login);
            if (platformId == null)
            {
                return ServerAnswer.Failure(ServerAnswer.BadRequest, "the login names no platform account");
            }

            JSONObject account = FindAccount(platformId);
            if (account == null)
            {
                account = new JSONObject(JSONObject.Type.OBJECT);
                account.AddField("playerId", NewId());
                account.AddField("platformIds", new JSONObject(JSONObject.Type.ARRAY));
                account.AddField("version", string.Empty);
                account.AddField("updateTime", "0");
            }
            PutPlatformId(account, platformId);
            WriteAccount(account);

            SetField(device, "playerId", JSONObject.CreateStringObject(PlayerIdOf(account)));
            WriteDevice(device);
            return ServerAnswer.Success(Summary(account));
        }

        // Adds the login's platform id to the device's account. If another account has it, that one is taken over when
        // it has no progress; otherwise the answer is a conflict with that account's summary.
        public ServerAnswer LinkAccount(string deviceId, string authToken, JSONObject login)
        {
            JSONObject device = ReadDevice(deviceId, authToken);
            if (device == null)
            {
                return UnknownDevice();
            }
            JSONObject platformId = PlatformIdOfLogin(login);
            if (platformId == null)
            {
                return ServerAnswer.Failure(ServerAnswer.BadRequest, "the login names no platform account");
            }
            JSONObject account = DeviceAccount(device);
            if (account == null)
            {
                return NoAccount();
            }

            JSONObject other = FindAccount(platformId);
            if (other != null && PlayerIdOf(other) != PlayerIdOf(account))
            {
                if (HasProgress(other))
                {
                    return new ServerAnswer(ServerAnswer.Conflict, Summary(other));
                }
                RemovePlatformId(other, platformId);
                if (other.GetField("platformIds").Count == 0)
                {
                    File.Delete(AccountPath(PlayerIdOf(other)));
                }
                else
                {
                    WriteAccount(other);
                }
            }
            PutPlatformId(account, platformId);
            WriteAccount(account);

            var answer = new JSONObject(JSONObject.Type.OBJECT);
            answer.AddField("platformIds", account.GetField("platformIds"));
            return ServerAnswer.Success(answer);
        }

        // <- Progress

        public ServerAnswer FetchProgress(string deviceId, string authToken, JSONObject platformId)
        {
            if (ReadDevice(deviceId, authToken) == null)
            {
                return UnknownDevice();
            }
            JSONObject account = FindAccount(platformId);
            if (account == null || !HasProgress(account))
            {
                return ServerAnswer.Failure(ServerAnswer.NotFound, "no progress stored for " + platformId);
            }

            var answer = new JSONObject(JSONObject.Type.OBJECT);
            answer.AddField("platformIds", account.GetField("platformIds"));
            answer.AddField("progress", account.GetField("progress"));
            return ServerAnswer.Success(answer);
        }

        // The summary of the account that has the platform id; an empty one with just that id if no account has it.
        public ServerAnswer FetchProgressSummary(string deviceId, string authToken, JSONObject platformId)
        {
            if (ReadDevice(deviceId, authToken) == null)
            {
                return UnknownDevice();
            }
            JSONObject account = FindAccount(platformId);
            if (account == null)
            {
                account = new JSONObject(JSONObject.Type.OBJECT);
                account.AddField("playerId", string.Empty);
                account.AddField("platformIds", new JSONObject(JSONObject.Type.ARRAY));
                account.GetField("platformIds").Add(platformId);
                account.AddField("version", string.Empty);
                account.AddField("updateTime", "0");
            }
            return ServerAnswer.Success(Summary(account));
        }

        // Stores the progress if it was made from the stored version, answering the new version; otherwise the answer is a
        // conflict with the stored progress's summary.
        public ServerAnswer UpdateProgress(string deviceId, string authToken, JSONObject progress)
        {
            JSONObject account;
            ServerAnswer refused = SignedInAccount(deviceId, authToken, out account);
            if (refused != null)
            {
                return refused;
            }

            if ((progress.GetField("version").str ?? string.Empty) != VersionOf(account))
            {
                return new ServerAnswer(ServerAnswer.Conflict, Summary(account));
            }
            StoreProgress(account, progress);

            var answer = new JSONObject(JSONObject.Type.OBJECT);
            answer.AddField("version", VersionOf(account));
            return ServerAnswer.Success(answer);
        }

        // "KeepLocal" stores the sent progress as a new version, "KeepCloud" keeps the stored one; the answer is the
        // progress the account has then.
        public ServerAnswer ResolveConflict(string deviceId, string authToken, JSONObject request)
        {
            JSONObject account;
            ServerAnswer refused = SignedInAccount(deviceId, authToken, out account);
            if (refused != null)
            {
                return refused;
            }

            string resolution = request.GetField("resolution").str;
            if (resolution == "KeepLocal")
            {
                StoreProgress(account, request.GetField("progress"));
            }
            else if (resolution != "KeepCloud")
            {
                return ServerAnswer.Failure(ServerAnswer.BadRequest, "unknown resolution " + resolution);
            }
            if (!HasProgress(account))
            {
                return ServerAnswer.Failure(ServerAnswer.NotFound, "the account has no stored progress");
            }

            var answer = new JSONObject(JSONObject.Type.OBJECT);
            answer.AddField("progress", account.GetField("progress"));
            return ServerAnswer.Success(answer);
        }

        // Forgets the progress of the device's account (its platform ids stay).
        public ServerAnswer ResetProgress(string deviceId, string authToken)
        {
            JSONObject account;
            ServerAnswer refused = SignedInAccount(deviceId, authToken, out account);
            if (refused != null)
            {
                return refused;
            }

            account.RemoveField("progress");
            SetField(account, "version", JSONObject.CreateStringObject(string.Empty));
            SetField(account, "updateTime", JSONObject.CreateStringObject("0"));
            WriteAccount(account);
            return ServerAnswer.Success(null);
        }

        // <- Scores

        // The best flights of every other account, by level, in FriendScores' form; known friends whose account is gone
        // are listed as removed.
        public ServerAnswer GetFriendScores(string deviceId, string authToken, JSONObject request)
        {
            JSONObject account;
            ServerAnswer refused = SignedInAccount(deviceId, authToken, out account);
            if (refused != null)
            {
                return refused;
            }

            var entries = new JSONObject(JSONObject.Type.OBJECT);
            var playerIds = new HashSet<string>();
            foreach (JSONObject other in ReadAccounts())
            {
                if (PlayerIdOf(other) == PlayerIdOf(account))
                {
                    continue;
                }
                playerIds.Add(PlayerIdOf(other));
                foreach (KeyValuePair<string, JSONObject> levelFlight in other.GetField("progress").GetField("bestFlights"))
                {
                    if (ScoreOf(levelFlight.Value) <= 0)
                    {
                        continue;
                    }
                    if (!entries.HasField(levelFlight.Key))
                    {
                        entries.AddField(levelFlight.Key, new JSONObject(JSONObject.Type.ARRAY));
                    }
                    entries.GetField(levelFlight.Key).Add(Flight(other, levelFlight.Value));
                }
            }

            var removedFriends = new JSONObject(JSONObject.Type.ARRAY);
            foreach (JSONObject friendId in request.GetField("friendIds").list)
            {
                if (friendId.str != null && !playerIds.Contains(friendId.str))
                {
                    removedFriends.Add(friendId.str);
                }
            }

            var answer = new JSONObject(JSONObject.Type.OBJECT);
            answer.AddField("entries", entries);
            answer.AddField("timestamp", DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture));
            answer.AddField("removedFriends", removedFriends);
            return ServerAnswer.Success(answer);
        }

        // Other players' flights in the level, those with the trophy count nearest to the asked one first.
        public ServerAnswer FindRaceOpponents(string deviceId, string authToken, JSONObject request)
        {
            JSONObject device = ReadDevice(deviceId, authToken);
            if (device == null)
            {
                return UnknownDevice();
            }

            int trophies = (int)request.GetField("trophies").n;
            var flights = new JSONObject(JSONObject.Type.ARRAY);
            foreach (JSONObject flight in OtherFlights(device, request.GetField("level").str)
                .OrderBy(f => Math.Abs(TrophiesOf(f) - trophies))
                .ThenByDescending(ScoreOf)
                .Take(MaxRaceOpponents))
            {
                flights.Add(flight);
            }

            var answer = new JSONObject(JSONObject.Type.OBJECT);
            answer.AddField("flights", flights);
            return ServerAnswer.Success(answer);
        }

        // The sent score's place among the other players' in the level and, if asked, the best of their flights.
        public ServerAnswer SuperLeague(string deviceId, string authToken, JSONObject request)
        {
            JSONObject device = ReadDevice(deviceId, authToken);
            if (device == null)
            {
                return UnknownDevice();
            }

            List<JSONObject> others = OtherFlights(device, request.GetField("level").str);
            var answer = new JSONObject(JSONObject.Type.OBJECT);
            answer.AddField("ranking", Ranking(others, request.GetField("score").n));
            if (request.GetBool("includeFlights", false))
            {
                answer.AddField("flights", BestFlights(others, MaxRaceOpponents));
            }
            return ServerAnswer.Success(answer);
        }

        // The best flights of the other players in the level and the sent score's place among them.
        public ServerAnswer GetLeaderboard(string deviceId, string authToken, JSONObject request)
        {
            JSONObject device = ReadDevice(deviceId, authToken);
            if (device == null)
            {
                return UnknownDevice();
            }

            List<JSONObject> others = OtherFlights(device, request.GetField("level").str);
            var answer = new JSONObject(JSONObject.Type.OBJECT);
            answer.AddField("flights", BestFlights(others, MaxLeaderboardFlights));
            answer.AddField("ranking", Ranking(others, request.GetField("score").n));
            return ServerAnswer.Success(answer);
        }

        // <- Configuration, time and events

        public ServerAnswer GetClientConfig()
        {
            string path = Path.Combine(folder, "clientConfig.json");
            if (!File.Exists(path))
            {
                return ServerAnswer.Failure(ServerAnswer.NotFound, "no client configuration in " + folder);
            }
            var config = new JSONObject(File.ReadAllText(path));
            if (!config.IsObject)
            {
                return ServerAnswer.Failure(ServerAnswer.InternalError, path + " holds no JSON object");
            }
            return ServerAnswer.Success(config);
        }

        public ServerAnswer GetServerTime()
        {
            long seconds = (long)(DateTime.UtcNow - Epoch2k).TotalSeconds;
            var answer = new JSONObject(JSONObject.Type.OBJECT);
            answer.AddField("timeSince2kEpoch", seconds.ToString(CultureInfo.InvariantCulture));
            return ServerAnswer.Success(answer);
        }

        public ServerAnswer LogEvents(string deviceId, string authToken, JSONObject request)
        {
            JSONObject device = ReadDevice(deviceId, authToken);
            if (device == null)
            {
                return UnknownDevice();
            }

            string sender = device.GetField("playerId").str ?? deviceId;
            var lines = new List<string>();
            foreach (JSONObject logEvent in request.GetField("events").list)
            {
                lines.Add("\"" + sender + "\"," + logEvent.str);
            }
            Directory.CreateDirectory(folder);
            File.AppendAllLines(Path.Combine(folder, "events.log"), lines);
            return ServerAnswer.Success(null);
        }

        // <- Answers made of stored data

        private static ServerAnswer UnknownDevice()
        {
            return ServerAnswer.Failure(ServerAnswer.Unauthorized, "unknown device or wrong auth token");
        }

        // The account the device is signed in to, or the answer that refuses the request (unknown device, no account).
        private ServerAnswer SignedInAccount(string deviceId, string authToken, out JSONObject account)
        {
            JSONObject device = ReadDevice(deviceId, authToken);
            account = device != null ? DeviceAccount(device) : null;
            return device == null ? UnknownDevice() : account == null ? NoAccount() : null;
        }

        private static ServerAnswer NoAccount()
        {
            return ServerAnswer.Failure(ServerAnswer.NotFound, "the device is signed in to no account");
        }

        // GameProgressSummary's form.
        private static JSONObject Summary(JSONObject account)
        {
            JSONObject progress = account.GetField("progress");
            var summary = new JSONObject(JSONObject.Type.OBJECT);
            summary.AddField("platformIds", account.GetField("platformIds"));
            summary.AddField("playerId", PlayerIdOf(account));
            summary.AddField("version", VersionOf(account));
            summary.AddField("coins", (int)progress.GetField("coins").n);
            summary.AddField("keys", (int)progress.GetField("keys").n);
            summary.AddField("experience", (int)progress.GetField("experience").n);
            summary.AddField("updateTime", account.GetField("updateTime").str ?? "0");
            return summary;
        }

        // RecordedFlight's form: the stored best flight with a reference to its player.
        private static JSONObject Flight(JSONObject account, JSONObject bestFlight)
        {
            var flight = new JSONObject(JSONObject.Type.OBJECT);
            flight.AddField("ref", PlayerRef(account));
            foreach (string key in new[] { "levelVersion", "score", "distance", "timeInSeconds", "replay", "birdType" })
            {
                if (bestFlight.HasField(key))
                {
                    flight.AddField(key, bestFlight.GetField(key));
                }
            }
            // the trophies of a race, by which opponents are chosen (the game itself reads stars from the score)
            flight.AddField("goalsAchieved", bestFlight.GetField("goalsAchieved"));
            return flight;
        }

        // PlayerRef's form: the player's id, a name (the Facebook one first) and the Facebook and Game Center ids.
        private static JSONObject PlayerRef(JSONObject account)
        {
            var playerRef = new JSONObject(JSONObject.Type.OBJECT);
            playerRef.AddField("playerId", PlayerIdOf(account));
            string name = null;
            foreach (JSONObject platformId in account.GetField("platformIds").list)
            {
                string platform = platformId.GetField("platform").str;
                string platformName = platformId.GetField("name").str;
                if (!string.IsNullOrEmpty(platformName) && (name == null || platform == PlatformId.PlatformFacebook))
                {
                    name = platformName;
                }
                if (platform == PlatformId.PlatformFacebook)
                {
                    playerRef.AddField("facebookId", platformId.GetField("id").str);
                }
                else if (platform == PlatformId.PlatformGameCenter)
                {
                    playerRef.AddField("gameCenterId", platformId.GetField("id").str);
                }
            }
            playerRef.AddField("name", name ?? PlayerIdOf(account));
            return playerRef;
        }

        // The best flights with a score of the accounts other than the device's in the level, in RecordedFlight's form.
        private List<JSONObject> OtherFlights(JSONObject device, string level)
        {
            string ownPlayerId = device.GetField("playerId").str;
            var flights = new List<JSONObject>();
            if (string.IsNullOrEmpty(level))
            {
                return flights;
            }
            foreach (JSONObject account in ReadAccounts())
            {
                JSONObject bestFlight = account.GetField("progress").GetField("bestFlights").GetField(level);
                if (PlayerIdOf(account) != ownPlayerId && bestFlight.IsObject && ScoreOf(bestFlight) > 0)
                {
                    flights.Add(Flight(account, bestFlight));
                }
            }
            return flights;
        }

        private static JSONObject BestFlights(List<JSONObject> flights, int count)
        {
            var best = new JSONObject(JSONObject.Type.ARRAY);
            foreach (JSONObject flight in flights.OrderByDescending(ScoreOf).Take(count))
            {
                best.Add(flight);
            }
            return best;
        }

        // The place of the score among the other flights (0 when there is no score) and how many places there are.
        private static JSONObject Ranking(List<JSONObject> others, float score)
        {
            bool hasScore = score > 0;
            var ranking = new JSONObject(JSONObject.Type.OBJECT);
            ranking.AddField("position", hasScore ? 1 + others.Count(f => ScoreOf(f) > score) : 0);
            ranking.AddField("total", others.Count + (hasScore ? 1 : 0));
            return ranking;
        }

        private static float ScoreOf(JSONObject flight)
        {
            return flight.GetField("score").n;
        }

        private static int TrophiesOf(JSONObject flight)
        {
            JSONObject goals = flight.GetField("goalsAchieved");
            return goals.Count > 0 ? (int)goals.list[0].n : 0;
        }

        // <- Accounts

        private static string PlayerIdOf(JSONObject account)
        {
            return account.GetField("playerId").str;
        }

        private static string VersionOf(JSONObject account)
        {
            return account.GetField("version").str ?? string.Empty;
        }

        private static bool HasProgress(JSONObject account)
        {
            return account.GetField("progress").IsObject;
        }

        private void StoreProgress(JSONObject account, JSONObject progress)
        {
            string version = NewId();
            SetField(progress, "version", JSONObject.CreateStringObject(version));
            SetField(account, "progress", progress);
            SetField(account, "version", JSONObject.CreateStringObject(version));
            SetField(account, "updateTime", JSONObject.CreateStringObject(DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture)));
            WriteAccount(account);
        }

        // PlatformId's form from LoginInformation's ("type" is the platform followed by "Account").
        private static JSONObject PlatformIdOfLogin(JSONObject login)
        {
            string type = login.GetField("type").str;
            string id = login.GetField("id").str;
            if (type == null || !type.EndsWith(AccountSuffix, StringComparison.Ordinal) || type.Length == AccountSuffix.Length
                || string.IsNullOrEmpty(id))
            {
                return null;
            }

            var platformId = new JSONObject(JSONObject.Type.OBJECT);
            platformId.AddField("platform", type.Substring(0, type.Length - AccountSuffix.Length));
            platformId.AddField("id", id);
            platformId.AddField("name", login.GetField("name").str ?? string.Empty);
            return platformId;
        }

        private static bool SamePlatformId(JSONObject a, JSONObject b)
        {
            return a.GetField("platform").str == b.GetField("platform").str && a.GetField("id").str == b.GetField("id").str;
        }

        // Adds the platform id to the account, or renews the name of the one it has.
        private static void PutPlatformId(JSONObject account, JSONObject platformId)
        {
            RemovePlatformId(account, platformId);
            account.GetField("platformIds").Add(platformId);
        }

        private static void RemovePlatformId(JSONObject account, JSONObject platformId)
        {
            account.GetField("platformIds").list.RemoveAll(p => SamePlatformId(p, platformId));
        }

        private JSONObject FindAccount(JSONObject platformId)
        {
            return ReadAccounts().FirstOrDefault(a => a.GetField("platformIds").list.Any(p => SamePlatformId(p, platformId)));
        }

        private JSONObject DeviceAccount(JSONObject device)
        {
            string playerId = device.GetField("playerId").str;
            return IsId(playerId) ? ReadJson(AccountPath(playerId)) : null;
        }

        private List<JSONObject> ReadAccounts()
        {
            var accounts = new List<JSONObject>();
            if (Directory.Exists(AccountsFolder))
            {
                foreach (string path in Directory.GetFiles(AccountsFolder, "*.json").OrderBy(p => p, StringComparer.Ordinal))
                {
                    JSONObject account = ReadJson(path);
                    if (account != null && IsId(PlayerIdOf(account)) && account.GetField("platformIds").IsArray)
                    {
                        accounts.Add(account);
                    }
                }
            }
            return accounts;
        }

        private string AccountPath(string playerId)
        {
            return Path.Combine(AccountsFolder, playerId + ".json");
        }

        private void WriteAccount(JSONObject account)
        {
            WriteJson(AccountPath(PlayerIdOf(account)), account);
        }

        // <- Devices

        // The device's record if the id is known and the token is its token; null otherwise.
        private JSONObject ReadDevice(string deviceId, string authToken)
        {
            if (!IsId(deviceId) || authToken == null)
            {
                return null;
            }
            JSONObject device = ReadJson(DevicePath(deviceId));
            return device != null && device.GetField("authToken").str == authToken ? device : null;
        }

        private string DevicePath(string deviceId)
        {
            return Path.Combine(DevicesFolder, deviceId + ".json");
        }

        private void WriteDevice(JSONObject device)
        {
            WriteJson(DevicePath(device.GetField("deviceId").str), device);
        }

        // <- Files

        // Ids are 32 lowercase hex digits, so they are safe as file names.
        private static string NewId()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }

        private static bool IsId(string id)
        {
            return id != null && id.Length == 32 && id.All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f'));
        }

        private static void SetField(JSONObject jsonObject, string name, JSONObject value)
        {
            jsonObject.RemoveField(name);
            jsonObject.AddField(name, value);
        }

        private static JSONObject ReadJson(string path)
        {
            try
            {
                var json = new JSONObject(File.ReadAllText(path));
                return json.IsObject ? json : null;
            }
            catch (FileNotFoundException)
            {
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                return null;
            }
        }

        // Written whole under another name and then renamed, so a reader never sees half a file.
        private static void WriteJson(string path, JSONObject json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temporaryPath = path + "." + NewId() + ".tmp";
            File.WriteAllText(temporaryPath, json.ToString());
            File.Move(temporaryPath, path, true);
        }
    }
}
