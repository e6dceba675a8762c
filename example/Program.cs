// The example host: plays the engine's part for the game's scripts, turning commands on standard input into input and printing what the screen shows.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal static class Program
{
    const float Frame = 1f / 30;
    const float Moment = 2.5f;
    const float PopupSeconds = 3f;

    static GameObject touched;
    static bool touchedTrigger;
    static string goneCheck;
    static AchievementPopup popup;
    static float popupTime;

    // The screen goes to standard output; the engine's log (Debug, OpenURL, script exceptions) to standard error.
    static TextWriter screen;

    static int Main()
    {
        screen = Console.Out;
        Console.SetOut(Console.Error);
        string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
            Application.persistentDataPath = dir;
        }
        string api = Environment.GetEnvironmentVariable("SAVE_API_URL");
        if (!string.IsNullOrEmpty(api))
        {
            WebSaveApi.ApiUrl = api;
        }
        Input.touchSupported = true;
        Input.multiTouchEnabled = true;
        EngineHost.SetLayerName(Scenes.PlayerLayer, "Player");
        EngineHost.SetScenes(Scenes.BuildList, Scenes.Build);
        EngineHost.LoadScene(Scenes.BuildList[0]);
        Run(Moment);
        Print();

        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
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
            goneCheck = null;
            float seconds = Moment;
            try
            {
                seconds = Command(line);
            }
            catch (Exception e)
            {
                // As the engine does with a script's exception: log it and go on.
                Debug.LogException(e);
            }
            Run(seconds);
            Print();
        }
        return 0;
    }

    // Runs one command and answers how long to run frames after it.
    static float Command(string line)
    {
        string[] words = line.Split(' ', 2);
        string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
        string[] nums = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "press":
                Press(arg);
                break;
            case "key":
                if (arg == "escape")
                {
                    EngineHost.PressKey(KeyCode.Escape);
                }
                else
                {
                    Say("only 'key escape' is known");
                }
                break;
            case "tap":
                Pointer(arg, 0);
                break;
            case "drag":
                Pointer(null, Number(nums, 0));
                break;
            case "throw":
                DemoGameController ball = UnityEngine.Object.FindObjectOfType<DemoGameController>();
                if (ball == null)
                {
                    Say("no ball in this scene");
                }
                else if (!ball.Throw(new Vector2(Number(nums, 0), Number(nums, 1))))
                {
                    Say("the ball can't be thrown now");
                }
                break;
            case "touch":
                Touch(arg);
                break;
            case "wait":
                return Number(nums, 0);
            case "background":
                EngineHost.SetPaused(true);
                break;
            case "foreground":
                EngineHost.SetPaused(false);
                break;
            default:
                Say("commands: press LABEL, key escape, tap NAME, drag DY, throw VX VY, touch NAME, wait SECONDS, background, foreground, quit");
                break;
        }
        return Moment;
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

    // The last active button with that label, so a prompt on top wins over the menu under it.
    static void Press(string label)
    {
        Button found = UnityEngine.Object.FindObjectsOfType<Button>()
            .LastOrDefault(b => string.Equals(ButtonLabel(b), label, StringComparison.OrdinalIgnoreCase));
        if (found == null)
        {
            Say("no button '" + label + "'");
        }
        else if (!found.Press())
        {
            Say("'" + label + "' is disabled");
        }
    }

    static string ButtonLabel(Button b)
    {
        Text t = b.GetComponentInChildren<Text>();
        return t != null ? t.text : b.name;
    }

    // A tap (name given) or a vertical drag by dy pixels, delivered as the scene's EventTrigger would.
    static void Pointer(string name, float dy)
    {
        Vector3 at = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        if (name != null)
        {
            GameObject o = GameObject.Find(name);
            if (o == null)
            {
                Say("nothing named '" + name + "'");
                return;
            }
            at = Camera.main.WorldToScreenPoint(o.transform.position);
        }
        Input.mousePosition = at;
        PointerEventData data = new PointerEventData(EventSystem.current);
        data.position = at;
        data.pressPosition = at;
        LevelView view = UnityEngine.Object.FindObjectOfType<LevelView>();
        DemoGameController ball = UnityEngine.Object.FindObjectOfType<DemoGameController>();
        if (view != null)
        {
            view.PointerDown(data);
            if (dy != 0)
            {
                data.delta = new Vector2(0, dy);
                view.DragView(data);
            }
            view.PointerUp(data);
        }
        else if (ball != null)
        {
            ball.PointerDown(data);
            ball.PointerUp(data);
        }
        else
        {
            Say("nothing takes pointer input here");
        }
    }

    // The ball enters NAME's trigger or hits it; it leaves what it touched before.
    static void Touch(string name)
    {
        DemoGameController ball = UnityEngine.Object.FindObjectOfType<DemoGameController>();
        GameObject o = GameObject.Find(name);
        if (ball == null || o == null)
        {
            Say(ball == null ? "no ball in this scene" : "nothing named '" + name + "'");
            return;
        }
        CircleCollider2D ballCollider = ball.GetComponent<CircleCollider2D>();
        Rigidbody2D body = ball.GetComponent<Rigidbody2D>();
        if (touched != null && touched != o)
        {
            Contact(touched, touchedTrigger, false, ballCollider, body);
        }
        Collider2D c = o.GetComponent<Collider2D>();
        touched = o;
        touchedTrigger = c != null && c.isTrigger;
        goneCheck = name;
        Contact(o, touchedTrigger, true, ballCollider, body);
    }

    static void Contact(GameObject o, bool trigger, bool enter, CircleCollider2D ballCollider, Rigidbody2D body)
    {
        if (trigger)
        {
            o.SendMessage(enter ? "OnTriggerEnter2D" : "OnTriggerExit2D", ballCollider, SendMessageOptions.DontRequireReceiver);
            return;
        }
        // Seen from what is hit: the ball's collider and body, moving at minus the ball's velocity.
        Collision2D hit = new Collision2D();
        hit.collider = ballCollider;
        hit.rigidbody = body;
        hit.otherCollider = o.GetComponent<Collider2D>();
        hit.relativeVelocity = -body.velocity;
        o.SendMessage(enter ? "OnCollisionEnter2D" : "OnCollisionExit2D", hit, SendMessageOptions.DontRequireReceiver);
    }

    static void Run(float seconds)
    {
        for (float t = 0; t < seconds - 0.001f && !EngineHost.QuitRequested; t += Frame)
        {
            EngineHost.Step(Frame);
            Animate();
        }
    }

    // What the achievement popup's animation does in the game: it ends after a while and calls AchievementPopupDone.
    static void Animate()
    {
        AchievementPopup p = UnityEngine.Object.FindObjectOfType<AchievementPopup>();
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

    static void Print()
    {
        screen.WriteLine("[" + Application.loadedLevelName + "]");
        if (goneCheck != null && (touched == null || !touched.activeInHierarchy))
        {
            screen.WriteLine("  (" + goneCheck + " is gone)");
        }
        LevelView view = UnityEngine.Object.FindObjectOfType<LevelView>();
        GameObject ball = GameObject.FindGameObjectWithTag("Ball");
        if (view != null && ball != null)
        {
            screen.WriteLine(string.Format(CultureInfo.InvariantCulture, "  (map: view at y {0:0.0}, ball at y {1:0.0})", view.transform.position.y, ball.transform.position.y));
        }
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            if (t.parent == null)
            {
                Walk(t);
            }
        }
    }

    // Texts in hierarchy order; a button prints as [its texts], disabled ones marked.
    static void Walk(Transform t)
    {
        GameObject o = t.gameObject;
        if (!o.activeInHierarchy)
        {
            return;
        }
        Button b = o.GetComponent<Button>();
        if (b != null)
        {
            string label = string.Join(" ", o.GetComponentsInChildren<Text>().Select(x => x.text).Where(s => !string.IsNullOrEmpty(s)));
            screen.WriteLine("  [" + label + "]" + (b.interactable ? string.Empty : " (disabled)"));
            return;
        }
        Text text = o.GetComponent<Text>();
        TextMesh mesh = o.GetComponent<TextMesh>();
        string s = text != null && text.color.a > 0 ? text.text : mesh != null ? mesh.text : null;
        if (!string.IsNullOrEmpty(s))
        {
            foreach (string part in s.Split('\n'))
            {
                screen.WriteLine("  " + part.TrimEnd('\r'));
            }
        }
        foreach (Transform child in t)
        {
            Walk(child);
        }
    }
}
