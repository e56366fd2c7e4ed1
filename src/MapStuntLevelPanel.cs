/*
 * Map dialog panel for a stunt level. A locked level lists up to two unlock requirements: the best
 * distance in the world's endless level and the stars earned in the world. Each requirement has a
 * checked or unchecked box, and unlocking is enabled only when every listed requirement is met. An
 * unlocked level shows the active mission's goals in up to three goal rows. The number of rows
 * used is passed to UpdatePanelDimensions so the panel sizes to them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapStuntLevelPanel : MapLevelPanel
{
    /// <summary>
    /// Both sizes are 20, so SetGoalText gives the same font size whether a requirement is met or
    /// not.
    /// </summary>
    private const int textAchievedGoalSize = 20;
    private const int textUnachievedGoalSize = 20;

    public MapUnlockStuntButton unlockButton;
    public List<MissionGoal> goals;
    public List<MapDialogRequirement> requirements;
    public GameObject goalsPanel;
    public GameObject levelLockedItems;
    public GameObject levelUnlockedItems;

    /// <summary>
    /// SetGoalText uses this colour for every requirement title, met or not.
    /// </summary>
    private readonly Color textAchievedGoalColor = new Color(0f, 0.39215687f, 0.7647059f);

    protected override void LevelSelected(LevelIdentifier levelIdentifier, LevelUnlockRequirements unlockRequirements, MapDialogPreview mapDialogPreviewInstance, bool levelUnlocked)
    {
        levelLockedItems.SetActive(!levelUnlocked);
        levelUnlockedItems.SetActive(levelUnlocked);

        if (!levelUnlocked)
        {
            // A requirement of zero counts as absent.
            bool hasEndlessLevelRequirement = unlockRequirements.requiredDistanceInEndlessLevel > 0;
            bool hasStarsRequirement = unlockRequirements.requiredStarsInStuntLevels > 0;

            // The preview starts locked with a grey chain; later steps may unlock it or turn the
            // chain blue.
            mapDialogPreviewInstance.LockPreview(true);
            mapDialogPreviewInstance.SetChain(false);
            LevelIdentifier endlessLevelIdentifier = LevelManager.GetEndlessLevelIdentifier(levelIdentifier.world);

            // Requirement rows are filled in order, distance first, so with only a stars
            // requirement the stars use row 0. The requirements list needs an entry at each index
            // read here, including index 1 whenever a distance requirement is present.
            int usedRequirements = 0;
            var distanceRequirement = requirements[usedRequirements];
            // Stays true when there is no distance requirement, so it blocks unlocking only when a
            // distance requirement is unmet.
            bool enought = true;
            if (hasEndlessLevelRequirement)
            {
                distanceRequirement.background.gameObject.SetActive(true);

                enought = SingletonManager.Progress.BestDistanceInLevel(endlessLevelIdentifier) >= unlockRequirements.requiredDistanceInEndlessLevel;
                distanceRequirement.checkedBox.SetActive(enought);
                distanceRequirement.uncheckedBox.SetActive(!enought);

                TextKey textKey = Language.Literal(Language.GetText(Language.GetLevelName(endlessLevelIdentifier)) + ": " + Language.GetText("map.stuntrequirement.distance", unlockRequirements.requiredDistanceInEndlessLevel.ToString("f0")));
                SetGoalText(distanceRequirement.title, textKey, enought);
                usedRequirements++;
            }

            var starsRequirement = requirements[usedRequirements];
            // Holds true when the stars requirement is met or absent.
            bool notEnoughStars = true;
            if (hasStarsRequirement)
            {
                starsRequirement.background.gameObject.SetActive(true);

                int achievedStars = SingletonManager.LevelManager.StarsAchievedInWorld(levelIdentifier.world);
                notEnoughStars = achievedStars >= unlockRequirements.requiredStarsInStuntLevels;

                starsRequirement.checkedBox.SetActive(notEnoughStars);
                starsRequirement.uncheckedBox.SetActive(!notEnoughStars);

                // Example: 15 required and 9 achieved gives 6 missing stars in the unmet text.
                // With 15 or more achieved, the text shows the 15 required stars as achieved.
                int missingStars = unlockRequirements.requiredStarsInStuntLevels - achievedStars;

                TextKey missingStarsKey = new TextKey("map.stuntrequirement.stars", missingStars);
                TextKey starsAchievedKey = new TextKey("map.stuntrequirement.achieved", unlockRequirements.requiredStarsInStuntLevels);

                SetGoalText(starsRequirement.title, notEnoughStars ? starsAchievedKey : missingStarsKey, notEnoughStars);
                usedRequirements++;
            }

            // Rows after the used ones are hidden; with one requirement, rows 1 and up are hidden.
            for (int i = 0; i < requirements.Count; i++)
            {
                if (i >= usedRequirements)
                {
                    requirements[i].background.gameObject.SetActive(false);
                }
            }

            // Without a stars requirement, the preview shows unlocked even though the level is
            // locked.
            if (!hasStarsRequirement)
            {
                mapDialogPreviewInstance.LockPreview(false);
            }

            UpdatePanelDimensions(usedRequirements);

            // Unlocking needs both checks to pass, and then the chain turns blue.
            bool unlockable = enought && notEnoughStars;
            unlockButton.LevelSelected(levelIdentifier, unlockRequirements, unlockable);

            if (unlockable)
            {
                mapDialogPreviewInstance.SetChain(true);
            }

            // When only the distance is missing, the endless level's icon pulses. In the Tropic
            // world, a one-time speech tutorial also plays.
            if (!enought && notEnoughStars)
            {
                SingletonManager.StateManager.MenuManager.map3D.StopEndlessLevelsIconsPulsing();
                SingletonManager.StateManager.MenuManager.map3D.StartPulsingLevelIcon(endlessLevelIdentifier);
            }

            if (!enought && notEnoughStars && !SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.ContinueOnEndless))
            {
                if (endlessLevelIdentifier.world == Generation.World.Tropic)
                {
                    SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(SpeechCharacter.Franky, UIScreenPosition.Left, null, new TextKey("tutorial.endless"));
                    SingletonManager.TutorialManager.CompleteTutorial(TutorialType.ContinueOnEndless);
                }
            }
        }
        else
        {

            mapDialogPreviewInstance.LockPreview(false);

            LevelMissionDefinition mission = LevelManager.GetActiveLevelMission(levelIdentifier);
            GoalDefinition[] goalsForMission = mission.goals;

            // The panel dimensions follow the mission's goal count, while at most three rows are
            // filled, so the goals list must hold at least three entries.
            int goalLimit = goalsForMission.Length;
            UpdatePanelDimensions(goalLimit);

            const int MaxNumberOfGoals = 3;
            for (int i = 0; i < MaxNumberOfGoals; i++)
            {
                var goal = goals[i];
                if (i >= goalLimit)
                {
                    goal.gameObject.SetActive(false);
                }
                else
                {
                    GoalDefinition goalDefinition = goalsForMission[i];
                    goal.gameObject.SetActive(true);

                    goal.Set(goalDefinition, null, true);
                }
            }


            goalsPanel.SetActive(true);
        }
    }

    private void SetGoalText(UILabel label, TextKey textKey, bool achieved)
    {
        // The title is set through its TextHandler key, and each call overwrites the label's
        // colour and effect style.
        label.GetComponent<TextHandler>().Key = textKey;
        label.color = this.textAchievedGoalColor;
        label.effectStyle = UILabel.Effect.None;
        label.fontSize = achieved ? textAchievedGoalSize : textUnachievedGoalSize;
    }

    [Serializable]
    public class MapDialogRequirement
    {
        public GameObject checkedBox;
        public GameObject uncheckedBox;
        public UISprite background;
        public UILabel title;
    }
}
