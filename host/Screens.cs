// What the game shows, in text: the panels that are up with their labels' texts and their buttons' names, and the
// bird's flight.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Renders the game's visible state as text. Describe lists the up panels and their widgets, Status
/// sums up the state, bird and session, and FindActive turns a typed name into an object to click.
/// All three read the menus through Panels, which yields nothing until SingletonManager is
/// initialized.
/// </summary>
static class Screens
{
    /// <summary>
    /// Reflects over MenuManager's public fields. A field that holds a GameObject, or a component
    /// on one, counts as a panel; the ghost-name container comes last, and only when it is active
    /// and holds a label.
    /// </summary>
    static IEnumerable<GameObject> Panels()
    {
        MenuManager menuManager = SingletonManager.Initialized ? SingletonManager.StateManager.MenuManager : null;
        if (menuManager == null)
            yield break;
        foreach (FieldInfo field in typeof(MenuManager).GetFields())
        {
            object value = field.GetValue(menuManager);
            // Any other value, or a null field, gives null here and is skipped.
            GameObject panel = value as GameObject ?? (value as Component != null ? ((Component)value).gameObject : null);
            // A panel whose own object is active but whose parent is inactive is left out.
            if (panel != null && panel.activeInHierarchy)
                yield return panel;
        }
        // The names over the ghosts and race opponents.
        GameObject names = menuManager.replayBirdUserInterface.replayBirdNameContainer;
        if (names != null && names.activeInHierarchy && names.GetComponentInChildren<UILabel>() != null)
            yield return names;
    }

    public static string Describe()
    {
        var text = new StringBuilder();
        foreach (GameObject panel in Panels())
        {
            text.AppendLine("[" + panel.name + "]");
            // Unity's GetComponentsInChildren without an argument skips inactive children, so
            // hidden widgets are not listed.
            foreach (UILabel label in panel.GetComponentsInChildren<UILabel>())
                text.AppendLine("  label " + label.name + ": " + label.text);
            foreach (UIProgressBar bar in panel.GetComponentsInChildren<UIProgressBar>())
                text.AppendLine("  bar " + bar.name + ": " + bar.value.ToString("0.00", CultureInfo.InvariantCulture));
            foreach (GameObject button in Buttons(panel))
            {
                string caption = Caption(button);
                // A button whose labels are all empty gets no colon, only its name.
                text.AppendLine("  button " + button.name + (caption != "" ? ": " + caption : ""));
            }
            // A result's stars, lit or dark, and the stars each stunt level on the map shows.
            foreach (GameOverStar star in panel.GetComponentsInChildren<GameOverStar>().Where(star => star.goalText.text != ""))
                text.AppendLine("  star " + (star.starTween.gameObject.activeSelf ? "lit" : "dark") + ": " + star.goalText.text);
            foreach (MapStuntLevelIcon icon in panel.GetComponentsInChildren<MapStuntLevelIcon>())
            {
                // A star counts only while starsPanel is active and its sprite is the golden one.
                // With the panel hidden, the line reads "0 of 3".
                int lit = new[] { icon.star1, icon.star2, icon.star3 }.Count(s => icon.starsPanel.activeSelf && s.spriteName == "Star_Small_Golden");
                text.AppendLine("  stars " + icon.name + ": " + lit + " of 3");
            }
        }
        return text.ToString();
    }

    static IEnumerable<GameObject> Buttons(GameObject panel)
    {
        // Objects with a collider or a UIButton count as clickable. Distinct drops the second copy
        // of an object that has both.
        return panel.GetComponentsInChildren<Collider>().Select(c => c.gameObject)
            .Concat(panel.GetComponentsInChildren<UIButton>().Select(b => b.gameObject)).Distinct();
    }

    // The texts on a button, its labels'.
    static IEnumerable<string> Texts(GameObject button)
    {
        // Newlines become spaces so a multi-line caption stays on one output line. Labels with
        // null or empty text are dropped.
        return button.GetComponentsInChildren<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)).Select(l => l.text.Replace("\n", " "));
    }

    static string Caption(GameObject button)
    {
        // For example, labels "Buy" and "100" give the caption "Buy | 100".
        return string.Join(" | ", Texts(button));
    }

    // The active object of that name, a button first, else the button with a label of that text.
    public static GameObject FindActive(string name)
    {
        // A button with that name on an active panel wins first. Next comes GameObject.Find, which
        // finds active objects by name. Last comes a button with a label whose whole text equals
        // the name. If nothing matches, the result is null.
        foreach (GameObject panel in Panels())
        {
            GameObject button = Buttons(panel).FirstOrDefault(b => b.name == name);
            if (button != null)
                return button;
        }
        GameObject found = GameObject.Find(name);
        return found != null ? found : Panels().SelectMany(Buttons).FirstOrDefault(b => Texts(b).Contains(name));
    }

    public static string Status()
    {
        // Before SingletonManager is set up, there is no state manager to read.
        if (!SingletonManager.Initialized)
            return "not started";
        var stateManager = SingletonManager.StateManager;
        var text = new StringBuilder("state " + stateManager.StateId);
        Bird bird = SingletonManager.Player;
        if (bird != null)
        {
            Vector3 position = bird.transform.position;
            Rigidbody body = bird.GetComponent<Rigidbody>();
            // Speed is the rigidbody's velocity magnitude, or 0 when the bird has none.
            text.Append(string.Format(CultureInfo.InvariantCulture, ", bird {0} at ({1:0.0}, {2:0.0}), speed {3:0.0}", bird.type, position.x, position.y,
                body != null ? body.velocity.magnitude : 0f));
            text.Append(string.Format(CultureInfo.InvariantCulture, ", distance {0:0.0}", SingletonManager.DistanceTracker.MaxDistanceThisRun));
        }
        // The ghosts are found only as children of an object named "ReplayBirds".
        GameObject ghosts = GameObject.Find("ReplayBirds");
        if (ghosts != null)
        {
            foreach (ReplayBird ghost in ghosts.GetComponentsInChildren<ReplayBird>())
                text.Append(string.Format(CultureInfo.InvariantCulture, ", ghost {0} at ({1:0.0}, {2:0.0})", ghost.name, ghost.transform.position.x, ghost.transform.position.y));
        }
        if (stateManager.gameSession != null)
            text.Append(string.Format(CultureInfo.InvariantCulture, ", energy {0:0.00}", stateManager.gameSession.energy));
        GameProgress progress = SingletonManager.Progress;
        if (progress != null)
            text.Append(", coins " + progress.Coins + ", keys " + progress.Keys);
        // Flight reads both the session and the player, so it runs only when both exist.
        if (stateManager.gameSession != null && bird != null)
            text.Append(Flight(stateManager));
        return text.ToString();
    }

    // In flight: the powers that are on, the special skill's charges, the time flown and the level's goals.
    static string Flight(State.StateManager stateManager)
    {
        var text = new StringBuilder();
        State.GameSession session = stateManager.gameSession;
        // Every EffectType value for which IsEffectActive returns true is joined with spaces, in
        // enum order.
        string effects = string.Join(" ", System.Enum.GetValues(typeof(EffectType)).Cast<EffectType>().Where(session.IsEffectActive));
        if (effects != "")
            text.Append(", effects " + effects);
        if (session.hazardCollisionTimer > 0f)
            text.Append(", confused");
        if (SingletonManager.Player.GetComponent<PoisonEffect>().poisonableBodyParts.Any(part => part.poisoned))
            text.Append(", poisoned");
        text.Append(", skill " + session.specialPowerCount);
        text.Append(string.Format(CultureInfo.InvariantCulture, ", time {0:0.0}", stateManager.TimeSpentInGameSession));
        // The background's layers: how many of each one's sprites stand behind the level, from where to where.
        foreach (var layer in Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.name == "Far" || r.name == "Near").GroupBy(r => r.name).OrderBy(g => g.Key))
        {
            // Sprites named "Far" or "Near" are grouped and sorted by name, so Far prints before
            // Near. The extent runs from the leftmost bounds.min.x to the rightmost bounds.max.x,
            // rounded to whole units.
            text.Append(string.Format(CultureInfo.InvariantCulture, ", parallax {0} {1} from {2:0} to {3:0}", layer.Key, layer.Count(),
                layer.Min(r => r.bounds.min.x), layer.Max(r => r.bounds.max.x)));
        }
        // The stage is reported only for endless levels.
        if (stateManager.SessionParameters.levelIdentifier.levelType == LevelType.Endless)
            text.Append(", stage " + SingletonManager.DistanceTracker.LastStageCompleted);
        foreach (State.GoalTracker goal in stateManager.GoalManager.Trackers)
        {
            text.Append(", goal " + goal.Definition.type + " " + (goal.IsGoalFulfilled() ? "met" : "not met"));
            // Collecting goals add their progress as collected/needed, for example "3/5".
            if (goal.CollectingTracker())
                text.Append(" " + goal.ItemsCollected() + "/" + goal.ItemsNeeded());
        }
        return text.ToString();
    }
}
