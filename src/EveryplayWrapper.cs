/*
 * A static recording facade whose Enabled is always false, so StartGame ends without yielding,
 * TakeSnapshot returns at once and the remaining public methods are empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Everyplay has been disabled.
// Object currently kept for backwards compatibility only.
public class EveryplayWrapper
{
    private static readonly List<int> ValidVideoIds = new List<int>();

    public static bool Enabled { get { return false; } }

    public static IEnumerator StartGame()
    {
        if (Enabled)
            yield return null;
    }

    public static void PauseGame()
    {
    }

    public static void ResumeGame()
    {
    }

    public static void TakeSnapshot(UITexture target)
    {
        if (!Enabled)
            return;

        TakeMainCameraSnapshot(target);
    }

    /// <summary>
    /// Renders the main camera once into a new 256x192 texture with a 24-bit depth buffer, assigns
    /// it to the target and then destroys the texture it replaced.
    /// </summary>
    private static void TakeMainCameraSnapshot(UITexture target)
    {
        Texture previous = target.mainTexture;

        var renderTexture = new RenderTexture(256, 192, 24);
        Camera camera = SingletonManager.MainCamera;
        camera.targetTexture = renderTexture;
        camera.Render();
        camera.targetTexture = null;

        target.mainTexture = renderTexture;

        if (previous != null)
        {
            // Previous texture must be manually destroyed.
            Object.Destroy(previous);
        }
    }

    public static void EndGame()
    {
    }

    public static void ShowPlaybackScreen()
    {
    }

    public static void ShowShareDialog()
    {
    }

    public static void Initialize()
    {
    }

    /// <summary>
    /// Counts a share only for ids recorded by OnUploadStarted, and removes the id so that a repeat
    /// is not counted twice.
    /// </summary>
    private static void IncreaseSharedVideosCount(int videoId)
    {
        if (!ValidVideoIds.Contains(videoId))
            return;

        SingletonManager.Progress.TrackVideosShared();
        ValidVideoIds.Remove(videoId);
    }

    private static void OnUploadStarted(int videoId)
    {
        LevelIdentifier identifier = SingletonManager.LevelManager.currentLevel.levelParameters.Identifier;
        // Only Stunt levels with exactly three achieved goals record the upload.
        if (identifier.levelType != LevelType.Stunt || SingletonManager.StateManager.GoalManager.AchievedGoals.Count != 3)
            return;

        ValidVideoIds.Add(videoId);
    }
}
