/*
 * Owns the tutorial steps and runs them in a game. Each step has Prepare, IsRelevant and Start
 * called when it begins, Update called every frame until it returns true, and Clean called when it
 * ends. New steps start at game initialisation and whenever one completes. Game over and
 * collisions clean every active step. Completion is stored in the progress data's
 * completedTutorials collection and saved through ProgressManager.
 */
using State;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class TutorialManager : MonoBehaviour
{
    public const float CameraBorderMargin = 5.0f;

    public bool tutorialsEnabled;

    private List<Tutorial> tutorials;
    private List<Tutorial> activeTutorials;

    void Start()
    {
        // When disabled, no events are hooked and activeTutorials stays null, so Update returns
        // early.
        if (!tutorialsEnabled)
        {
            return;
        }

		Messenger.initializationCompleted += StartGame;
		Messenger.gameOver += Clean;
		Messenger.collided += Clean;
		LoadTutorials();
		activeTutorials = new List<Tutorial>();
	}

    void LoadTutorials()
    {
        // The list order is the order in which steps are prepared and started.
        tutorials = new List<Tutorial>()
        {
            new ControlsTutorial2(),
            new CoinsTutorial(),
            new EnergyTutorial(),
            new SpecialSkillTutorial(),
            new OutOfEnergyTutorial(),
            new BrakingTutorial(),
        };
    }

    public Tutorial ActiveTutorialOfType(TutorialType tutorialType)
    {
        foreach (var tutorial in activeTutorials)
        {
            if (tutorial.type == tutorialType)
            {
                return tutorial;
            }
        }
        return null;
    }

    private void Clean()
    {
        foreach (var tutorial in activeTutorials)
        {
            tutorial.Clean();
        }
        activeTutorials.Clear();
    }

    public void StartGame()
    {
        // Cleaning first ensures that a repeated initialisation does not run a step twice.
        this.Clean();
        StartNextTutorials();
    }

    public void OnDestroy()
    {
        if (!tutorialsEnabled)
        {
            return;
        }

        Messenger.initializationCompleted -= StartGame;
        Messenger.gameOver -= Clean;
        Messenger.collided -= Clean;
    }

    void Update()
    {
        if (activeTutorials == null)
        {
            return;
        }

        // Finished steps are gathered first and removed after the loop, because removing from a
        // list inside its foreach throws.
        List<Tutorial> completedTutorials = null;

		foreach (var tutorial in activeTutorials)
        {
            if (tutorial.Update())
            {
                if (completedTutorials == null)
                {
                    completedTutorials = new List<Tutorial>();
                }
                completedTutorials.Add(tutorial);
            }
        }
        if (completedTutorials != null)
        {
            foreach (var tutorial in completedTutorials)
            {
                activeTutorials.Remove(tutorial);
                // The step was already removed above, so CompleteTutorial here only records the
                // type and may save.
                this.CompleteTutorial(tutorial.type);
                GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Tutorial, tutorial.type.ToString(), "Complete");
                tutorial.Clean();
            }
            // Starting again lets steps that depend on the one just finished begin, such as
            // OutOfEnergyTutorial after FirstSpecialSkill.
            StartNextTutorials();
        }
    }

    private void StartNextTutorials()
    {
        for (int i = 0; i < tutorials.Count; i ++)
        {
            // Only start a tutorial that is not completed, is relevant and is not active yet
            Tutorial tutorial = tutorials[i];
            // Prepare must come before reading type and IsRelevant, since SpecialSkillTutorial
            // derives both from it.
            tutorial.Prepare();
            if (!IsTutorialCompleted(tutorial.type)
				&& tutorial.IsRelevant()
				&& !activeTutorials.Contains(tutorial))
			{
				activeTutorials.Add(tutorial);
				tutorial.Start();
                GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Tutorial, tutorial.type.ToString(), "Start");

                // Screen views are logged only until the Energy tutorial has been completed.
                if (!IsTutorialCompleted(TutorialType.Energy))
                {
                    GoogleAnalyticsHelper.LogScreen("Tutorial:" + tutorial.type);
                }
            }
        }
    }

    public bool IsTutorialCompleted(TutorialType tutorialType)
    {
        return SingletonManager.Progress.completedTutorials.Contains(tutorialType);
    }

    public void CompleteTutorial(TutorialType tutorialType)
    {
        // A tutorial is marked as completed just by force. In case this tutorial is still active, it will be stopped too.
        bool changed = false;
        for (int i = 0; i < activeTutorials.Count; i ++)
        {
            Tutorial tutorial = activeTutorials[i];
            if (tutorial.type == tutorialType)
            {
                // Removing inside the for loop is followed by break, so the shifted indices are
                // never used.
                activeTutorials.Remove(tutorial);
                tutorial.Clean();
                changed = true;
                break;
            }
        }

        // Add's boolean result makes changed true when the type was newly recorded.
        changed |= SingletonManager.Progress.completedTutorials.Add(tutorialType);

        // Progress is saved only while the Menus flag is set and something changed.
        if (SingletonManager.StateManager.Menus && changed)
        {
            SingletonManager.ProgressManager.SaveProgressState();
        }   
    }

    public void SetTutorialCompletion(TutorialType tutorialType, bool completed)
    {
        // Unlike CompleteTutorial, this leaves active steps running and saves on every real
        // change. No-op requests only log a warning in debug builds.
        if (completed)
        {
            if (SingletonManager.Progress.completedTutorials.Contains(tutorialType))
            {
                if (SingletonManager.debug)
                {
                    Debug.LogWarning("Tried to mark tutorial " + tutorialType + " as completed even though it already is.");
                }
                return;
            }
            SingletonManager.Progress.completedTutorials.Add(tutorialType);
        }
        else
        {
            if (!SingletonManager.Progress.completedTutorials.Contains(tutorialType))
            {
                if (SingletonManager.debug)
                {
                    Debug.LogWarning("Tried to mark tutorial " + tutorialType + " as uncompleted even though it already is.");
                }
                return;
            }
            SingletonManager.Progress.completedTutorials.Remove(tutorialType);
        }

        SingletonManager.ProgressManager.SaveProgressState();
    }

    public bool IsTutorialActive(TutorialType tutorialType)
    {
        // The same search as ActiveTutorialOfType, reduced to a yes or no.
        foreach (var tutorial in activeTutorials)
        {
            if (tutorial.type == tutorialType)
            {
                return true;
            }
        }

        return false;
    }
}
