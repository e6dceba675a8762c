// The example host's scene builder: fills each scene by name with the objects and wiring the game's inspector would give (art left blank).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Program.Start passes Build to EngineHost.SetScenes together with BuildList, and loads the first
/// name in that list.
/// </summary>
internal static class Scenes
{
    /// <summary>
    /// Order matters here. Program.Start loads index 0 first, and LevelMenu takes its waypoint
    /// names from indices 2 to 4, so waypoint 0 is W0L1.
    /// </summary>
    public static readonly string[] BuildList = { "MainMenu", "LevelMenu", "W0L1", "W0L2", "W0L3" };
    /// <summary>
    /// Program names this layer "Player", and the level's detectors use the mask 1 &lt;&lt; 8,
    /// which is 256, so only objects on this layer match.
    /// </summary>
    public const int PlayerLayer = 8;

    // Roots are built inactive and switched on at the end, so Awake sees fields already wired, as after loading.
    static readonly List<GameObject> roots = new List<GameObject>();
    /// <summary>
    /// Parent of the prompt, popup, video ad and achievement entry templates. It is never added to
    /// roots, so it stays inactive and the templates stay inactive in the hierarchy.
    /// </summary>
    static GameObject prefabs;
    // The achievement class art (silver, gold, rainbow), blank.
    static readonly Sprite[] classSprites = { new Sprite(), new Sprite(), new Sprite() };
    // Project assets: every scene's GameController gets the same pair, sized once a run.
    static readonly RenderTexture colorTexture = new RenderTexture(256, 256, 0), lightTexture = new RenderTexture(256, 256, 0);

    /// <summary>
    /// Each call starts with an empty roots list and a new inactive Prefabs object; objects left
    /// from the previous scene are not touched here.
    /// </summary>
    public static void Build(string scene)
    {
        roots.Clear();
        prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        // Every scene creates the camera first, then GameController, then MusicManager. Roots are
        // activated in the order they were added, so these three wake before the scene's own
        // objects.
        Camera cam = Root("Main Camera", "MainCamera").AddComponent<Camera>();
        // At z -10 the camera sits in front of the z 0 plane where every Thing is placed.
        cam.transform.position = new Vector3(0, 0, -10);
        GameController gc = Controller(cam);
        Music();
        // MainMenu and LevelMenu each get their own fill. Any other name, such as W0L2, gets the
        // shared Level layout, so all three levels are built as the same map.
        Action<GameController, Camera> fill = scene == "MainMenu" ? MainMenu : scene == "LevelMenu" ? LevelMenu : Level;
        fill(gc, cam);
        foreach (GameObject root in roots)
        {
            root.SetActive(true);
        }
    }

    /// <summary>
    /// The tag matters for lookups: GameController is the tag the fader's callback names, and Ball
    /// is the tag Program.Print looks for on the map.
    /// </summary>
    static GameObject Root(string name, string tag = "Untagged")
    {
        GameObject o = new GameObject(name);
        o.SetActive(false);
        o.tag = tag;
        roots.Add(o);
        return o;
    }

    // A level object at (x, y) with a circle collider, a trigger or solid.
    static GameObject Thing(string name, float x, float y, bool trigger)
    {
        // The object is still inactive here, so the trigger flag is set before any script on it
        // wakes.
        GameObject o = Root(name);
        o.transform.position = new Vector3(x, y, 0);
        o.AddComponent<CircleCollider2D>().isTrigger = trigger;
        return o;
    }

    /// <summary>
    /// With ui set, the object is made with a RectTransform, as UI components expect. SetParent
    /// with false keeps local values, and localPosition is the offset from the parent; for example
    /// Star1 sits 0.4 left of and 0.7 below its waypoint.
    /// </summary>
    static GameObject Child(GameObject parent, string name, float x = 0, float y = 0, bool ui = false)
    {
        GameObject o = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        o.transform.SetParent(parent.transform, false);
        o.transform.localPosition = new Vector3(x, y, 0);
        return o;
    }

    static T Add<T>(GameObject parent, string name, float x = 0, float y = 0) where T : Component
    {
        return Child(parent, name, x, y).AddComponent<T>();
    }

    /// <summary>
    /// The object is named by name and shows text. GameObject.Find sees the name, while Program's
    /// printout and button presses see the text.
    /// </summary>
    static Text Label(GameObject parent, string name, string text)
    {
        Text t = Child(parent, name, ui: true).AddComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// The button object is named after its label, and its first Text child holds the label. That
    /// text is what Program.Press matches, case-insensitively, and what Walk prints inside
    /// brackets. Any Text added under the button later also joins the bracketed printout.
    /// </summary>
    static Button Btn(GameObject parent, string label, UnityAction onClick)
    {
        Button b = Child(parent, label, ui: true).AddComponent<Button>();
        Label(b.gameObject, "Text", label);
        b.onClick.AddListener(onClick);
        return b;
    }

    // A menu or overlay: hidden until GameController pushes it, with an optional title.
    static GameObject Panel(GameObject parent, string name, string title = null, bool active = false)
    {
        GameObject o = Child(parent, name, ui: true);
        // Panels default to inactive. The HUD passes true because NormalOverlay is the panel
        // showing from the start.
        o.SetActive(active);
        if (title != null)
        {
            Label(o, "Title", title);
        }
        return o;
    }

    static GameObject Sprite(GameObject parent, string name, float x = 0, float y = 0)
    {
        GameObject o = Child(parent, name, x, y);
        o.AddComponent<SpriteRenderer>().sprite = new Sprite();
        return o;
    }

    static GameController Controller(Camera cam)
    {
        // The GameController tag is what the fader's CallMethodOnObjectByName searches for.
        GameObject root = Root("GameController", "GameController");
        GameController gc = root.AddComponent<GameController>();
        gc.MainCamera = cam;
        gc.ColorTexture = colorTexture;
        gc.LightTexture = lightTexture;
        // This gives Program.Pointer an EventSystem.current to build its PointerEventData from.
        Child(root, "EventSystem").AddComponent<EventSystem>();
        root.AddComponent<Canvas>();
        Label(root, "Loading", "Loading").gameObject.AddComponent<LoadingFader>();
        gc.loadingStatusMessage = Label(root, "Status", "");

        // The fade-out's end calls ProceedToNextScene, as the fader's animation state does in the game.
        gc.fader = Add<Animator>(root, "Fader");
        gc.fader.AddBehaviour("BeginFadeOut", new CallMethodOnObjectByName { ObjectTag = "GameController", ComponentTypeName = "GameController", MethodName = "ProceedToNextScene" });

        gc.NormalOverlay = Panel(root, "HUD", null, true);
        // Program.Busy watches this overlay and the Saving one. While either is active and no
        // PromptInfo is found, Run keeps stepping frames in real time.
        gc.ThrobberOverlay = Panel(root, "Throbber");
        Label(gc.ThrobberOverlay, "Text", "Please wait").gameObject.AddComponent<LoadingDots>();
        Child(gc.ThrobberOverlay, "Spinner", ui: true).AddComponent<RotateOverTime>();
        gc.AsyncThrobberOverlay = Panel(root, "Saving");
        Label(gc.AsyncThrobberOverlay, "Text", "Saving").gameObject.AddComponent<LoadingDots>();

        GameObject prompt = Child(prefabs, "Prompt", ui: true);
        PromptInfo info = prompt.AddComponent<PromptInfo>();
        info.message = Label(prompt, "Message", "");
        // The true argument is needed because the template sits under the inactive Prefabs object;
        // without it, the lookup skips inactive objects and finds no Text.
        info.positiveText = Btn(prompt, "Positive", info.PositiveClick).GetComponentInChildren<Text>(true);
        info.negativeText = Btn(prompt, "Negative", info.NegativeClick).GetComponentInChildren<Text>(true);
        info.cancelText = Btn(prompt, "Cancel", info.CancelClick).GetComponentInChildren<Text>(true);
        // Each text's parent is the button Btn made, so positive, negative and cancel refer to the
        // button objects themselves.
        info.positive = info.positiveText.transform.parent.gameObject;
        info.negative = info.negativeText.transform.parent.gameObject;
        info.cancel = info.cancelText.transform.parent.gameObject;
        gc.PromptPrefab = prompt;

        // Program.Animate counts three seconds once a copy of this popup appears, then calls
        // AchievementPopupDone in place of the animation's end.
        GameObject popup = Child(prefabs, "AchievementPopup", ui: true);
        AchievementPopup ap = popup.AddComponent<AchievementPopup>();
        Label(popup, "Caption", "Achievement unlocked:");
        ap.text = Label(popup, "Name", "");
        ap.image = Child(popup, "Image", ui: true).AddComponent<Image>();
        ap.particles = popup.AddComponent<ParticleSystem>();
        // The popup and each achievement entry share the same three blank class sprites, in the
        // order silver, gold, rainbow.
        ap.imageSilver = classSprites[0];
        ap.imageGold = classSprites[1];
        ap.imageRainbow = classSprites[2];
        gc.CurrentAchievementPrefab = popup;

        GameObject ad = Child(prefabs, "VideoAdPopup", ui: true);
        ad.AddComponent<ShowVideoAdPopup>();
        Label(ad, "Text", "Video ad");
        gc.VideoAdPopupPrefab = ad;
        return gc;
    }

    // Built in every scene as in the game; MusicManager.Awake keeps the first one and destroys the rest.
    static void Music()
    {
        GameObject root = Root("MusicManager");
        root.AddComponent<AudioSource>();
        MusicManager mm = root.AddComponent<MusicManager>();
        string[] titles = { "Dawn", "Glow", "Drift", "Ember" };
        // The array is sized from titles, so each added title adds a track.
        mm.tracks = new MusicManager.MusicTrack[titles.Length];
        for (int i = 0; i < titles.Length; i++)
        {
            // The clip's second argument grows by 15 per track: 60 for Dawn and 105 for Ember. The
            // credits read "Blank track 1" through "Blank track 4".
            mm.tracks[i] = new MusicManager.MusicTrack { title = titles[i], track = new AudioClip(titles[i], 60 + 15 * i), credits = new TextAsset("Blank track " + (i + 1)) };
        }
    }

    static void MainMenu(GameController gc, Camera cam)
    {
        // Main menu buttons go straight onto the HUD panel, which is active from the start.
        GameObject menu = gc.NormalOverlay;
        Label(menu, "Title", "Main Menu");
        menu.AddComponent<QuitGame>();
        Btn(menu, "Play", gc.FadeToStart);
        Btn(menu, "Achievements", gc.PushAchievementsMenu);
        Btn(menu, "Google", gc.LoginWithGoogle);
        Btn(menu, "Facebook", gc.LoginWithFacebook);
        // MusicManager's Toggle is internal to the game's assembly; its public Play and Stop are what buttons reach.
        Btn(menu, "Music On", () => MusicManager._instance.Play());
        Btn(menu, "Music Off", () => MusicManager._instance.Stop());
        Btn(menu, "Rate", gc.AskForGameReview).gameObject.AddComponent<OnlyInSomePlatforms>();
        LaunchWebsite site = menu.AddComponent<LaunchWebsite>();
        site.URL = "https://www.example.com/";
        Btn(menu, "Website", site.LaunchUrl);
        Btn(menu, "Quit", gc.ExitGame);
        // The SDK's example menu, drawn with OnGUI; its buttons are reached by label (ConsoleBase.ClickedLabel).
        menu.AddComponent(Type.GetType("Facebook.Unity.Example.AppLinks, Assembly-CSharp"));
        Label(gc.gameObject, "Music", "").gameObject.AddComponent<MusicDisplay>();

        // This panel hangs under the controller rather than the HUD and stays hidden until pushed;
        // its Back button pops it.
        GameObject list = Panel(gc.gameObject, "Achievements", "Achievements");
        gc.AchievementsOverlay = list;
        BuildAchievementList build = list.AddComponent<BuildAchievementList>();
        GameObject scroll = Child(list, "Scroll", ui: true);
        scroll.AddComponent<ScrollRect>();
        // Entries made from the template below go under Content, and each entry is 600 by 100.
        build.ContentParent = (RectTransform)Child(scroll, "Content", ui: true).transform;
        Btn(list, "Back", gc.PopMenu);
        Btn(list, "Google Play", gc.ShowAchievementUI);

        GameObject entry = Child(prefabs, "Entry", ui: true);
        ((RectTransform)entry.transform).sizeDelta = new Vector2(600, 100);
        AchievementEntry ae = entry.AddComponent<AchievementEntry>();
        ae.image = Child(entry, "Image", ui: true).AddComponent<Image>();
        ae.text1 = Label(entry, "Title", "");
        ae.text2 = Label(entry, "Description", "");
        ae.text3 = Label(entry, "Date", "");
        ae.imageSilver = classSprites[0];
        ae.imageGold = classSprites[1];
        ae.imageRainbow = classSprites[2];
        build.AchievementPrefab = entry;
    }

    static void LevelMenu(GameController gc, Camera cam)
    {
        // The map view rides on the camera and is limited to y 0 through 8. That range spans the
        // waypoints: W0L1 at y 0, W0L2 at y 4 and W0L3 at y 8.
        LevelView view = cam.gameObject.AddComponent<LevelView>();
        view.MinY = 0;
        view.MaxY = 8;
        GameObject levels = Root("Levels");
        view.LevelsParent = levels;
        LevelManager lm = levels.AddComponent<LevelManager>();
        // Stars needed per waypoint, in order: W0L1 needs 0, W0L2 needs 1 and W0L3 needs 4.
        int[] unlock = { 0, 1, 4 };
        lm.LevelWaypoints = new LevelInfo[unlock.Length];
        for (int i = 0; i < unlock.Length; i++)
        {
            // Waypoint i takes its name and its y from its index. For example, i = 1 gives W0L2 at
            // (1.5, 4), while the others stay at x 0. The name also lets "tap W0L2" find the
            // waypoint.
            GameObject wp = Child(levels, BuildList[i + 2], i == 1 ? 1.5f : 0, 4 * i);
            LevelInfo li = wp.AddComponent<LevelInfo>();
            // The scene to load is the object's own name, so renaming a waypoint changes the scene
            // it opens.
            li.SceneName = wp.name;
            li.UnlockStars = unlock[i];
            wp.AddComponent<CircleCollider2D>().radius = 0.6f;
            SelectOnClick sel = wp.AddComponent<SelectOnClick>();
            sel.light = Sprite(wp, "Light");
            sel.light2 = Sprite(wp, "Light2");
            sel.darkness = Sprite(wp, "Darkness");
            sel.locked = Sprite(wp, "Lock");
            sel.unlockStars = Add<TextMesh>(sel.locked, "Stars");
            sel.Star1 = Sprite(wp, "Star1", -0.4f, -0.7f);
            sel.Star2 = Sprite(wp, "Star2", 0, -0.8f);
            sel.Star3 = Sprite(wp, "Star3", 0.4f, -0.7f);
            sel.StarGold = Sprite(wp, "StarGold", 0, -0.8f);
            // This reads the renderer of the Light sprite assigned above, so it has to come after
            // sel.light is set.
            sel.WhiteLight = sel.light.GetComponent<SpriteRenderer>();
            sel.WhiteParticles = wp.AddComponent<ParticleSystem>();
            sel.Dark = new Color(0.2f, 0.2f, 0.2f, 1);
            sel.White = Color.white;
            sel.Golden = new Color(1, 0.8f, 0.2f, 1);
            sel.ParticleGolden = sel.Golden;
            lm.LevelWaypoints[i] = li;
        }
        // Program.Print prints the map line only when it finds both a LevelView and an object
        // tagged Ball, and this scene is the only one that builds both.
        GameObject ball = Root("MapBall", "Ball");
        ball.AddComponent<Follow2DY>();

        GameObject hud = gc.NormalOverlay;
        ReturnTo back = hud.AddComponent<ReturnTo>();
        back.ReturnScene = "MainMenu";
        Label(hud, "Number", "").gameObject.AddComponent<LevelNumberDisplay>();
        Label(hud, "Name", "").gameObject.AddComponent<LevelNameDisplay>();
        Btn(hud, "Play", lm.PlaySelectedLevel);
        // Back plays the fader's state whose entry loads the main menu; Escape goes through ReturnTo.
        StartFadeOut fade = hud.AddComponent<StartFadeOut>();
        fade.animator = gc.fader;
        fade.animationName = "BackToMainMenu";
        // The LoadNewLevel behaviour is hooked to the same state name StartFadeOut plays, so the
        // Back button's fade ends by loading MainMenu.
        gc.fader.AddBehaviour(fade.animationName, new LoadNewLevel { SceneToLoad = "MainMenu" });
        Btn(hud, "Back", fade.FadeOut);
    }

    static void Level(GameController gc, Camera cam)
    {
        gc.isGameLevel = true;
        // The three star thresholds, in rising order.
        gc.FirstStarScore = 100;
        gc.SecondStarScore = 300;
        gc.ThirdStarScore = 1000;
        cam.gameObject.AddComponent<OutputMode>().lightSource = gc.LightTexture;

        GameObject title = Root("Title");
        LevelTitleDisplay ltd = title.AddComponent<LevelTitleDisplay>();
        ltd.sceneName = Add<TextMesh>(title, "Number", 0, 1);
        ltd.levelName = Add<TextMesh>(title, "Name");

        // The level's ball is untagged, unlike MapBall. Program reaches it through its
        // DemoGameController for the throw and touch commands.
        GameObject ball = Root("Ball");
        // Being on PlayerLayer is what the secret's and the gate's detectLayers masks test.
        ball.layer = PlayerLayer;
        ball.AddComponent<Rigidbody2D>();
        ball.AddComponent<CircleCollider2D>().radius = 0.25f;
        ball.AddComponent<DemoGameController>();
        Sprite(ball, "Image");

        // The secret trigger and SecretLight both sit at (3, 1.5), and the piece's SecretCover
        // points back at this RevealSecret.
        GameObject secret = Thing("Secret", 3, 1.5f, true);
        secret.AddComponent<SpriteRenderer>().sharedMaterial = new Material();
        RevealSecret cover = secret.AddComponent<RevealSecret>();
        cover.detectLayers = 1 << PlayerLayer;

        GameObject gate = Thing("Gate", -3, 5, true);
        ReverseSecret reverse = gate.AddComponent<ReverseSecret>();
        reverse.targetMaterials = gate.AddComponent<SpriteRenderer>();
        reverse.targetMaterials.sharedMaterial = new Material();
        reverse.detectLayers = 1 << PlayerLayer;

        Piece("Light1", 1.5f, 1);
        Piece("Light2", -1.5f, 2);
        Piece("Light3", 0, 3);
        Piece("SecretLight", 3, 1.5f).SecretCover = cover;
        PieceOfLight gold = Piece("GoldStar", -2, 4);
        gold.isGoldStar = true;
        gold.disabledColor = new Color(0.5f, 0.5f, 0.5f, 1);
        PieceOfLight end = Piece("EndStar", 0, 6);
        end.isEndStar = true;
        end.EndPieceDarkness = Add<ParticleSystem>(end.gameObject, "Darkness");
        end.EndPieceLight = Add<ParticleSystem>(end.gameObject, "Glow");
        // The Glow child of the end star gets a LookAt whose Target is the ball.
        end.EndPieceLight.gameObject.AddComponent<LookAt>().Target = ball.transform;

        // This is the only Thing given an Animator. Its bounceForce points straight down, and it
        // sits at y 8, above the end star at y 6.
        GameObject bumper = Thing("Bumper", 0, 8, false);
        bumper.AddComponent<Animator>();
        Bouncy bouncy = bumper.AddComponent<Bouncy>();
        bouncy.angleOffset = -90;
        bouncy.bounceForce = new Vector2(0, -10);

        Thing("Wall", -3, 2, false).AddComponent<Breakable>().breakForce = 4;

        GameObject mob = Thing("Mob", 3, 5, false);
        mob.AddComponent<EntityController>();
        mob.AddComponent<ThreatInfo>().recoveryTime = 1;
        for (int i = 0; i < 2; i++)
        {
            // i - 0.5 places the two parts at local x -0.5 and 0.5 under the mob at (3, 5); each
            // part has a collider of radius 0.2.
            MobPart part = Add<MobPart>(mob, "Part" + (i + 1), i - 0.5f, 0);
            part.maxSpeed = 2;
            part.maxRotateSpeed = 90;
            part.gameObject.AddComponent<CircleCollider2D>().radius = 0.2f;
        }

        GameObject ground = Root("Ground");
        ground.transform.position = new Vector3(0, -2, 0);
        ground.AddComponent<MeshFilter>();
        ground.AddComponent<MeshRenderer>().sharedMaterial = new Material();
        // The PolygonCollider2D is added before PolygonTerrain, whose AutoExportToCollider is
        // switched on. The four vertices trace a 12 by 2 rectangle: x from -6 to 6, local y from 0
        // down to -2. Its top edge therefore lies at world y -2.
        ground.AddComponent<PolygonCollider2D>();
        ground.AddComponent<SlideEffect>().Acceleration = 1;
        PolygonTerrain terrain = ground.AddComponent<PolygonTerrain>();
        terrain.AutoExportToCollider = true;
        foreach (Vector2 v in new[] { new Vector2(-6, 0), new Vector2(6, 0), new Vector2(6, -2), new Vector2(-6, -2) })
        {
            terrain.Polygon.AppendVertex(v);
        }

        // The kill zone sits below the ground at y -5. Any trigger entry there pushes the lose
        // menu, because the listener ignores which collider came in.
        Thing("KillZone", 0, -5, true).AddComponent<TriggerEvents>().onTriggerEnter2D.AddListener(c => gc.PushLoseMenu());

        GameObject hud = gc.NormalOverlay;
        hud.AddComponent<ReturnToMenu>();
        Label(hud, "Light", "").gameObject.AddComponent<ScoreLabel>();
        Label(hud, "Hint", "Drag to throw").gameObject.AddComponent<TouchDependant>();
        Undo(hud, gc, false);
        Btn(hud, "Pause", gc.PushPauseMenu);

        // Paused, Win and Lose hang under the controller and stay hidden until pushed.
        gc.PausedOverlay = Panel(gc.gameObject, "Paused", "Paused");
        Btn(gc.PausedOverlay, "Resume", gc.PopMenu);
        Undo(gc.PausedOverlay, gc, true);
        Btn(gc.PausedOverlay, "Restart", gc.FadeToRestart);
        Btn(gc.PausedOverlay, "Levels", gc.FadeToMenu);
        Label(gc.PausedOverlay, "Music", "").gameObject.AddComponent<MusicDisplay>();

        gc.WinOverlay = Panel(gc.gameObject, "Win", "Level complete!");
        // With win set, the label prints stars and score instead of the HUD's light count.
        Label(gc.WinOverlay, "Stars", "").gameObject.AddComponent<ScoreLabel>().win = true;
        gc.WinOverlay.AddComponent<ParticleSystem>();
        gc.WinOverlay.AddComponent<UnscaledTimeParticle>();
        Btn(gc.WinOverlay, "Next", gc.FadeToMenuNext);
        Btn(gc.WinOverlay, "Restart", gc.FadeToRestart);
        Btn(gc.WinOverlay, "Levels", gc.FadeToMenu);

        gc.LoseOverlay = Panel(gc.gameObject, "Lose", "Lost in the dark");
        Undo(gc.LoseOverlay, gc, true);
        Btn(gc.LoseOverlay, "Restart", gc.FadeToRestart);
        Btn(gc.LoseOverlay, "Levels", gc.FadeToMenu);
    }

    static PieceOfLight Piece(string name, float x, float y)
    {
        // Every piece is a trigger at its point, with acceleration 30, one Halo light and an Image
        // renderer.
        GameObject o = Thing(name, x, y, true);
        PieceOfLight p = o.AddComponent<PieceOfLight>();
        p.acceleration = 30;
        p.Lights = new[] { Sprite(o, "Halo") };
        p.Image = Sprite(o, "Image").GetComponent<SpriteRenderer>();
        return p;
    }

    // The undo button with its charge count (short form in the HUD, long form in the menus).
    static void Undo(GameObject parent, GameController gc, bool long_)
    {
        // In the HUD (long_ false), the count label sits inside the button, so the printout shows
        // it within the brackets. In the menus, it is a sibling Text after the button. Press still
        // matches "Undo" because the first Text under the button is the label Btn added.
        Button b = Btn(parent, "Undo", gc.PerformUndo);
        CanUndo cu = b.gameObject.AddComponent<CanUndo>();
        cu.undoButton = b;
        cu.chargesAvilable = long_ ? Label(parent, "Charges", "") : null;
        cu.shortCharges = long_ ? null : Label(b.gameObject, "Charges", "");
    }
}

// The host's stand-in for the art that shows collected light and the win screen's stars.
public sealed class ScoreLabel : MonoBehaviour
{
    /// <summary>
    /// Only the win screen's label sets this; the HUD label leaves it false.
    /// </summary>
    public bool win;

    void Update()
    {
        // The controller is read live every frame, so the label needs GameController._instance to
        // exist and a Text on the same object. A win line reads, for example, "Stars: 2 of 3, gold
        // star, score 350".
        GameController gc = GameController._instance;
        GetComponent<Text>().text = win
            ? string.Format("Stars: {0} of 3{1}, score {2}", gc.StarCount, gc.GoldStar ? ", gold star" : "", gc.Score)
            : string.Format("Light: {0}", gc.Score);
    }
}
