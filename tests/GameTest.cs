using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Facebook.Unity;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// The game and the engine stand-in keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a clean world and its own data folder, and drives the game through the
/// example host's scenes and commands, as a player would.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    readonly StringWriter screen = new StringWriter();

    protected GameTest()
    {
        Directory.CreateDirectory(DataDir);
        NewProcess();
        Application.persistentDataPath = DataDir;
        Application.systemLanguage = SystemLanguage.English;
        FB.ResetForTests();
        PlayGamesPlatform.ResetForTests();
        Advertisement.ResetForTests();
        Program.screen = screen;
        // No save server unless a test starts one: this address is refused at once.
        WebSaveApi.ApiUrl = "http://127.0.0.1:1/WebApi/webapi.php";
    }

    public virtual void Dispose()
    {
        Exception[] errors = EngineHost.Exceptions.ToArray();
        EngineHost.Reset();
        try
        {
            Directory.Delete(DataDir, true);
        }
        catch (IOException)
        {
        }
        Assert.Empty(errors);
    }

    // What a new process of the program starts without: the engine's objects and the game's static state.
    static void NewProcess()
    {
        EngineHost.Reset();
        SetStatic(typeof(GameController), "_globalData", null);
        GameController._instance = null;
        GameController.PendingAsyncOperations.Clear();
        GameController.currentGameSpeed = 1f;
        GameController.expectedTimeScale = 1f;
        SetStatic(typeof(MusicManager), "initialized", false);
        Array.Clear((int[])typeof(MusicManager).GetField("RecentTracks", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        MusicManager._instance = null;
        LevelManager._instance = null;
    }

    static void SetStatic(Type type, string field, object value)
    {
        type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
    }

    protected static GameController Game => GameController._instance;
    protected static GameController.GlobalGameData Data => GameController.GlobalData;
    protected static SaveData Save => GameController.GlobalData.SaveDataCached;

    protected static long Stat(string name)
    {
        SaveData.Statistic stat = Save.Statistics.FirstOrDefault(s => s.name == name);
        return stat == null ? 0 : stat.count;
    }

    protected static bool HasAchievement(string name)
    {
        return Save.Achievements.Any(a => a.name == name);
    }

    /// <summary>The host's start: the main menu loads and runs for a moment.</summary>
    protected string Start()
    {
        Program.Start();
        return Screen();
    }

    /// <summary>Runs host commands (press, key, tap, drag, throw, touch, wait, ...) and returns the screen after them.</summary>
    protected string Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Do(command);
        }
        return Screen();
    }

    /// <summary>What the host prints: the scene name and every active text.</summary>
    protected string Screen()
    {
        screen.GetStringBuilder().Clear();
        Program.Print();
        return screen.ToString();
    }

    /// <summary>The program's next run on the same data folder.</summary>
    protected string NextRun()
    {
        Assert.Empty(EngineHost.Exceptions);
        NewProcess();
        return Start();
    }

    /// <summary>Start-up on a fresh folder, answered "Play Offline".</summary>
    protected string StartOffline()
    {
        Start();
        return Do("press Play Offline");
    }

    /// <summary>Offline, through the map, into the first level.</summary>
    protected string StartLevel()
    {
        StartOffline();
        return Do("press Play", "press Play");
    }

    protected static GameObject Find(string name)
    {
        GameObject o = GameObject.Find(name);
        Assert.True(o != null, "no object named " + name);
        return o;
    }
}
