/*
 * Serializable settings for hazard movement and overtake behaviour.
 */
using System;
using UnityEngine;

[Serializable]
public class MovableHazardParameters {
  [Range(0f, 5f)] public float verticalMovementFrequency = 1f;
  public float verticalMovementAmplitude;
  [Range(0f, 1f)] public float verticalMovementOffset;
  [Range(0f, 5f)] public float horizontalMovementFrequency = 1f;
  public float horizontalMovementAmplitude;
  [Range(0f, 1f)] public float horizontalMovementOffset;
  [Range(0f, 1f)] public float startingPoint;
  public bool moveOnlyWhenOvertake;
  public float overtakeDistance = 3f;
  public float absoluteOvertakeMeters = -1f;

  /// <summary>
  /// Returns the smaller frequency that is not effectively zero (below 0.001). Horizontal 0 with
  /// vertical 2 gives 2; horizontal 3 with vertical 1 gives 1.
  /// </summary>
  public float GetMinimumValidFrequency() {
    return horizontalMovementFrequency < 0.001f || horizontalMovementFrequency > verticalMovementFrequency && verticalMovementFrequency >= 0.001f ? verticalMovementFrequency : horizontalMovementFrequency;
  }
}
