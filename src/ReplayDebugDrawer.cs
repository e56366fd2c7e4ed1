/*
 * Editor debug view of player replays fetched from the high-score server: Refresh calls
 * LoadReplays, which finds the active level, posts a score-filtered query and decodes each entry
 * into a Replay. Update then runs each replay through a ReplayPlotter, which draws its flight path
 * as debug lines that fade in toward the chosen time. Because the class runs in edit mode and
 * debug lines last one frame, paths are redrawn on every update.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Generation;
using UnityEngine;

[ExecuteInEditMode]
public class ReplayDebugDrawer : MonoBehaviour
{
    public bool useProductionServer = true;
    public int maximumCount = 100;
    public int maximumScore = 5000;
    public int minimumScore;
    public float secondsShown = 5.0f;
    /// <summary>
    /// When positive, the shown window ends at this replay time instead of at each replay's end.
    /// </summary>
    public float timestamp = 0.0f;
	public float baseAlpha = 0.1f;
	
    /// <summary>
    /// Plot all buffered and fetched replays
    /// </summary>
    [NonSerialized]
    public List<ReplayManager.Replay> replays;

    private class ReplayPlotter : ReplayManager.IReplayRenderer
    {
        private readonly bool isDying;
        private Vector2 prevPosition = Vector2.zero;
		private float alpha = 0;

        public ReplayPlotter(bool isDying)
        {
            this.isDying = isDying;
        }

        public void SetTime(float time)
        {
            // pass
        }

        public void SetPosition(Vector2 position, float rotation)
        {
            // A zero previous position marks the first sample, which has no segment to draw.
            if (prevPosition != Vector2.zero)
            {
                if (position.x > prevPosition.x - 30) // skip segments of a respawned player
                {
                    // Magenta for a dying path, white otherwise; alpha comes from the last
                    // SetAlpha call.
                    Debug.DrawLine(prevPosition, position, new Color(1, isDying ? 0 : 1, 1, alpha));
                }
            }
            prevPosition = position;
        }

        public void SetWingFlapFactor(float blendFactor)
        {
            // pass
        }

        public void SetHeadTurnFactor(float turnFactor)
        {
            // pass
        }

        public void SetBoostActive(bool isActive)
        {
            // pass
        }

        public void SetEnergyWarningActive(bool isActive)
        {
            // pass
        }

		public void SetTeleportActive(float startTime, float endTime)
		{
			// pass
		}

        public void Kill()
        {
            // pass
        }


		public void SetAlpha(float alpha)
		{
			this.alpha = alpha;
		}
    }

    /// <summary>
    /// Refresh and fetch new replays
    /// </summary>
    public void Refresh()
    {
        LoadReplays();
    }

    /// <summary>
    /// Parse and build replays at each update cycle
    /// </summary>
    private void Update()
    {
        if (replays == null)
        {
            return;
        }

        foreach (ReplayManager.Replay replay in replays)
        {
            // Define replay time period to be rendered
            var timeEnd = replay.LastSnapshot.timestamp - 0.01f;
            // Example: a replay whose last snapshot is at 20.01 with 5 seconds shown covers 15 to
            // 20.
            var timeBegin = Mathf.Max(0, timeEnd - secondsShown);
            if (timestamp > 0)
            {
                timeEnd = Mathf.Min(timestamp, timeEnd);
                // With timestamp 18 the window is 13 to 18; with timestamp 30 and the replay
                // ending at 20 it becomes 25 to 20 and is skipped below.
                timeBegin = Mathf.Max(timestamp, timeEnd) - secondsShown;
            }

            if (timeBegin >= timeEnd)
            {
                continue;
            }

            // Assume that player has died if log ends with less than second margin
            var isDying = (timeEnd - timeBegin) < (secondsShown - 0.01f);
			
            var drawer = new ReplayPlotter(isDying);
            replay.StartReplay(drawer);
			// Samples every 0.2 seconds with alpha rising from 0 at the window start to baseAlpha
			// at its end, so older parts fade out.
			for (float t = timeBegin; t < timeEnd; t += 0.2f)
            {
				drawer.SetAlpha(MathUtils.MapClampedTo01(t, timeBegin, timeEnd) * baseAlpha);
                replay.SampleReplay(t);
            }
			
            // Whatever the final sample draws uses full alpha.
            drawer.SetAlpha(1);
			replay.SampleReplay(timeEnd);
        }
    }
	
	private void LoadReplays()
    {
        // Get current level name
        LevelInstance instance = null;
        // Uses the first level instance that is active in the hierarchy; with none, nothing is
        // fetched.
        foreach (LevelInstance currentInstance in FindObjectsOfType<LevelInstance>())
        {
            if (currentInstance.gameObject.activeInHierarchy)
            {
                instance = currentInstance;
                break;
            }
        }
        if (instance == null)
        {
            return;
        }
		
        var request = new JSONObject();
        request.AddField("level", instance.name);
        request.AddField("levelVersion", instance.levelParameters.version.ToString(CultureInfo.InvariantCulture));
        request.AddField("minScore", minimumScore);
        request.AddField("maxScore", maximumScore);
        request.AddField("limit", maximumCount);


        // Load replays as messages
        var client = new WebClient();
        client.Headers.Add("Content-Type", "application/json");
        // The callback is installed for this request only and removes itself the first time it
        // runs.
        ServicePointManager.ServerCertificateValidationCallback = OnValidateCertificate;
        // An empty suffix selects the production host; otherwise "-stage" is added to the host
        // name.
        var server = useProductionServer ? string.Empty : "-stage";
        var jsonString = client.UploadString("https://game-api" + server + ".example/admin-api/GetHighScores", request.ToString());
        var response = new JSONObject(jsonString);
        var messages = response.GetField("entries").GetField(instance.name).list;
        if (messages == null)
        {
            // Leaves any previously loaded replays in place.
            return;
        }

        // Parse replays
        replays = new List<ReplayManager.Replay>();
        foreach (var message in messages)
        {
            var data = new OwnFlightData();
            data.Deserialize(message);
            var replay = new ReplayManager.Replay(Convert.FromBase64String(data.replay), string.Empty);
            // Replays that decode without snapshots cannot be plotted and are dropped.
            if (replay.LastSnapshot == null)
            {
                continue;
            }
            replays.Add(replay);
        }
        Debug.Log("Replays fetched: " + messages.Count + ", replays parsed: " + replays.Count);
    }

    private bool OnValidateCertificate(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslpolicyerrors)
    {
        ServicePointManager.ServerCertificateValidationCallback = null;
        // Accepts the certificate only when no policy errors were reported.
        return sslpolicyerrors == SslPolicyErrors.None;
    }
}
