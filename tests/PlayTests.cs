/*
 * Plays the first level, W0L1, end to end through commands and direct GameController calls.
 * Counters are read back through Stat and HasAchievement, and the saved record through SavedFile.
 * The undo tests chain three free charges, ad-granted charges up to ten and a daily ad cap, using
 * Advertisement.NextResult and the Save fields to set outcomes and times. The scene tests hold
 * loading with BeginDelaySceneChange and release it with EndDelaySceneChange.
 */
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

/// <summary>Playing a level: throws, light, winning, losing, undos and scene changes.</summary>
public class PlayTests : GameTest
{
    /// <summary>
    /// The text of the undo prompt that offers an ad, matched against the screen.
    /// </summary>
    const string AdOffer = "extend the limit for a while by watching a Video Ad";

    // What the save file on disk holds now.
    static SaveData SavedFile()
    {
        SaveData saved = null;
        // LoadSave reports through a callback, so the event blocks until it fires. A wait past 5
        // seconds fails the test instead of hanging it.
        using (ManualResetEventSlim done = new ManualResetEventSlim())
        {
            SaveDataManager.GetLocalManager().LoadSave((r, d) =>
            {
                saved = d;
                done.Set();
            });
            Assert.True(done.Wait(5000));
        }
        return saved;
    }

    static SaveData.LevelData Record(SaveData save)
    {
        // Single throws if W0L1 is missing or listed twice.
        return save.Levels.Single(l => l.levelName == "W0L1");
    }

    static void UndoSteps(int count)
    {
        // Each step throws once and undoes once, spending one charge; the screen text is not
        // needed, so Program.Do is called directly.
        for (int i = 0; i < count; i++)
        {
            Program.Do("throw 0 5");
            Program.Do("press Undo");
        }
    }

    [Fact]
    public void DragThrowsTheBallAndCountsTheThrow()
    {
        StartLevel();
        // Three undos are offered but disabled until something has been thrown.
        Assert.Contains("[Undo 3] (disabled)", Screen());

        // A 200-unit drag is expected to throw the ball upward at 10.
        string screen = Do("drag 200");

        Assert.Equal(10f, Find("Ball").GetComponent<Rigidbody2D>().velocity.y, 3);
        Assert.Equal(1, Stat("Throws"));
        Assert.True(HasAchievement("achievement_first_throw"));
        Assert.True(Game.CanUndo);
        Assert.Contains("[Undo 3]", screen);
        Assert.DoesNotContain("(disabled)", screen);
    }

    [Fact]
    public void NoThrowOnATapInAMenuOrOnceTheEndStarIsReached()
    {
        StartLevel();
        GameObject ball = Find("Ball");

        // A short drag is a tap, and a throw while the pause menu is open is ignored. Once the end
        // star is reached, Throw returns false, so no throw is counted and the ball stays still.
        Do("drag 5"); // a tap
        Do("press Pause", "throw 0 5", "press Resume");
        // The end star is reached; its win menu comes 2 seconds later.
        Find("EndStar").SendMessage("OnTriggerEnter2D", ball.GetComponent<CircleCollider2D>());

        Assert.False(ball.GetComponent<DemoGameController>().Throw(new Vector2(0, 5)));
        Assert.Equal(0, Stat("Throws"));
        Assert.Equal(Vector2.zero, ball.GetComponent<Rigidbody2D>().velocity);
    }

    [Fact]
    public void LightFliesToTheBallAndTheEndStarWinsRecordsAndSaves()
    {
        StartLevel();
        GameObject ball = Find("Ball");
        GameObject light1 = Find("Light1");

        // Three lights give 300 light. Light1 is switched off and sits near the ball.
        Assert.Contains("Light: 300", Do("throw 0 5", "touch Light1", "touch Light2", "touch Light3"));
        Assert.False(light1.activeSelf);
        Assert.True(Vector3.Distance(light1.transform.position, ball.transform.position) < 0.5f);

        string screen = Do("touch EndStar");

        Assert.Contains("Level complete!", screen);
        Assert.Contains("Stars: 2 of 3, score 300", screen);
        Assert.Equal(Vector2.zero, ball.GetComponent<Rigidbody2D>().velocity);
        // The three lights and the end star make four pieces.
        Assert.Equal(4, Stat("PiecesGot"));
        Assert.Equal(1, Stat("LevelsCompleted"));
        Assert.Equal(2, Stat("TotalStarsGot"));
        Assert.True(HasAchievement("achievement_first_light"));
        SaveData.LevelData saved = Record(SavedFile());
        Assert.Equal(2, saved.stars);
        Assert.Equal(300, saved.bestScore);
        Assert.False(saved.hasGoldStar);
    }

    [Fact]
    public void ReplaysKeepTheBestRecordAndGreyTheEarnedGoldStar()
    {
        StartLevel();
        PieceOfLight gold = Find("GoldStar").GetComponent<PieceOfLight>();
        Assert.NotEqual(gold.disabledColor, gold.Image.color);

        // The gold star alone earns 800.
        Assert.Contains("Stars: 2 of 3, gold star, score 800", Do("throw 0 5", "touch GoldStar", "touch EndStar"));
        Do("press Restart");
        gold = Find("GoldStar").GetComponent<PieceOfLight>();
        // After restarting, the earned gold star shows its disabled color.
        Assert.Equal(gold.disabledColor, gold.Image.color);
        Assert.Contains("Stars: 3 of 3, gold star, score 1100",
            Do("throw 0 5", "touch GoldStar", "touch Light1", "touch Light2", "touch Light3", "touch EndStar"));
        Do("press Restart");
        // A weaker replay does not replace the best record of 1100 and 3 stars. changeCount and
        // LevelsCompleted count all three completions, while GoldStarsGot counts the gold star
        // once.
        Assert.Contains("Stars: 1 of 3, score 100", Do("throw 0 5", "touch Light1", "touch EndStar"));

        SaveData.LevelData level = Record(SavedFile());
        Assert.Equal(1100, level.bestScore);
        Assert.Equal(3, level.stars);
        Assert.True(level.hasGoldStar);
        Assert.Equal(3, level.starsGold);
        Assert.Equal(3, level.changeCount);
        Assert.Equal(3, Stat("LevelsCompleted"));
        Assert.Equal(3, Stat("TotalStarsGot"));
        Assert.Equal(1, Stat("GoldStarsGot"));
    }

    [Fact]
    public void KillZoneOpensTheLoseMenuAndCountsTheLoss()
    {
        StartLevel();

        string screen = Do("throw 0 -5", "touch KillZone");

        Assert.Contains("Lost in the dark", screen);
        Assert.True(Game.IsPaused);
        Assert.Equal(1, Stat("LevelsLost"));
    }

    [Fact]
    public void UndoRestoresPiecesPowerGoldStarAndTheBall()
    {
        StartLevel();
        GameObject ball = Find("Ball");
        GameObject light1 = Find("Light1");
        GameObject gold = Find("GoldStar");
        Vector3 start = ball.transform.position;
        Vector3 goldAt = gold.transform.position;
        // Light1 and the gold star make 900 light; the ball is then moved by hand to check that
        // Undo puts it back.
        Assert.Contains("Light: 900", Do("throw 0 5", "touch Light1", "touch GoldStar"));
        ball.transform.position = new Vector3(2, 3, 0);

        string screen = Do("press Undo");

        Assert.Contains("Light: 0", screen);
        // Undo takes back every piece, the gold star and the ball's place and speed, and uses one
        // charge, leaving 2 offered with nothing thrown.
        Assert.Contains("[Undo 2] (disabled)", screen);
        Assert.True(light1.activeSelf);
        Assert.True(gold.activeSelf);
        Assert.Equal(goldAt, gold.transform.position);
        Assert.False(Game.GoldStar);
        Assert.Equal(0, Game.StarCount);
        Assert.Equal(start, ball.transform.position);
        Assert.Equal(Vector2.zero, ball.GetComponent<Rigidbody2D>().velocity);
        Assert.Equal(1, Game.ChargesUsed);
        Assert.Equal(1, Stat("UndosPerformed"));
    }

    [Fact]
    public void UndoFromTheLoseMenuResumesPlay()
    {
        StartLevel();

        string screen = Do("throw 0 -5", "touch KillZone", "press Undo");
        Assert.DoesNotContain("Lost in the dark", screen);
        Assert.Contains("Light: 0", screen);
        Assert.False(Game.IsPaused);
    }

    [Fact]
    public void AfterThreeFreeUndosAWatchedAdGivesExtraChargesUpToTen()
    {
        StartLevel();
        UndoSteps(3);
        string screen = Do("throw 0 5");
        Assert.Contains("[Undo 0]", screen);
        Assert.DoesNotContain("(disabled)", screen);

        // Skipped and failed ads grant no charge, no count and no extra time.
        foreach (ShowResult result in new[] { ShowResult.Skipped, ShowResult.Failed })
        {
            Advertisement.NextResult = result;
            Assert.Contains(AdOffer, Do("press Undo"));
            Do("press Play Ad");
        }
        Assert.Equal(3, Game.ChargesUsed);
        Assert.Equal(0, Stat("AdsWatched"));
        Assert.True(Data.RemainingExtraTime <= 0);

        Advertisement.NextResult = ShowResult.Finished;
        Do("press Undo", "press Play Ad");
        Assert.Equal(4, Game.ChargesUsed);
        Assert.Equal(1, Stat("AdsWatched"));
        Assert.True(HasAchievement("achievement_support_the_game"));
        // A finished ad grants about 900 seconds of extra time and one more charge, and stores one
        // watch time.
        Assert.InRange(Data.RemainingExtraTime, 890f, 900f);
        Assert.Single(SavedFile().watchedAdTimes);
        string pause = Do("throw 0 5", "press Pause");
        // Four of the ten charges are used, so 6/10 remain.
        Assert.Contains("6/10 remaining for this level", pause);
        Assert.Contains("remaining with extra charges", pause);
        Do("press Resume");

        // Once the 15 minutes are over the offer comes back.
        Save.extraTimeLimit = DateTime.UtcNow.AddSeconds(-1);
        Assert.Contains(AdOffer, Do("press Undo"));
        Do("press Play Ad");
        Assert.Equal(5, Game.ChargesUsed);
        Assert.Equal(2, Stat("AdsWatched"));

        // Five more steps bring the charges used to 10, the cap. PerformUndo is called directly
        // because the button is disabled, and it shows a refusal instead.
        UndoSteps(5);
        Assert.Equal(10, Game.ChargesUsed);
        Assert.Contains("[Undo 0] (disabled)", Do("throw 0 5"));
        Game.PerformUndo();
        Assert.Contains("More extensions are not possible", Screen());
        Assert.Equal(10, Game.ChargesUsed);
    }

    [Fact]
    public void TwentyAdsInADayUnlockUndosAfterOneNotice()
    {
        StartLevel();
        // One stamp is 25 hours old and 19 are within the last hour.
        Save.watchedAdTimes.Add(DateTime.UtcNow.AddHours(-25));
        for (int i = 0; i < 19; i++)
        {
            Save.watchedAdTimes.Add(DateTime.UtcNow.AddHours(-1));
        }
        UndoSteps(3);

        // The stamp past 24 hours no longer counts: the 20th ad is still offered.
        Assert.Contains(AdOffer, Do("throw 0 5", "press Undo"));
        Do("press Play Ad");
        // 1 + 19 + 1 stamps less the one past 24 hours leaves 20.
        Assert.Equal(20, Save.watchedAdTimes.Count);
        Save.extraTimeLimit = DateTime.UtcNow.AddSeconds(-1);

        // At 20 ads a notice shows once. After Ok, undos go on without ads: charges reach 5 and 6
        // with only one ad shown.
        Assert.Contains("You have watched a lot of Ads", Do("throw 0 5", "press Undo"));
        Do("press Ok");
        Assert.Equal(5, Game.ChargesUsed);
        Assert.DoesNotContain("watched a lot", Do("throw 0 5", "press Undo"));
        Assert.Equal(6, Game.ChargesUsed);
        Assert.Equal(1, Advertisement.ShowCount);
        Assert.Contains("Too Many Ads! Undos unlocked", Do("throw 0 5", "press Pause"));
    }

    [Fact]
    public void FadeOutFreezesTheLevelAndLoadsOnceSavesFinish()
    {
        StartLevel();
        Follow2D follower = new GameObject("Follower").AddComponent<Follow2D>();
        Do("press Pause");
        // Holding the scene change stands in for a save that is still running.
        Game.BeginDelaySceneChange(); // a save still running

        Game.FadeToMenu(); // the Levels button
        // While loading is held the level stays W0L1, frozen: the ball is kinematic, piece
        // colliders are off, followers are disabled and no pause menu can open.
        EngineHost.Run(1f);

        Assert.Equal("W0L1", Application.loadedLevelName);
        Assert.True(Find("Ball").GetComponent<Rigidbody2D>().isKinematic);
        Assert.False(Find("Light1").GetComponent<Collider2D>().enabled);
        Assert.False(follower.enabled);
        Game.PushPauseMenu();
        Assert.False(Game.IsPaused);

        // Releasing the hold lets the delayed load of LevelMenu finish.
        Game.EndDelaySceneChange();
        Assert.Contains("[LevelMenu]", Do("wait 1"));
    }

    [Fact]
    public void RestartNextBackAndPreloaderLoadTheirScenes()
    {
        StartLevel();
        Do("throw 0 5", "touch Light1");

        string screen = Do("press Pause", "press Restart");
        Assert.Contains("[W0L1]", screen);
        Assert.Contains("Light: 0", screen);
        // FadeToNext loads the next level, W0L2.
        Game.FadeToNext();
        Assert.Contains("[W0L2]", Do("wait 1"));
        Assert.Contains("[LevelMenu]", Do("press Pause", "press Levels"));
        Assert.Contains("[MainMenu]", Do("press Back"));

        Do("press Play");
        // A new Preloader leads to MainMenu.
        new GameObject("Preloader").AddComponent<Preloader>();
        Assert.Contains("[MainMenu]", Do("wait 1"));
    }

    [Fact]
    public void PerformActionForwardsEveryStateCallback()
    {
        PerformAction action = new PerformAction();
        string calls = "";
        // Each listener records its callback name and layer number.
        action.onStateEnter.AddListener((a, s, l) => calls += "enter" + l + " ");
        action.onStateUpdate.AddListener((a, s, l) => calls += "update" + l + " ");
        action.onStateExit.AddListener((a, s, l) => calls += "exit" + l + " ");
        action.onStateMove.AddListener((a, s, l) => calls += "move" + l + " ");
        action.onStateIK.AddListener((a, s, l) => calls += "ik" + l + " ");

        action.OnStateEnter(null, default(AnimatorStateInfo), 1);
        action.OnStateUpdate(null, default(AnimatorStateInfo), 2);
        action.OnStateExit(null, default(AnimatorStateInfo), 3);
        action.OnStateMove(null, default(AnimatorStateInfo), 4);
        action.OnStateIK(null, default(AnimatorStateInfo), 5);
        action.onStateExit = null;
        // With onStateExit null, the sixth call adds nothing and does not throw.
        action.OnStateExit(null, default(AnimatorStateInfo), 6);

        Assert.Equal("enter1 update2 exit3 move4 ik5 ", calls);
    }
}
