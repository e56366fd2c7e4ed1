/*
 * Map layout asset: a list of areas, each with a main endless level and an ordered list of stunt
 * levels, with positions and preview settings. Initialize builds per-world lookup tables from that
 * layout and must run before any query; queries return null, -1, 0 or a disabled identifier for
 * unknown worlds. The queries choose which challenge level to reveal next from endless stage and
 * stars, derive unlock requirements from a level's position, step to the next level, and convert
 * between levels and 1-based indices. FixLevelRevealStates rewrites progress flags to match list
 * order. UpdateMapRaceIcons drops races without configuration from the tables and the 3D map.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

public class MapData : ScriptableObject
{
	[Serializable]
	public class MapLocationPreviewParameters
	{
		public PreviewItemType item1;
		public PreviewItemType item2;
		public PreviewItemType item3;
		public PreviewItemType item4;
		[Range(0, 3)]
		public int background;
		public bool wind;
		[Range(-1, 3)]
		public int gradient = -1;
	}

	[Serializable]
	public class MapLocationParameters
	{
		[MapLevel]
		public string levelName;
		public Vector3 location;
		public MapLocationPreviewParameters previewParameters;
	}
	
	[Serializable]
	public class MapArea
	{
		public Rect areaCamera;
		public MapLocationParameters mainLevel;
		public List<MapLocationParameters> stuntLevels;
		public Color color = Color.red;
	}
	
	[MapVersion]
	public string mapVersion;
	public UnityEngine.Vector3 mapPosition;
	public List<MapArea> levels;
	
	/// <summary>
	/// Challenge lists keep layout order and hold both stunt and racing levels; the race lists are
	/// the racing subset. The world key comes from each area's endless level, so a later area with
	/// the same world replaces an earlier one.
	/// </summary>
	private readonly Dictionary<Generation.World, List<LevelIdentifier>> worldToChallengeLevels = new Dictionary<Generation.World, List<LevelIdentifier>>();
	private readonly Dictionary<Generation.World, LevelIdentifier> worldToEndlessLevel = new Dictionary<Generation.World, LevelIdentifier>();
	private readonly Dictionary<Generation.World, List<LevelIdentifier>> worldToRaceLevels = new Dictionary<Generation.World, List<LevelIdentifier>>();

	public enum PreviewItemType
	{
		None,
		Heart,
		Coin,
		Bomb,
		Boost,
		Tumbleweed,
		Ice,
		Blackhole,
		Balloon,
		Shield,
		SlowMotion,
		Teleport,
		SuperMagnet
	}
	
	public void Initialize()
	{
		worldToChallengeLevels.Clear();
		worldToEndlessLevel.Clear();
		worldToRaceLevels.Clear();
		foreach (MapArea area in levels)
		{
			LevelIdentifier endlessLevel = LevelManager.GetLevelIdentifier(area.mainLevel.levelName);
			worldToEndlessLevel[endlessLevel.world] = endlessLevel;
			List<LevelIdentifier> challengeLevels = new List<LevelIdentifier>();
			List<LevelIdentifier> raceLevels = new List<LevelIdentifier>();
			foreach (MapLocationParameters stuntLevel in area.stuntLevels)
			{
				LevelIdentifier stuntIdentifier = LevelManager.GetLevelIdentifier(stuntLevel.levelName);
				challengeLevels.Add(stuntIdentifier);
				// Racing levels stay in the challenge list as well, which is why
				// StuntLevelsInWorld subtracts the race count.
				if (stuntIdentifier.levelType == LevelType.Racing)
				{
					raceLevels.Add(stuntIdentifier);
				}
			}
			worldToChallengeLevels[endlessLevel.world] = challengeLevels;
			worldToRaceLevels[endlessLevel.world] = raceLevels;
		}
	}

	public LevelIdentifier GetEndlessLevelFromWorld(Generation.World world)
	{
		LevelIdentifier endlessIdentifier;
		// An unknown world yields LevelIdentifier.Disabled() rather than null.
		return worldToEndlessLevel.TryGetValue(world, out endlessIdentifier) ? endlessIdentifier : LevelIdentifier.Disabled();
	}

	[CanBeNull]
	internal LevelIdentifier GetNewChallengeLevelToReveal([NotNull] GameProgress progress)
	{
		if (ConfigurationManager.TestedLevelMode == ConfigurationManager.LevelMode.EndlessOnly)
		{
			return null;
		}
		
		// The first world, in dictionary enumeration order, that yields a level wins.
		foreach (Generation.World world in worldToEndlessLevel.Keys)
		{
			LevelIdentifier endlessLevel = GetEndlessLevelFromWorld(world);
			int stageReached = progress.StageReachedInLevel(endlessLevel);
			LevelIdentifier result = GetNewChallengeLevelToRevealInWorld(progress, world, stageReached);
			if (result != null)
			{
				return result;
			}
		}
		
		return null;
	}

	[CanBeNull]
	internal LevelIdentifier GetNewChallengeLevelToRevealInWorld([NotNull] GameProgress progress, Generation.World world, int stageReached)
	{
		if (ConfigurationManager.TestedLevelMode == ConfigurationManager.LevelMode.EndlessOnly)
		{
			return null;
		}
		
		List<LevelIdentifier> challengeLevels;
		if (!worldToChallengeLevels.TryGetValue(world, out challengeLevels))
		{
			return null;
		}
		
		// The challenge level at 0-based position i needs endless stage i + 1. Only the first
		// reached level that is still locked is considered: it is returned if the star check
		// passes, otherwise null is returned without looking further. Example: at stage 2 with
		// level 0 unlocked, level 1 is the candidate.
		for (int i = 0, size = challengeLevels.Count; i < size; i++)
		{
			LevelIdentifier challengeLevel = challengeLevels[i];
			if (stageReached >= i + 1 && !progress.IsLevelUnlocked(challengeLevel))
			{
				LevelUnlockRequirements challengeLevelUnlockRequirements = GetUnlockRequirements(challengeLevel);
				if (challengeLevelUnlockRequirements == null)
				{
					Debug.LogError("Failed to unlock requirements for " + challengeLevel.levelName);
					return null;
				}
				// No star check applies when previousStuntLevelNumber is 0.
				if (challengeLevelUnlockRequirements.previousStuntLevelNumber == 0 ||
				    SingletonManager.LevelManager.StarsAchievedInWorld(world) >= challengeLevelUnlockRequirements.requiredStarsInStuntLevels)
				{
					return challengeLevel;
				}
				return null;
			}
		}

		return null;
	}

	/// <summary>
	/// For a stunt level, the index counts only stunt levels before it, so races are skipped.
	/// Example: in [stunt A, race R, stunt B], B has index 1 and needs the stage-2 distance. In
	/// PreferStunts mode the stage-0 distance is used instead. The star requirement uses the index
	/// and the full list size, races included.
	/// </summary>
	public LevelUnlockRequirements GetUnlockRequirements(LevelIdentifier levelIdentifier)
	{
		switch (levelIdentifier.levelType)
		{
			case LevelType.Endless:
				return LevelUnlockRequirements.EndlessLevelRequirements(levelIdentifier);
			case LevelType.Racing:
				return LevelUnlockRequirements.RacingLevelRequirements();
			case LevelType.Stunt:
				int stuntLevelIndex = 0;
				List<LevelIdentifier> challengeLevels;
				if (!worldToChallengeLevels.TryGetValue(levelIdentifier.world, out challengeLevels))
				{
					return null;
				}

				for (int i = 0, size = challengeLevels.Count; i < size; i++)
				{
					LevelIdentifier challengeLevel = challengeLevels[i];
					if (levelIdentifier == challengeLevel)
					{
						float requiredDistance = CheckpointCalculator.GetStageDistance(levelIdentifier.world, stuntLevelIndex + 1);
						if (ConfigurationManager.TestedLevelMode == ConfigurationManager.LevelMode.PreferStunts)
						{
							requiredDistance = CheckpointCalculator.GetStageDistance(levelIdentifier.world, 0);
						}
						return new LevelUnlockRequirements(0, 0, requiredDistance, EconomyParameters.GetStarsRequired(stuntLevelIndex, size), stuntLevelIndex);
					}
					if (challengeLevel.levelType == LevelType.Stunt)
					{
						stuntLevelIndex++;
					}
				}
				// Null when the stunt level is not in its world's list; types other than the three
				// handled also give null.
				return null;
		}

		return null;
	}
	
	[CanBeNull]
	internal LevelIdentifier GetNextChallengeLevel(LevelIdentifier challengeLevel)
	{
		LevelIdentifier previous = null;
		// The dictionary indexer throws for a world missing from the table. In [A, B, C], B gives
		// C and C gives null, while a level that is not in the list yields the last entry, C.
		foreach (LevelIdentifier identifier in worldToChallengeLevels[challengeLevel.world])
		{
			if (previous == challengeLevel)
			{
				return identifier;
			}
			previous = identifier;
		}
		
		return previous == challengeLevel ? null : previous;
	}
	
	public void FixLevelRevealStates()
	{
		// Casting to UnityEngine.Object uses Unity's null check, which also treats a destroyed
		// ProgressManager as null.
		if (worldToChallengeLevels == null || (Object) SingletonManager.ProgressManager == (Object) null || SingletonManager.Progress == null)
		{
			return;
		}
		
		foreach (List<LevelIdentifier> levels in worldToChallengeLevels.Values)
		{
			FixWorldLevelRevealStates(SingletonManager.Progress, levels);
		}
	}

	/// <summary>
	/// Walks backward so the highest unlocked level sets the cutoff: it and every earlier level are
	/// marked unlocked, later ones are hidden, and the one just after it is marked revealed.
	/// Example: with [A, B, C, D] and B the highest unlocked, D and C are hidden first, then C is
	/// marked revealed when B is reached.
	/// </summary>
	private static void FixWorldLevelRevealStates(GameProgress progress, List<LevelIdentifier> levels)
	{
		bool previousLevelPlayed = false;
		int lastRevealedLevel = -1;
		
		for (int i = levels.Count - 1; i >= 0; i--)
		{
			LevelIdentifier level = levels[i];
			if (lastRevealedLevel < 0 && progress.LockedLevelHasBeenRevealed(level))
			{
				lastRevealedLevel = i;
			}
			if (!previousLevelPlayed && progress.IsLevelUnlocked(level))
			{
				previousLevelPlayed = true;
				int nextLevelIndex = i + 1;
				if (nextLevelIndex < levels.Count)
				{
					LevelIdentifier nextLevel = levels[nextLevelIndex];
					progress.MarkLockedLevelAsRevealed(nextLevel);
				}
			}
			
			if (previousLevelPlayed)
			{
				progress.MarkLevelAsUnlocked(levels[i]);
			}
			else
			{
				progress.HideLevel(levels[i]);
			}
		}
	}
	
	public void UpdateMapRaceIcons()
	{
		Map3D map3D = SingletonManager.StateManager.MenuManager.map3D;
		foreach (KeyValuePair<Generation.World, List<LevelIdentifier>> worldAndRaces in worldToRaceLevels)
		{
			Generation.World world = worldAndRaces.Key;
			List<LevelIdentifier> challengeLevels = worldAndRaces.Value;
			
			// Runs backward so RemoveAt does not skip entries. Only the list contents change, not
			// the dictionary, so the outer foreach can continue. A race without configuration is
			// removed from both tables and disabled on the map.
			for (int i = challengeLevels.Count - 1; i >= 0; i--)
			{
				LevelIdentifier raceLevelIdentifier = challengeLevels[i];
				RacingLevelConfiguration raceLevelConfiguration = LevelManager.GetRaceConfiguration(raceLevelIdentifier);
				if (raceLevelConfiguration == null)
				{
					if (SingletonManager.debug)
					{
						Debug.LogWarning("Race configuration not found for " + raceLevelIdentifier.levelName);
					}

					challengeLevels.RemoveAt(i);
					worldToChallengeLevels[world].Remove(raceLevelIdentifier);
					map3D.DisableLevel(raceLevelIdentifier);
				}
				else
				{
					map3D.RefreshIcon(raceLevelIdentifier);
				}
			}
		}
	}

	/// <summary>
	/// Returns the level's 1-based position, counting only the included types before it; the level
	/// itself is found whatever its type. In [stunt, race, stunt] with races excluded, the second
	/// stunt gives 2. The result is -1 when the level is not found.
	/// </summary>
	public int GetChallengeLevelIndex(LevelIdentifier levelIdentifier, bool includeRaces = true, bool includeStunts = true)
	{
		List<LevelIdentifier> challengeLevels;
		if (worldToChallengeLevels.TryGetValue(levelIdentifier.world, out challengeLevels))
		{
			int result = 1;
			for (int i = 0; i < challengeLevels.Count; i++)
			{
				LevelIdentifier challengeLevel = challengeLevels[i];
				if (challengeLevel == levelIdentifier)
				{
					return result;
				}
				if ((includeStunts && challengeLevel.levelType == LevelType.Stunt) || (includeRaces && challengeLevel.levelType == LevelType.Racing))
				{
					result++;
				}
			}
		}
		
		return -1;
	}

	[CanBeNull]
	public LevelIdentifier GetChallengeLevelInPosition(Generation.World world, int index)
	{
		List<LevelIdentifier> challengeLevels;
		if (worldToChallengeLevels.TryGetValue(world, out challengeLevels))
		{
			if (index <= 0 || index > challengeLevels.Count)
			{
				return null;
			}
			return challengeLevels[index - 1];
		}
		
		return null;
	}
	
	public int StuntLevelsInWorld(Generation.World world)
	{
		List<LevelIdentifier> challengeLevels;
		if (!worldToChallengeLevels.TryGetValue(world, out challengeLevels))
		{
			return 0;
		}
		
		List<LevelIdentifier> raceLevels;
		if (!worldToRaceLevels.TryGetValue(world, out raceLevels))
		{
			return challengeLevels.Count;
		}

		// Stunt count is the challenge count minus races.
		return challengeLevels.Count - raceLevels.Count;
	}

	public void DebugDraw()
	{
		GameObject islands = GameObject.Find("Islands");
		foreach (MapArea area in levels)
		{
			// When an island named after the main level exists under "Islands", its local position
			// offsets every marker in the area.
			Transform island = islands != null ? MiscUtils.FindChildByName(islands.transform, area.mainLevel.levelName) : null;
			DebugDrawMapLocation(island, area.mainLevel, LevelType.Endless, area.color);
			foreach (MapLocationParameters stuntLocation in area.stuntLevels)
			{
				DebugDrawMapLocation(island, stuntLocation, LevelType.Stunt, area.color);
			}
			DebugUtils.DrawRect(area.areaCamera, mapPosition, area.color);
		}
	}

	private void DebugDrawMapLocation(Transform island, MapLocationParameters mapLocation, LevelType type, Color areaColor)
	{
		if (string.IsNullOrEmpty(mapLocation.levelName))
		{
			return;
		}
		
		// Marker position is the location plus mapPosition plus the island offset; the racing box
		// uses the bare location.
		Vector3 iconWorldPosition = mapLocation.location + mapPosition + (island != null ? island.localPosition : Vector3.zero);
		switch (type)
		{
			case LevelType.Endless:
				DebugUtils.InvertedTriangle(iconWorldPosition, areaColor, 2f);
				break;
			case LevelType.Stunt:
				DebugUtils.DrawCross(iconWorldPosition, areaColor * 0.7f, 1f);
				break;
			case LevelType.Racing:
				DebugUtils.Box(mapLocation.location, Color.red, 1f);
				DebugUtils.DrawCross(iconWorldPosition, Color.red, 1);
				break;
			default:
				if (SingletonManager.debug)
				{
					Debug.LogError("Unknown location type:" + type);
				}
				break;
		}
	}
}
