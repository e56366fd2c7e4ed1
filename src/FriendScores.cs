/*
 * Holds friends' recorded flights grouped by level key, filled from a JSON reply, from a binary
 * blob or left empty. JSON input also collects removed friend ids. Merge folds another instance's
 * flights in and then strips those removed players from every level. SerializeTo and
 * DeserializeFrom share one layout: format, timestamp and level count, then for each level its
 * key, flight count and flights. GetSortedFlightsForLevel turns the stored flights into a
 * descending leaderboard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;
using Ionic.Zlib;

#pragma warning disable 0618   // referencing "obsolete" fields

public class FriendScores {
    /// <summary>
    /// Written first in every blob; DeserializeFrom reads it back and hands it to each
    /// RecordedFlight so flights are read per stored format.
    /// </summary>
    public const ushort Format = 1;

    private const string KeyEntries = "entries";
    private const string KeyTimestamp = "timestamp";
    private const string KeyRemovedFreinds = "removedFriends";

    /// <summary>
    /// A null value throws MessageParsingException; any other non-array value is read as an object
    /// with entries, timestamp and removedFriends fields.
    /// </summary>
    public FriendScores(JSONObject jsonObject) {
        if (jsonObject.IsNull) {
            throw new MessageParsingException();
        }

        if (jsonObject.IsArray) {
            // Treat empty servervalue containers as empty FriendScores
            UpdateTimestamp = 0;
        } else {
            ParseFriendScores(jsonObject.GetField(KeyEntries));
            // The timestamp arrives as a string; a null string falls back to zero, while
            // non-numeric text makes Int64.Parse throw.
            UpdateTimestamp = Int64.Parse(jsonObject.GetField(KeyTimestamp).str ?? "0");
            ParseRemovedFriends(jsonObject.GetField(KeyRemovedFreinds));
        }
    }

    public FriendScores(byte[] blob) {
        if (blob == null || blob.Length == 0) {
            // Treat empty blobs as empty FriendScores
            return;
        }

        DeserializeFrom(new BinaryReader(new MemoryStream(blob)));
    }

    public FriendScores() { }

    public long UpdateTimestamp { get; private set; }
    public bool IsDirty { get; set; }
    /// <summary>
    /// Counts levels, not flights, so a level holding an empty list still makes this false.
    /// </summary>
    public bool IsEmpty { get { return scores.Count == 0; } }

    public readonly Dictionary<string, List<RecordedFlight>> scores =
        new Dictionary<string, List<RecordedFlight>>();

    private readonly HashSet<string> removedFriends = new HashSet<string>();

    public HashSet<string> KnownFriendsIds {
        get {
            return new HashSet<string>(scores.Values.SelectMany(
                levelScores => levelScores.Select(score => score.playerRef.playerId)));
        }
    }

    public JSONObject KnownFriendsIdsAsJsonArray {
        get {
            var resultArray = new JSONObject(JSONObject.Type.ARRAY);
            foreach (var playerId in KnownFriendsIds) {
                resultArray.Add(playerId);
            }
            return resultArray;
        }
    }

    private void ParseRemovedFriends(JSONObject jsonObject) {
        if (!jsonObject.IsArray) {
            return;
        }

        foreach (var removedFriendValue in jsonObject.list) {
            var removedFriendId = removedFriendValue.str;
            if (!String.IsNullOrEmpty(removedFriendId)) {
                removedFriends.Add(removedFriendId);
            }
        }
    }

    private void ParseFriendScores(JSONObject scoresObject) {
        if (!scoresObject.IsObject) {
            return;
        }

        // Levels whose value is not an array are skipped; any level read here replaces a list
        // already stored under that key.
        foreach (var scoreEntry in scoresObject) {
            var level = scoreEntry.Key;
            var newScores = new List<RecordedFlight>();

            if (!scoreEntry.Value.IsArray) {
                continue;
            }

            foreach (var scoreEntryValue in scoreEntry.Value.list) {
                newScores.Add(new RecordedFlight(scoreEntryValue));
            }

            scores[level] = newScores;
        }
    }

    public byte[] SerializeBinary() {
        var resultStream = new MemoryStream();
        var writer = new BinaryWriter(resultStream);
        SerializeTo(writer);
        
        return resultStream.ToArray();
    }

    /// <summary>
    /// Writes only the timestamp and scores; removed friend ids are not part of the blob.
    /// </summary>
    public void SerializeTo(BinaryWriter writer) {
        writer.Write(Format);
        writer.Write(UpdateTimestamp);
        writer.Write((Int32)scores.Count);

        foreach (var levelScores in scores) {
            writer.Write(levelScores.Key);
            writer.Write((Int32)levelScores.Value.Count);

            foreach (var flight in levelScores.Value) {
                flight.SerializeTo(writer);
            }
        }
    }

    public void DeserializeFrom(BinaryReader reader) {
        var version = reader.ReadUInt16();
        UpdateTimestamp = reader.ReadInt64();

        var levelCount = reader.ReadInt32();
        scores.Clear();
        
        for (int i = 0; i < levelCount; i++) {
            var level = reader.ReadString();
            var flightCount = reader.ReadInt32();
            var newScores = new List<RecordedFlight>();

            for (int j = 0; j < flightCount; j++) {
                newScores.Add(new RecordedFlight(reader, version));
            }

            // Dictionary.Add throws if the same level key appears twice in the blob.
            scores.Add(level, newScores);
        }
    }

    public IList<RecordedFlight> GetSortedFlightsForLevel(
        string level, RecordedFlight ownScore = null) {
        var results = new List<RecordedFlight>();
        // The own flight is kept only with a positive score, and it stays even when friends'
        // flights are left out.
        if (ownScore != null && ownScore.score > 0) {
            results.Add(ownScore);
        }

        List<RecordedFlight> levelScores;
        // Friends' flights are added only when the account is linked and the level has stored
        // entries; otherwise the result holds at most the own flight.
        if (SingletonManager.AccountManager.IsLinked &&
            scores.TryGetValue(level, out levelScores)) {

            bool isEndless = LevelManager.GetLevelIdentifier(level).levelType ==
                LevelType.Endless;

            foreach (var score in levelScores) {
                // On endless levels, flights whose levelVersion is below this threshold are
                // dropped; zero or negative scores are dropped on every level.
                var removeScore = isEndless && score.levelVersion < 14400000;
                if (score.score > 0 && !removeScore) {
                    results.Add(score);
                }
            }
            // Sorts descending by score, own flight included: own 50 with friends 80, 0 and 30
            // gives 80, 50, 30. List.Sort is not stable, so equal scores may come out in any
            // order.
            results.Sort(delegate(RecordedFlight score1, RecordedFlight score2) {
                return score2.score.CompareTo(score1.score);
            });
        }

        return results;
    }

    public void Merge(FriendScores update) {
        foreach (var scoreEntry in update.scores) {
            var level = scoreEntry.Key;
            var newScores = scoreEntry.Value;

            List<RecordedFlight> existingScores;
            // An update replaces a player's earlier flights on that level: existing p1, p2 merged
            // with update p2', p3 gives p1, p2', p3.
            if (scores.TryGetValue(level, out existingScores)) {
                var replacedIds = new HashSet<string>(
                    newScores.Select(score => score.playerRef.playerId));
                existingScores.RemoveAll(score => replacedIds.Contains(score.playerRef.playerId));

                existingScores.AddRange(newScores);
            } else {
                // The update's own list object is stored, so both instances share it afterwards.
                scores[level] = newScores;
            }
        }

        // Remove any IDs that someone wants to not be friends with anymore
        if (update.removedFriends.Count > 0) {
            foreach (var scoreEntry in scores) {
                scoreEntry.Value.RemoveAll(score => update.removedFriends.Contains(score.playerRef.playerId));
            }
        }

        // The timestamp and dirty flag change only when the update carried entries or removals, so
        // an empty update leaves them as they were.
        if (update.scores.Count > 0 ||
            update.removedFriends.Count > 0) {
            UpdateTimestamp = update.UpdateTimestamp;
            IsDirty = true;
        }
    }
}
