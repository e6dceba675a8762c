// The example host: plays the engine's part for the game's scripts, turning commands on standard input into input and printing what the screen shows.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Facebook.Unity.Example;
using Object = UnityEngine.Object;

internal static class Program
{
    const float Frame = 1f / 30;
    const float Moment = 2.5f;
    const float PopupSeconds = 3f;
    const string Usage = "commands: press LABEL, key escape, tap NAME, drag DY, throw VX VY, touch NAME, wait SECONDS, background, foreground, quit";

    // The screen goes to standard output; the engine's log (Debug, OpenURL, script exceptions) to standard error.
    internal static TextWriter screen;
    static GameObject touched;
    static string goneCheck;
    static AchievementPopup popup;
    static float popupTime;

    static int Main()
    {
        screen = Console.Out;
        Console.SetOut(Console.Error);
        Application.persistentDataPath = Env("GAME_DATA_DIR", null);
        WebSaveApi.ApiUrl = Env("SAVE_API_URL", WebSaveApi.ApiUrl);
        Start();
        Print();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            screen.WriteLine("> " + line);
            if (line == "quit")
            {
                break;
            }
            Do(line);
            if (EngineHost.QuitRequested)
            {
                screen.WriteLine("(the game quit)");
                break;
            }
            Print();
        }
        return 0;
    }

    // Sets up the engine's side and loads the first scene.
    internal static void Start()
    {
        Input.touchSupported = true;
        Input.multiTouchEnabled = true;
        EngineHost.SetLayerName(Scenes.PlayerLayer, "Player");
        EngineHost.SetScenes(Scenes.BuildList, Scenes.Build);
        EngineHost.LoadScene(Scenes.BuildList[0]);
        Run(Moment);
    }

    // Runs one command, then frames for a moment.
    internal static void Do(string line)
    {
        goneCheck = null;
        float seconds = Moment;
        try
        {
            seconds = Command(line);
        }
        catch (Exception e)
        {
            // As the engine does with a script's exception: log it, keep it and go on.
            EngineHost.Report(e);
        }
        Run(seconds);
        if (ConsoleBase.ClickedLabel != null)
        {
            Say("no button '" + ConsoleBase.ClickedLabel + "'");
            ConsoleBase.ClickedLabel = null;
        }
    }

    // Runs one command and answers how long to run frames after it.
    static float Command(string line)
    {
        string[] words = line.Split(' ', 2);
        string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
        string[] nums = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        DemoGameController ball = Object.FindObjectOfType<DemoGameController>();
        switch (words[0])
        {
            case "press":
                Press(arg);
                break;
            case "key" when arg == "escape":
                EngineHost.PressKey(KeyCode.Escape);
                break;
            case "tap":
            case "drag":
                Pointer(words[0] == "tap" ? arg : null, Number(nums, 0));
                break;
            case "throw":
                if (ball == null || !ball.Throw(new Vector2(Number(nums, 0), Number(nums, 1))))
                {
                    Say("no ball to throw now");
                }
                break;
            case "touch":
                Touch(ball, arg);
                break;
            case "wait":
                return Number(nums, 0);
            case "background":
            case "foreground":
                EngineHost.SetPaused(words[0] == "background");
                break;
            default:
                Say(Usage);
                break;
        }
        return Moment;
    }

    // A setting from the environment, or the fallback (for the data folder, null is the engine's default).
    static string Env(string name, string fallback)
    {
        string value = Environment.GetEnvironmentVariable(name);
        return string.IsNullOrEmpty(value) ? fallback : value;
    }

    static float Number(string[] nums, int i)
    {
        float f;
        return i < nums.Length && float.TryParse(nums[i], NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0;
    }

    static void Say(string message)
    {
        screen.WriteLine("  (" + message + ")");
    }

    static GameObject Find(string name)
    {
        GameObject o = GameObject.Find(name);
        if (o == null)
        {
            Say("nothing named '" + name + "'");
        }
        return o;
    }

    // The last active button with that label, so a prompt on top wins over the menu under it;
    // else a label of the SDK's OnGUI menu when one is on screen.
    static void Press(string label)
    {
        Button found = Object.FindObjectsOfType<Button>().LastOrDefault(b =>
            string.Equals(b.GetComponentInChildren<Text>().text, label, StringComparison.OrdinalIgnoreCase));
        if (found == null && Object.FindObjectOfType<ConsoleBase>() != null)
        {
            ConsoleBase.ClickedLabel = label;
        }
        else if (found == null || !found.Press())
        {
            Say(found == null ? "no button '" + label + "'" : "'" + label + "' is disabled");
        }
    }

    // A tap over the named object, or a drag by dy pixels upwards from the middle of the screen,
    // handed to the map view or the ball's pointer handlers as the scene's EventTrigger would.
    static void Pointer(string name, float dy)
    {
        Vector3 at = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        if (name != null)
        {
            GameObject o = Find(name);
            if (o == null)
            {
                return;
            }
            at = Camera.main.WorldToScreenPoint(o.transform.position);
        }
        Input.mousePosition = at;
        PointerEventData data = new PointerEventData(EventSystem.current);
        data.position = at;
        data.pressPosition = at;
        LevelView view = Object.FindObjectOfType<LevelView>();
        DemoGameController ball = Object.FindObjectOfType<DemoGameController>();
        if (view != null)
        {
            view.PointerDown(data);
            data.delta = new Vector2(0, dy);
            view.DragView(data);
            view.PointerUp(data);
        }
        else if (ball != null)
        {
            ball.PointerDown(data);
            data.position = new Vector2(at.x, at.y + dy);
            Input.mousePosition = data.position;
            ball.PointerUp(data);
        }
    }

    // The ball enters NAME's trigger or hits it; it leaves what it touched before.
    static void Touch(DemoGameController ball, string name)
    {
        GameObject o = ball != null ? Find(name) : null;
        if (o == null)
        {
            if (ball == null)
            {
                Say("no ball in this scene");
            }
            return;
        }
        if (touched != null && touched != o)
        {
            Contact(touched, false, ball);
        }
        touched = o;
        goneCheck = name;
        Contact(o, true, ball);
    }

    static void Contact(GameObject o, bool enter, DemoGameController ball)
    {
        CircleCollider2D ballCollider = ball.GetComponent<CircleCollider2D>();
        Collider2D c = o.GetComponent<Collider2D>();
        if (c != null && c.isTrigger)
        {
            o.SendMessage(enter ? "OnTriggerEnter2D" : "OnTriggerExit2D", ballCollider, SendMessageOptions.DontRequireReceiver);
            return;
        }
        // Seen from what is hit: the ball's collider and body, moving at minus the ball's velocity.
        Collision2D hit = new Collision2D();
        hit.collider = ballCollider;
        hit.rigidbody = ball.GetComponent<Rigidbody2D>();
        hit.otherCollider = c;
        hit.relativeVelocity = -hit.rigidbody.velocity;
        o.SendMessage(enter ? "OnCollisionEnter2D" : "OnCollisionExit2D", hit, SendMessageOptions.DontRequireReceiver);
    }

    // Frames for the given game time; while the game shows a throbber and no prompt (network or
    // file work) they go on in real time, for up to 15 s, so the work can finish.
    static void Run(float seconds)
    {
        System.Diagnostics.Stopwatch real = System.Diagnostics.Stopwatch.StartNew();
        for (float t = 0; !EngineHost.QuitRequested && (t < seconds - 0.001f || Busy() && real.Elapsed.TotalSeconds < 15); t += Frame)
        {
            EngineHost.Step(Frame);
            Animate();
            if (Busy())
            {
                Thread.Sleep(10);
            }
        }
    }

    static bool Busy()
    {
        GameController gc = GameController._instance;
        return gc != null && (gc.ThrobberOverlay.activeInHierarchy || gc.AsyncThrobberOverlay.activeInHierarchy)
            && Object.FindObjectOfType<PromptInfo>() == null;
    }

    // What the achievement popup's animation does in the game: it ends after a while and calls AchievementPopupDone.
    static void Animate()
    {
        AchievementPopup p = Object.FindObjectOfType<AchievementPopup>();
        if (p != popup)
        {
            popup = p;
            popupTime = 0;
        }
        else if (p != null && (popupTime += Frame) >= PopupSeconds)
        {
            popup = null;
            GameController._instance.AchievementPopupDone();
        }
    }

    internal static void Print()
    {
        screen.WriteLine("[" + Application.loadedLevelName + "]");
        if (goneCheck != null && (touched == null || !touched.activeInHierarchy))
        {
            screen.WriteLine("  (" + goneCheck + " is gone)");
        }
        LevelView view = Object.FindObjectOfType<LevelView>();
        GameObject ball = GameObject.FindGameObjectWithTag("Ball");
        if (view != null && ball != null)
        {
            screen.WriteLine(string.Format(CultureInfo.InvariantCulture, "  (map: view at y {0:0.0}, ball at y {1:0.0})", view.transform.position.y, ball.transform.position.y));
        }
        foreach (Transform t in Object.FindObjectsOfType<Transform>().Where(r => r.parent == null))
        {
            Walk(t);
        }
    }

    // Texts (UI and world) in hierarchy order; a button prints as [its texts], marked when disabled.
    static void Walk(Transform t)
    {
        GameObject o = t.gameObject;
        if (!o.activeInHierarchy)
        {
            return;
        }
        Button b = o.GetComponent<Button>();
        Text text = o.GetComponent<Text>();
        TextMesh mesh = o.GetComponent<TextMesh>();
        string s = text != null && text.color.a > 0 ? text.text : mesh != null ? mesh.text : null;
        if (b != null)
        {
            s = "[" + string.Join(" ", o.GetComponentsInChildren<Text>().Select(x => x.text).Where(x => !string.IsNullOrEmpty(x))) + "]"
                + (b.interactable ? string.Empty : " (disabled)");
        }
        foreach (string part in (s ?? string.Empty).Split('\n').Where(x => x.Trim().Length > 0))
        {
            screen.WriteLine("  " + part.TrimEnd('\r'));
        }
        if (b == null)
        {
            foreach (Transform child in t)
            {
                Walk(child);
            }
        }
    }
}
