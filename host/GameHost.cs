// The host's side of the player loop: boots the game over a data folder and carries out the typed commands, one a
// line: wait, touch, tap, slide, back, pause, resume, quit, kill, screen, status (README.md lists them).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using State;
using UnityEngine;

class GameHost
{
    const int BootFrames = 600;
    StateId? shownState;

    public GameHost(string dataFolder)
    {
        Directory.CreateDirectory(dataFolder);
        Application.persistentDataPath = Path.GetFullPath(dataFolder);
    }

    // Unity starts the player: the assets are there, the boot scene is loaded, frames run until the game is up.
    public void Boot()
    {
        EngineHost.Reset();
        GameAssets.Build();
        UserInterface.Register();
        new GameObject("Bootstrap").AddComponent<Bootstrap>();
        for (int frame = 0; frame < BootFrames && !(StateManager.UpAndRunning && shownState != null && shownState != StateId.StartingUp); frame++)
            Frame();
    }

    // A frame here takes no time, so the level's generator thread, which a device's frames leave time to keep ahead
    // of the bird, has its jobs done first; and the game over panel, which counts its results by the wall clock, has
    // its frames take their real time.
    void Frame()
    {
        Generation.LevelInstance level = SingletonManager.Initialized && SingletonManager.LevelManager != null ? SingletonManager.LevelManager.currentLevel : null;
        while (level != null && level.generatorThread != null && !level.generatorThread.Idle)
            Thread.Sleep(1);
        if (shownState == StateId.GameOver)
            Thread.Sleep(TimeSpan.FromSeconds(EngineHost.FrameDuration));
        EngineHost.Frame();
        StateManager stateManager = SingletonManager.Initialized ? SingletonManager.StateManager : null;
        if (stateManager != null && stateManager.StateId != shownState)
        {
            shownState = stateManager.StateId;
            Console.WriteLine("state: " + shownState);
        }
    }

    // Carries out one command; false once the game has quit.
    public bool Command(string line)
    {
        string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
            return true;
        try
        {
            switch (words[0])
            {
                case "wait":
                    Wait(words.Length > 1 ? words[1] : "1");
                    break;
                case "touch":
                    Touch(words[1], Number(words[2]), Number(words[3]));
                    break;
                case "tap":
                    Tap(string.Join(" ", words.Skip(1)));
                    break;
                case "slide":
                    Slide(words[1], Number(words[2]));
                    break;
                case "back":
                    Input.SetKey(KeyCode.Escape, true);
                    Frame();
                    Input.SetKey(KeyCode.Escape, false);
                    Frame();
                    break;
                case "pause":
                    EngineHost.ApplicationPause(true);
                    Frame();
                    // What the system will show while the app is away: the local notifications scheduled.
                    foreach (var notification in AndroidLocalNotification.Scheduled.OrderBy(n => n.Value.Key))
                        Console.WriteLine("notification in " + notification.Value.Key + " s: " + notification.Value.Value);
                    break;
                case "resume":
                    EngineHost.ApplicationPause(false);
                    Frame();
                    break;
                case "quit":
                    EngineHost.Quit();
                    return false;
                case "kill":
                    // The system ends the app in the background: no OnApplicationQuit.
                    Environment.Exit(0);
                    return false;
                case "screen":
                    Console.Write(Screens.Describe());
                    break;
                case "status":
                    Console.WriteLine(Screens.Status());
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
        {
            Console.WriteLine("bad command: " + line);
        }
        if (EngineHost.HasQuit)
            Console.WriteLine("the game has quit");
        return !EngineHost.HasQuit;
    }

    static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    // "wait 30" runs 30 frames; "wait 2s" runs two seconds of frames.
    void Wait(string amount)
    {
        int frames = amount.EndsWith("s")
            ? Mathf.CeilToInt(Number(amount.TrimEnd('s')) / EngineHost.FrameDuration)
            : int.Parse(amount, CultureInfo.InvariantCulture);
        for (int i = 0; i < frames; i++)
            Frame();
    }

    // One finger (and the mouse with it): down, move or up at a screen point; the frame after "up" has no touch.
    void Touch(string phase, float x, float y)
    {
        var position = new Vector2(x, y);
        TouchPhase touchPhase = phase == "down" ? TouchPhase.Began : phase == "up" ? TouchPhase.Ended : TouchPhase.Moved;
        Input.SetTouches(new UnityEngine.Touch { fingerId = 0, position = position, phase = touchPhase });
        Input.SetMouse(position, touchPhase != TouchPhase.Ended);
        // NGUI presses the widget under the finger, and releases it with the finger.
        if (touchPhase == TouchPhase.Began)
            pressedWidget = WidgetAt(position);
        if (pressedWidget != null && touchPhase != TouchPhase.Moved)
            pressedWidget.SendMessage("OnPress", touchPhase == TouchPhase.Began, SendMessageOptions.DontRequireReceiver);
        if (touchPhase == TouchPhase.Ended)
            pressedWidget = null;
        Frame();
        if (touchPhase == TouchPhase.Ended)
            Input.SetTouches();
        else
            Input.SetTouches(new UnityEngine.Touch { fingerId = 0, position = position, phase = TouchPhase.Stationary });
    }

    GameObject pressedWidget;

    // The widgets have no places on the screen here, but those anchored to its edges (the tutorial's touch box): the one
    // of those under a point.
    static GameObject WidgetAt(Vector2 point)
    {
        if (!SingletonManager.Initialized || SingletonManager.StateManager.MenuManager == null)
            return null;
        foreach (UIWidget widget in SingletonManager.StateManager.MenuManager.GetComponentsInChildren<UIWidget>())
        {
            if (widget.leftAnchor.target == null || widget.leftAnchor.target.GetComponent<UICamera>() == null)
                continue;
            if (point.x >= widget.leftAnchor.absolute && point.x <= Screen.width + widget.rightAnchor.absolute &&
                point.y >= widget.bottomAnchor.absolute && point.y <= Screen.height + widget.topAnchor.absolute)
                return widget.gameObject;
        }
        return null;
    }

    // A finger drags the thumb of a slider or scroll bar to a value (0 to 1); NGUI hands the change on.
    void Slide(string name, float value)
    {
        GameObject target = Screens.FindActive(name);
        UIProgressBar bar = target != null ? target.GetComponent<UIProgressBar>() : null;
        if (bar == null)
        {
            Console.WriteLine("nothing to slide: " + name);
            return;
        }
        bar.value = value;
        Frame();
    }

    // A finger that taps the object where the camera that shows it puts it on the screen: down, what NGUI sends to the
    // object under it (press, release, click), up.
    void Tap(string name)
    {
        GameObject target = Screens.FindActive(name);
        if (target == null)
        {
            Console.WriteLine("nothing to tap: " + name);
            return;
        }
        // NGUI keeps a touch on its widgets to itself; one on the 3D map reaches the map's camera too, and Unity sends
        // the collider under it OnMouseUpAsButton.
        MapCamera mapCamera = target.GetComponentInParent<Map3D>() != null ? SingletonManager.StateManager.MenuManager.map3D.mapCamera : null;
        Vector3 point = mapCamera != null ? mapCamera.CachedCamera.WorldToScreenPoint(target.transform.position) : Vector3.zero;
        if (mapCamera != null)
            Touch("down", point.x, point.y);
        UICamera.currentTouchID = 0;
        target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        Frame();
        target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        if (mapCamera != null)
            target.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
        UICamera.currentTouchID = -1;
        if (mapCamera != null)
            Touch("up", point.x, point.y);
        else
            Frame();
    }
}
