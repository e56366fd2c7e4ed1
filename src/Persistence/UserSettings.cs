/*
 * Holds the player's settings, reads them from a JSON file under the data path and writes them
 * back. The constructor sets defaults, and Load overwrites them from the file only when the file
 * exists. Save writes every setting back to the same path. The best trophy count per race level
 * lives in a static dictionary shared by every instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using State;
using System.IO;

namespace Persistence
{
    public class UserSettings
    {
        public bool SoundsEnabled { get; private set; }
        public bool MusicEnabled { get; private set; }
        public int Sensitivity { get; private set; }
        public UIScreenPosition SpecialSkillPosition { get; private set; }
        public bool HideArrow { get; private set; }
        /// <summary>
        /// Publicly settable, and written as UTC by Save.
        /// </summary>
        public DateTime FriendCountUpdateTimestamp { get; set; }
        public LanguageType CurrentLanguage { get; private set; }
        
        private const string RaceLevelToMaxTrophiesFieldName = "RaceLevelToMaxTrophies";

        /*
        * +1	Left
        * -1	Right
        */
        private int dominantTouchPositionScore;
        /// <summary>
        /// Static, so every UserSettings instance reads and fills the same map.
        /// </summary>
        private static readonly Dictionary<string, int> raceLevelToMaxTrophies = new Dictionary<string, int>();

        /// <summary>
        /// Language starts as the system language until Load replaces it.
        /// </summary>
        public UserSettings()
        {
            SoundsEnabled = true;
            MusicEnabled = true;
            Sensitivity = 2;
            SpecialSkillPosition = UIScreenPosition.Left;
            HideArrow = false;
            CurrentLanguage = Language.GetSystemLanguage();
        }

        private string SettingsPath 
        { 
            get { return Path.Combine(SingletonManager.DataPath, "settings"); } 
        }

        public void Load() {
            // A missing file leaves the constructor defaults in place.
            if (!File.Exists(SettingsPath)) return;

            JSONObject json = new JSONObject(File.ReadAllText(SettingsPath));
            SoundsEnabled = json.GetBool("soundsEnabled", true);
            MusicEnabled = json.GetBool("musicEnabled", true);
            HideArrow = json.GetBool("hideArrow", false);
            // Sensitivity is replaced only when the field exists; otherwise it keeps its current
            // value.
            if (json.HasField("sensitivity"))
            {
                Sensitivity = (int)json.GetField("sensitivity").n;
            }
            SpecialSkillPosition = json.GetEnum<UIScreenPosition>("specialSkillPosition", UIScreenPosition.Left);
            dominantTouchPositionScore = (int)json.GetField("dominantTouchPositionScore").n;
            FriendCountUpdateTimestamp = SerializationUtils.ReadUtcTime(json.GetField("friendCountUpdateTimestamp").str);
            // English is kept unless StoreEnumIfValid writes a stored language, so a file without
            // a usable one yields English rather than the system language.
            LanguageType langType = LanguageType.English;
            SerializationUtils.StoreEnumIfValid(json.GetField("language"), ref langType);
            CurrentLanguage = langType;
            SerializationUtils.DeserializeToValueDictionary(json.GetField(RaceLevelToMaxTrophiesFieldName), raceLevelToMaxTrophies, 
                SerializationUtils.ParseStringKey, elem => (int)elem.n);
        }

        /// <summary>
        /// Writes each setting as a JSON field, with specialSkillPosition and language as enum
        /// names, and overwrites the settings file.
        /// </summary>
        public void Save()
        {
            JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
            json.AddField("soundsEnabled", SoundsEnabled);
            json.AddField("musicEnabled", MusicEnabled);
            json.AddField("sensitivity", Sensitivity);
            json.AddField("specialSkillPosition", SpecialSkillPosition.ToString());
            json.AddField("dominantTouchPositionScore", dominantTouchPositionScore);
            json.AddField("hideArrow", HideArrow);
            json.AddField("friendCountUpdateTimestamp", SerializationUtils.WriteUtcTime(FriendCountUpdateTimestamp));
            json.AddField("language", CurrentLanguage.ToString());
            json.AddFieldIfNotEmpty(RaceLevelToMaxTrophiesFieldName, SerializationUtils.SerializeFromValueDictionary(raceLevelToMaxTrophies, maxTrophies => new JSONObject((float)maxTrophies)));
            File.WriteAllText(SettingsPath, json.ToString());
        }

        public void SetSoundsEnabled(bool enabled)
        {
            SoundsEnabled = enabled;
        }

        public void SetMusicEnabled(bool enabled)
        {
            MusicEnabled = enabled;
        }

        public void SetArrowVisibility(bool hidden)
        {
            HideArrow = hidden;
        }

        public void SetSpecialSkillPosition(UIScreenPosition newPosition)
        {
            SpecialSkillPosition = newPosition;
        } 
        
        public void SetCurrentLanguage(LanguageType language)
        {
            CurrentLanguage = language;
        }

        /// <summary>
        /// Any sample other than Left counts toward Right.
        /// </summary>
        public void AddTouchPositionSample(UIScreenPosition sample)
        {
            this.dominantTouchPositionScore += (sample == UIScreenPosition.Left ? 1 : -1);
        }
        
        /// <summary>
        /// Ties go to Right: the samples Left, Right give a score of 0 and Right; Left, Left, Right
        /// give 1 and Left.
        /// </summary>
        public UIScreenPosition GetDominantTouchPosition()
        {
            return dominantTouchPositionScore > 0 ? UIScreenPosition.Left : UIScreenPosition.Right;
        }

        public void SetSensitivity(int newValue)
        {
            Sensitivity = newValue;
        }
        
        public int GetPreviousMaxTrophies(string raceLevelName)
        {
            int result;
            // Unknown levels return int.MaxValue rather than 0.
            return raceLevelToMaxTrophies.TryGetValue(raceLevelName, out result) ? result : int.MaxValue;
        }
        
        /// <summary>
        /// Replaces the whole map from the configurations; Dictionary.Add throws if two
        /// configurations share a level name.
        /// </summary>
        public void UpdatePreviousMaxTrophies(Dictionary<string, RacingLevelConfiguration> levelToConfiguration)
        {
            raceLevelToMaxTrophies.Clear();
            foreach (var configuration in levelToConfiguration.Values)
            {
                raceLevelToMaxTrophies.Add(configuration.identifier.levelName, configuration.MaxTrophies);
            }
        }
    }
}
