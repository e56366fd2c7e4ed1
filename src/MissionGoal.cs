using State;
using UnityEngine;

// One goal of a stunt or race level: the map dialog lists a level's goals (long text, no status); the gameplay HUD
// shows each goal of the run (short text) with its live status and, for collecting goals, the count so far.
public class MissionGoal : MonoBehaviour
{
    public TextHandler goalText;
    public GameObject completedIcon;
    public GameObject failedIcon;
    public UILabel countLabel;

    private GoalTracker tracker;

    public void Set(GoalDefinition definition, GoalTracker goalTracker, bool mapView = false)
    {
        tracker = goalTracker;
        goalText.Key = mapView ? definition.ObjectiveMessage() : definition.ShortObjectiveMessage();
        UpdateStatus();
    }

    private void Update()
    {
        if (tracker != null)
        {
            UpdateStatus();
        }
    }

    private void UpdateStatus()
    {
        GoalTracker.Status status = tracker == null ? GoalTracker.Status.Unknown : tracker.CurrentStatus;
        completedIcon.SetActive(status == GoalTracker.Status.Completed);
        failedIcon.SetActive(status == GoalTracker.Status.Failed);

        bool counting = tracker != null && tracker.CollectingTracker();
        if (countLabel != null)
        {
            countLabel.gameObject.SetActive(counting);
            if (counting)
            {
                countLabel.text = tracker.ItemsCollected() + "/" + tracker.ItemsNeeded();
            }
        }
    }
}
