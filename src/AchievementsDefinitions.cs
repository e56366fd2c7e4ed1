using UnityEngine;

// The achievements asset that the StateManager prefab references; no file reads anything from it.
public class AchievementsDefinitions : ScriptableObject
{
}
