/*
 * Builds the in-level goal list as children of this object, with one prefab instance per shown
 * goal stacked downward, from the goal trackers of the current level. On the first eligible level
 * it also runs a tutorial: an indicator, a dimmed screen and a speech dialog while time is held.
 * ShowGoalsHelper sets pause, and Update then repeats a time shift each frame until a delayed
 * callback sets pauseStarted. The dialog's close callback hides the indicator, completes the
 * tutorial, resets time, clears pause and restores the dimmer alpha.
 */
using System.Collections;
using System.Collections.Generic;
using State;
using UnityEngine;

public class GameplayGoals : MonoBehaviour
{
    /// <summary>
    /// Row spacing: goal n sits at y = -32 * n in local space.
    /// </summary>
    private const float VerticalMargin = 32f;

    public GameObject goalPrefab;
    public TweenPosition tutorialIndicator;

    /// <summary>
    /// Goal instances owned here; ClearGoals destroys them.
    /// </summary>
    private List<GameObject> goals;
    private bool pause;
    /// <summary>
    /// Set by the TimeManager callback queued in Update, which stops Update from issuing more time
    /// shifts; ClearGoals resets it.
    /// </summary>
    private bool pauseStarted;
    private UILabel timeCounter;

    // Use this for initialization
    private void Awake()
    {
        goals = new List<GameObject>();
        timeCounter = SingletonManager.StateManager.MenuManager.gameplayPanel.timeCounter.GetComponent<UILabel>();
    }

    public void ClearGoals()
    {
        foreach (GameObject goal in goals)
        {
            Destroy(goal);
        }
        goals.Clear();
        pauseStarted = false;
        // Restores the time counter in case the tutorial hid it.
        timeCounter.enabled = true;
    }

    public void Refresh()
    {
        if (SingletonManager.LevelManager.currentLevel == null)
        {
            Debug.LogError("Tried to show GameplayGoals while currentLevel == null");
            return;
        }
        Generation.LevelParameters levelParameters = SingletonManager.LevelManager.currentLevel.levelParameters;
        if (levelParameters == null)
        {
            Debug.LogError("Tried to show GameplayGoals while levelParameters == null");
            return;
        }
        ClearGoals();
        LevelType levelType = levelParameters.levelType;

        // && binds tighter than ||, so the opponents check applies only to racing levels.
        // ClearGoals has already run, so an early return leaves the list empty.
        if (goalPrefab == null || levelType == LevelType.Endless || levelType == LevelType.Tutorial ||
            levelType == LevelType.Racing && SingletonManager.ProgressManager.RaceOpponentScores.HasOpponentsInLevel(levelParameters.Identifier.levelName))
        {
            return;
        }

        foreach (GoalTracker goal in SingletonManager.StateManager.GoalManager.Trackers)
        {
            // Stunt levels list every tracker; other levels list only goals with a positive time
            // limit.
            if (levelType == LevelType.Stunt || goal.Definition.seconds > 0)
            {
                goals.Add(NewGoal(goal));
            }
        }

        if (!SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.GameplayGoals))
        {
            // If the player has a speciality, the goals tutorial waits until the special-skill
            // tutorial is done.
            if (SingletonManager.Player.speciality == EffectType.None ||
                SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.FirstSpecialSkill))
            {
                StartCoroutine(ShowGoalsHelper());
            }
        }
    }

    private GameObject NewGoal(GoalTracker tracker)
    {
        GameObject go = (GameObject) Instantiate(goalPrefab, transform.position, Quaternion.identity);
        go.transform.parent = transform;
        go.transform.localScale = Vector3.one;
        // goals.Count is read before Refresh adds the new instance, so the first goal sits at 0,
        // the second at -32 and the third at -64.
        go.transform.localPosition = Vector3.zero + Vector3.down*VerticalMargin*goals.Count;
        MissionGoal missionGoal = go.GetComponent<MissionGoal>();
        missionGoal.Set(tracker.Definition, tracker);
        return go;
    }

    private IEnumerator ShowGoalsHelper()
    {
        timeCounter.enabled = false;
        tutorialIndicator.gameObject.SetActive(true);
        // Holds the pause and dialog back until the state machine reaches gameplay.
        while (SingletonManager.StateManager.StateId != StateId.Gameplay)
        {
            yield return null;
        }
        tutorialIndicator.PlayForward();
        pause = true;
        // Saves the dimmer's alpha and sets it to half-transparent black; the dialog callback puts
        // the saved alpha back on a black colour.
        UISprite dialogDimmer = SingletonManager.StateManager.MenuManager.dialogs.dialogDimmer.GetComponent<UISprite>();
        Color dimmerColor = Color.black;
        float previousAlpha = dialogDimmer.color.a;
        dimmerColor.a = 0.5f;
        dialogDimmer.color = dimmerColor;

        SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(SpeechCharacter.Franky,
                                                                                 UIScreenPosition.Right,
                                                                                 event1 =>
                                                                                     {
                                                                                         HideGoalsHelper();
                                                                                         SingletonManager.TutorialManager.
                                                                                             CompleteTutorial(
                                                                                                 TutorialType.
                                                                                                     GameplayGoals);

                                                                                         // Undoes the time shift that Update applied while
                                                                                         // the dialog was open.
                                                                                         SingletonManager.TimeManager.
                                                                                             ResetTime();
                                                                                         pause = false;
                                                                                         dimmerColor.a = previousAlpha;
                                                                                         dialogDimmer.color =
                                                                                             dimmerColor;
                                                                                     }, new TextKey("tutorial.gameplaygoals"));
    }

    // Update is called once per frame
    private void Update()
    {
        // After the goals tutorial is completed, Update does nothing.
        if (SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.GameplayGoals))
        {
            return;
        }

        if (pause && !pauseStarted)
        {
            // Repeats every frame until pauseStarted is set, and each of those frames queues
            // another NotifyAfter callback.
            SingletonManager.TimeManager.ShiftTime(0, 1);
            SingletonManager.TimeManager.NotifyAfter(0.52f, () => { pauseStarted = true; });
        }
    }

    private void HideGoalsHelper()
    {
        tutorialIndicator.gameObject.SetActive(false);
        timeCounter.enabled = true;
    }
}
