/*
 * Tests the start sequence, translation files, small scene helper components and the app link
 * menu. Start shows the social choice. With Google chosen, Play Games signs in first; Facebook
 * initialization and the save load wait for it, and StartPlaying is sent only after the save is
 * loaded, as Listener counts. The language file, Input.multiTouchEnabled, ConsoleBase.ClickedLabel
 * and Constants.IsMobile are put back in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using Facebook.Unity;
using Facebook.Unity.Example;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartupTests : GameTest
{
    /// <summary>
    /// Counts StartPlaying; the method is private, so it is reached only by name.
    /// </summary>
    class Listener : MonoBehaviour
    {
        public int started;

        void StartPlaying()
        {
            started++;
        }
    }

    [Fact]
    public void FirstRunAsksTheSocialChoiceThenLoadsTheSaveAndStartsPlaying()
    {
        string screen = Start();
        Assert.Contains("[Play Offline]", screen);
        // Added after Start, so a count of 0 shows that StartPlaying is not sent while the choice
        // is open.
        Listener listener = new GameObject("Listener").AddComponent<Listener>();
        Assert.Equal(0, listener.started);

        screen = Do("press Play Offline");

        Assert.Equal(1, listener.started);
        Assert.Equal(0, Settings.SocialApiChoice);
        Assert.NotNull(Save);
        Assert.False(Game.IsPaused);
        Assert.Contains("[Play]", screen);
    }

    [Fact]
    public void FailedPlayGamesSignInOffersTryAgainThenGoesOnToFacebookAndTheSave()
    {
        Start();
        Listener listener = new GameObject("Listener").AddComponent<Listener>();
        PlayGamesPlatform.FailNextLogin = true;

        string screen = Do("press Connect with Google");

        Assert.Contains("Automatic connection to Google Play failed", screen);
        Assert.Contains("[Try Again]", screen);
        Assert.Contains("[Cancel]", screen);
        // Play Games comes first: Facebook and the save wait for it.
        Assert.False(FB.IsInitialized);
        Assert.Null(Data.SaveDataCached);

        // Try Again succeeds and the chain resumes: Facebook initializes but stays offline, the
        // save loads, and play starts once.
        screen = Do("press Try Again");

        Assert.Equal(GameController.SocialApiState.Online, Data.playGamesState);
        Assert.True(FB.IsInitialized);
        Assert.Equal(GameController.SocialApiState.Offline, Data.facebookState);
        Assert.NotNull(Data.SaveDataCached);
        Assert.Equal(1, listener.started);
        Assert.Equal(1, Settings.SocialApiChoice);
        Assert.False(Game.IsPaused);
        Assert.Contains("[Play]", screen);
    }

    [Fact]
    public void FailedFacebookSignInOffersTryAgain()
    {
        Start();
        // This result fails the next Facebook sign-in; the retry then succeeds.
        FB.NextLoginResult = "network down";

        string screen = Do("press Connect with Facebook");

        Assert.Contains("Automatic connection to Facebook failed", screen);
        Assert.Null(Data.SaveDataCached);

        screen = Do("press Try Again");

        Assert.Equal(GameController.SocialApiState.Online, Data.facebookState);
        Assert.Equal(2, Settings.SocialApiChoice);
        Assert.NotNull(Data.SaveDataCached);
        Assert.Contains("[Play]", screen);
    }

    [Fact]
    public void SystemLanguageFileOverridesTheEnglishBase()
    {
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Lang", "French.txt");
        // Four lines: a '#' comment, a line ending in CRLF, and the same key twice, whose values
        // are expected to be joined with a newline.
        File.WriteAllText(file, "#social.choice.cancel=Hidden\nsocial.choice.gp=Avec Google\r\nlevel.W0L1=Premier\nlevel.W0L1=Lancer\n");
        try
        {
            Application.systemLanguage = SystemLanguage.French;
            string screen = Start();

            Assert.Contains("[Avec Google]", screen);
            Assert.Contains("[Play Offline]", screen); // the '#' line is skipped
            // Keys missing from the file fall back to the English base, and unknown keys return
            // the given default.
            Assert.Equal("Premier" + Environment.NewLine + "Lancer", GameController.GetTranslatedString("level.W0L1", "?"));
            Assert.Equal("Two Paths", GameController.GetTranslatedString("level.W0L2", "?"));
            Assert.Equal("default", GameController.GetTranslatedString("no.such.key", "default"));
        }
        finally
        {
            // Deleted so later tests see only the English base.
            File.Delete(file);
        }
    }

    [Fact]
    public void SmallHelpersDoWhatTheirCodeSays()
    {
        Start();
        GameObject loading = Game.transform.Find("Loading").gameObject;
        Assert.True(loading.activeSelf);
        Do("press Play Offline");
        Assert.False(loading.activeSelf); // LoadingFader hides on StartPlaying
        Assert.Contains("[Rate]", Screen()); // OnlyInSomePlatforms keeps it: Android allowed

        Do("press Website");
        Assert.Equal("https://www.example.com/", EngineHost.LastOpenedURL);

        Text label = new GameObject("Label").AddComponent<Text>();
        // Fills the placeholders in order and writes the result into the label.
        Game.GetStringTranslated(label, "{0} of {1}", new[] { "2", "3" });
        Assert.Equal("2 of 3", label.text);

        GameObject removed = new GameObject("Removed");
        OnlyInSomePlatforms only = new GameObject("Only").AddComponent<OnlyInSomePlatforms>();
        // Desktop and Ios only: on the Android run the Target object is removed, while the
        // component stays.
        only.AllowInPlatforms = OnlyInSomePlatforms.Platforms.Desktop | OnlyInSomePlatforms.Platforms.Ios;
        only.Target = removed;

        TouchDependant touchOnly = new GameObject("TouchOnly").AddComponent<TouchDependant>();
        TouchDependant nonTouchOnly = new GameObject("NonTouchOnly").AddComponent<TouchDependant>();
        nonTouchOnly.DisableIfTouch = true;
        nonTouchOnly.DisableIfNonTouch = false;

        Transform target = new GameObject("Target").transform;
        // The target is three units along +x from Look at the origin, so Look's forward should end
        // near +x.
        target.position = new Vector3(3, 0, 0);
        LookAt look = new GameObject("Look").AddComponent<LookAt>();
        look.Target = target;
        look.UpVector = Vector3.up;

        TextMesh parent = new GameObject("Parent").AddComponent<TextMesh>();
        parent.text = "1-2";
        GameObject child = new GameObject("Child");
        child.transform.SetParent(parent.transform, false);
        TextMesh copy = child.AddComponent<TextMesh>();
        child.AddComponent<CopyTextFromParent>();

        Text dots = new GameObject("Dots").AddComponent<Text>();
        dots.text = "Wait";
        dots.gameObject.AddComponent<LoadingDots>();
        RotateOverTime spin = new GameObject("Spin", typeof(RectTransform)).AddComponent<RotateOverTime>();
        ParticleSystem particles = new GameObject("Particles").AddComponent<ParticleSystem>();
        particles.gameObject.AddComponent<UnscaledTimeParticle>();

        Do("press Achievements"); // paused: time scale 0
        Assert.Equal(0f, Time.timeScale);
        float time = particles.time;
        Vector3 angles = spin.transform.localEulerAngles;
        int[] counts = new int[3];
        for (int i = 0; i < 3; i++)
        {
            Do("wait 1");
            // Counts only the dots appended after the base text.
            counts[i] = dots.text.Length - "Wait".Length;
            if (i == 0)
            {
                // Adding 360 before the modulo keeps the difference positive when the angle wraps
                // past 360.
                Assert.InRange((spin.transform.localEulerAngles.z - angles.z + 360) % 360, 115f, 125f); // 120 a second, unscaled
            }
        }
        // Sorted, so the check holds wherever the dot cycle started.
        Assert.Equal(new[] { 1, 2, 3 }, counts.OrderBy(c => c));
        Assert.InRange(particles.time - time, 2.9f, 3.1f); // simulated in unscaled time

        // For a destroyed object, Unity's == null is true.
        Assert.True(removed == null);
        Assert.True(only != null);
        Assert.True(touchOnly.gameObject.activeSelf); // touch device: kept
        Assert.False(nonTouchOnly.gameObject.activeSelf);
        Vector3 forward = look.transform.rotation * Vector3.forward;
        Assert.InRange(forward.x, 0.99f, 1.01f);
        Assert.Equal("1-2", copy.text);
        parent.text = "1-3";
        // Unpausing runs a frame, so the copy picks up the new parent text.
        Do("press Back");
        Assert.Equal("1-3", copy.text);
        time = particles.time;
        Do("wait 1");
        Assert.Equal(time, particles.time); // running time: left to the engine

        Input.multiTouchEnabled = false; // touch support alone is not a touch device
        try
        {
            TouchDependant hint = new GameObject("Hint").AddComponent<TouchDependant>();
            Do("wait 0.1");
            // With multi-touch off, a new TouchDependant switches itself off.
            Assert.False(hint.gameObject.activeSelf);
        }
        finally
        {
            Input.multiTouchEnabled = true;
        }
    }

    [Fact]
    public void AppLinksMenuAsksTheAppLinkAndShowsTheResult()
    {
        StartOffline();
        ConsoleBase menu = UnityEngine.Object.FindObjectOfType<ConsoleBase>();
        Assert.Equal("Ready", menu.Status);

        Do("press Get App Link");

        // The app link request succeeds and returns an empty JSON object.
        Assert.Equal("Success", menu.Status);
        Assert.Equal("{}", menu.LastResponse);

        // The deferred link button is drawn only on mobile: only then is the click taken.
        const string deferred = "Fetch Deferred App Link";
        try
        {
            // On desktop the label is left as set; once IsMobile is true, the drawn button takes
            // the click and ClickedLabel becomes null.
            ConsoleBase.ClickedLabel = deferred;
            EngineHost.Step(0.1f);
            Assert.Equal(deferred, ConsoleBase.ClickedLabel);
            Constants.IsMobile = true;
            EngineHost.Step(0.1f);
            Assert.Null(ConsoleBase.ClickedLabel);
        }
        finally
        {
            ConsoleBase.ClickedLabel = null;
            Constants.IsMobile = false;
        }
    }
}
