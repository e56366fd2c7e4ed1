/*
 * A Unity asset holding the prefab set and a list of per-world settings. GetWorldSettings scans
 * that list in order, returns the first entry for the world, and logs an error and returns null if
 * none matches.
 */
using System.Collections.Generic;
using Generation.Level;
using UnityEngine;

namespace Generation
{
    // Settings shared by all levels (Resources/Levels/CommonSettings): the prefab set and each world's look.
    public class CommonLevelSettings : ScriptableObject
    {
        public Prefabs prefabs = new Prefabs();
        public List<WorldSettings> worldSettings = new List<WorldSettings>();

        public WorldSettings GetWorldSettings(World world)
        {
            foreach (var settings in worldSettings)
            {
                // Null list entries are skipped, and if two entries name the same world the
                // earlier one wins.
                if (settings != null && settings.world == world)
                {
                    return settings;
                }
            }
            Debug.LogError("No world settings for " + world);
            return null;
        }
    }
}
