/*
 * Tests sign-in to Google Play Games and Facebook, save syncing with a local save server, and
 * achievements. OnlineTest starts a SaveServer on a free port and points the static
 * WebSaveApi.ApiUrl at it for the test's lifetime, so the game's uploads and downloads reach that
 * server. Server.Store seeds a web save for a Facebook or Play Games id, and Server.Lookup reads
 * back what the game uploaded. The FB and PlayGamesPlatform statics (NextLoginResult,
 * FailNextLogin, AddSnapshot) are set before the Do command that triggers a sign-in. Each of them
 * shapes only the next sign-in, which is why some tests set one again before a retry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Facebook.Unity;
using GooglePlayGames;
using SaveApiServer;
using UnityEngine;
using Xunit;
using State = GameController.SocialApiState;

/// <summary>Tests with the save server running on 127.0.0.1.</summary>
public abstract class OnlineTest : GameTest
{
    // A web save holding W0L3 and 7 throws, as the server sends it.
    protected const string WebSaveWithW0L3 = "{\"levels\":[{\"levelId\":\"W0L3\",\"score\":\"250\",\"stars\":\"2\","
        + "\"hasGoldStar\":\"false\",\"starsGold\":\"0\",\"changeCount\":\"4\"}],\"stats\":[{\"name\":\"Throws\",\"count\":\"7\"}]}";

    /// <summary>
    /// Each test gets its own server, started while fields are initialized.
    /// </summary>
    protected readonly SaveServer Server = SaveServer.StartOnFreePort();
    /// <summary>
    /// Its initializer runs before the constructor body replaces ApiUrl, so it holds the value to
    /// restore.
    /// </summary>
    readonly string apiUrl = WebSaveApi.ApiUrl;

    protected OnlineTest()
    {
        WebSaveApi.ApiUrl = Server.Url;
    }

    public override void Dispose()
    {
        // The URL is restored before the server stops, and the base cleanup runs last.
        WebSaveApi.ApiUrl = apiUrl;
        Server.Dispose();
        base.Dispose();
    }
}

public class SocialLoginTests : OnlineTest
{
    [Fact]
    public void LoginLogoutAndSwitchBetweenNetworks()
    {
        StartOffline();

        Do("press Google");
        // The stored choice reads 1 after a Google sign-in, 0 after logging out and 2 after a
        // Facebook link.
        Assert.Equal(State.Online, Data.playGamesState);
        Assert.Equal(1, Settings.SocialApiChoice);

        string screen = Do("press Google");
        Assert.Contains("You are already logged into Google.", screen);
        Do("press Log Out");
        Assert.Equal(State.Offline, Data.playGamesState);
        Assert.Equal(0, Settings.SocialApiChoice);

        // Facebook sign-in with a local save first asks about linking; Cancel Login leaves
        // Facebook offline and the choice at 0.
        Assert.Contains("Do you want to link the local save to the Facebook account?", Do("press Facebook"));
        Do("press Cancel Login");
        Assert.Equal(State.Offline, Data.facebookState);
        Assert.Equal(0, Settings.SocialApiChoice);

        Do("press Facebook", "press Link and Merge");
        Assert.Equal(State.Online, Data.facebookState);
        Assert.Equal(2, Settings.SocialApiChoice);

        // Pressing the other network while one is online opens a conflict prompt; switching drops
        // the Facebook token and signs in to Google.
        screen = Do("press Google");
        Assert.Contains("This game can't use the two Social networks at the same time.", screen);
        Assert.Contains("[Continue with Facebook]", screen);
        screen = Do("press Switch to Google");

        Assert.Contains("[Google]", screen);
        Assert.Equal(State.Offline, Data.facebookState);
        Assert.Null(AccessToken.CurrentAccessToken);
        Assert.Equal(State.Online, Data.playGamesState);
        Assert.Equal(1, Settings.SocialApiChoice);
    }

    [Fact]
    public void FailedLoginsTryAgainAndARestoredFacebookTokenReloadsTheSave()
    {
        // Facebook was the choice of an earlier run; its sign-in at start is cancelled, silently.
        Settings.SocialApiChoice = 2;
        FB.NextLoginResult = "cancel";
        // A cancelled sign-in at start shows no error.
        Assert.DoesNotContain("Error", Start());
        Assert.Equal(State.Offline, Data.facebookState);

        // Only the next sign-in fails, so Try Again succeeds.
        PlayGamesPlatform.FailNextLogin = true;
        string screen = Do("press Google");
        Assert.Contains("Error connecting with Google Play Games", screen);
        Assert.Equal(State.Offline, Data.playGamesState);
        Do("press Try Again");
        Assert.Equal(State.Online, Data.playGamesState);
        Do("press Google", "press Log Out");

        FB.NextLoginResult = "Network down";
        screen = Do("press Facebook");
        // The error text from the login result appears under the message.
        Assert.Contains("Error connecting with Facebook\n  Network down", screen);
        Assert.Contains("[Try Again]", screen);
        Do("press Cancel");
        Assert.Equal(State.Offline, Data.facebookState);
        // Set again because the earlier failure used it up; the press fails, and Try Again then
        // succeeds.
        FB.NextLoginResult = "Network down";
        Do("press Facebook", "press Try Again", "press Link and Merge");
        Assert.Equal(State.Online, Data.facebookState);

        // The token stays while the state is left offline: the save is loaded again, with the web save.
        Saves.Write(DataDir, Saves.New("W0L1", Saves.Level("W0L1", 1)));
        // The merge below should give W0L1 from disk and W0L3 from the web save.
        Server.Store(FB.TestUserId, null, WebSaveWithW0L3);
        Data.facebookState = State.Offline;
        Assert.Contains("Do you want to link the local save to the Facebook account?", Do("wait 1"));
        Do("press Link and Merge");
        Assert.Equal(State.Online, Data.facebookState);
        Assert.Equal(new[] { "W0L1", "W0L3" }, Save.Levels.Select(l => l.levelName).OrderBy(n => n));
    }
}

public class CloudSaveTests : OnlineTest
{
    [Fact]
    public void PlayGamesSnapshotAndWebSaveMergeIntoTheLinkedLocalSaveWhichIsUploaded()
    {
        // Three sources. The local save has W0L1 at 1 star and 2 Throws. One snapshot has W0L1 at
        // 3 stars with 2 gold, plus W0L2; the second snapshot is damaged. The web save has W0L3
        // and 7 Throws.
        SaveData local = Saves.New("W0L1", Saves.Level("W0L1", 1));
        local.IncrementStatistic("Throws", 2);
        Saves.Write(DataDir, local);
        SaveData snapshot = Saves.New("W0L2", Saves.Level("W0L1", 3, 2, true), Saves.Level("W0L2", 1));
        snapshot.googlePlayId = PlayGamesPlatform.TestPlayerId;
        PlayGamesPlatform.AddSnapshot("Save1", Saves.Xml(snapshot));
        PlayGamesPlatform.AddSnapshot("Damaged", new byte[] { 1, 2, 3 });
        Server.Store(null, PlayGamesPlatform.TestPlayerId, WebSaveWithW0L3);
        StartOffline();

        string screen = Do("press Google");
        Assert.Contains("Do you want to link the local save to the Google account?", screen);
        Assert.Contains("[Overwrite Local Data]", screen);
        Assert.Contains("[Cancel Login]", screen);
        Do("press Link and Merge");

        Assert.Equal("g1000", Save.googlePlayId);
        // W0L1 takes the snapshot's 3 stars and 2 gold over the local 1 star.
        Assert.Equal(new[] { "W0L1:3:2", "W0L2:1:0", "W0L3:2:0" },
            Save.Levels.Select(l => l.levelName + ":" + l.stars + ":" + l.starsGold).OrderBy(s => s));
        // Throws takes the larger count, 7 over 2, not their sum of 9.
        Assert.Equal(7, Stat("Throws"));
        string uploaded = Server.Lookup(null, "g1000");
        // The upload carries the merged W0L1, with score 300 from 3 stars times 100.
        Assert.Contains("{\"levelId\":\"W0L1\",\"hasGoldStar\":\"true\",\"score\":\"300\",\"stars\":\"3\"", uploaded);
        Assert.Contains("\"levelId\":\"W0L2\"", uploaded);
        // A snapshot was skipped, so the snapshots are not marked as loaded for this player.
        Assert.Equal("", Settings.LastLoadedPlayID);
    }

    [Fact]
    public void SaveOfAnotherFacebookAccountIsKeptOnCancelOrOverwrittenByTheWebSave()
    {
        SaveData other = Saves.New("W0L1", Saves.Level("W0L1", 1));
        // The local save belongs to Facebook id 999, not the test user, so no link is offered.
        other.facebookId = "999";
        Saves.Write(DataDir, other);
        Server.Store(FB.TestUserId, null, "{\"lastPlayedLevel\":\"W0L2\",\"levels\":[{\"levelId\":\"W0L2\",\"score\":\"300\",\"stars\":\"2\","
            + "\"hasGoldStar\":\"false\",\"starsGold\":\"0\",\"changeCount\":\"1\"}]}");
        StartOffline();

        string screen = Do("press Facebook");
        Assert.Contains("Local data is for a different Facebook account. Overwrite?", screen);
        Assert.DoesNotContain("Link", screen);
        Do("press Cancel Login");
        Assert.Equal(State.Offline, Data.facebookState);
        Assert.Null(AccessToken.CurrentAccessToken);
        // Cancel keeps the other account's save untouched.
        Assert.Equal("999", Save.facebookId);

        // Overwrite takes the web save whole: its lastPlayedLevel and its single level replace the
        // local ones. The linked save is then uploaded with a playTime.
        Do("press Facebook", "press Overwrite Local Data");

        Assert.Equal(State.Online, Data.facebookState);
        Assert.Equal(FB.TestUserId, Save.facebookId);
        Assert.Equal("W0L2", Save.lastPlayedLevel);
        Assert.Equal("W0L2", Save.Levels.Single().levelName);
        Assert.Contains("\"playTime\"", Server.Lookup(FB.TestUserId, null));

        // Play time goes up with a point where the decimal separator is a comma, and a change made
        // while the upload is in flight stays unsynced.
        CultureInfo culture = CultureInfo.CurrentCulture;
        // An invariant-culture clone whose decimal separator is a comma; the finally below
        // restores the caller's culture.
        CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        CultureInfo.CurrentCulture = comma;
        try
        {
            Save.playTime = 1.5;
            Save.IncrementStatistic("Throws", 2);
            bool sent = false;
            // Uploads directly; the callback sets sent when the request completes.
            new WebSaveApi().UpdateSaveData(FB.TestUserId, null, Save, r => sent = true);
            // Made after the request was built, so countWeb should stay at the 2 that was sent,
            // although 3 is now counted locally.
            Save.IncrementStatistic("Throws", 1);
            // Polls at most 500 times, each with 10 ms of real time and a 0.1 s engine step, about
            // 5 s in all, until the callback has run.
            for (int i = 0; i < 500 && !sent; i++)
            {
                System.Threading.Thread.Sleep(10);
                EngineHost.Step(0.1f);
            }
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        // 1.5 is written with a point and four decimals despite the comma culture.
        Assert.Contains("\"playTime\":\"1.5000\"", Server.Lookup(FB.TestUserId, null));
        Assert.Equal(2, Save.Statistics.Single(s => s.name == "Throws").countWeb);
    }

    [Fact]
    public void MergeKeepsTheBestOfBoth()
    {
        DateTime soon = DateTime.UtcNow.AddMinutes(5);
        SaveData local = Saves.New("", Saves.Level("A", 2), Saves.Level("B", 1));
        local.Levels[0].bestScore = 500;
        local.playTime = 10;
        local.IncrementStatistic("S", 5);
        local.Achievements.Add(new SaveData.Achievement { name = "X" });
        SaveData web = Saves.New("W0L2", Saves.Level("A", 3, 3, true), Saves.Level("C", 1));
        web.facebookId = "f";
        web.playTime = 20;
        web.extraTimeLimit = soon;
        web.IncrementStatistic("S", 9);
        web.IncrementStatistic("T", 1);
        web.Achievements.Add(new SaveData.Achievement { name = "X", seenInWeb = true });
        web.Achievements.Add(new SaveData.Achievement { name = "Y" });

        // Merges web into local in place and is expected to return true here.
        Assert.True(local.MergeWith(web));

        Assert.Equal("f", local.facebookId);
        Assert.Equal("W0L2", local.lastPlayedLevel);
        Assert.Equal(20, local.playTime);
        Assert.Equal(soon, local.extraTimeLimit);
        SaveData.LevelData a = local.Levels[0];
        // Level A keeps the best of each field. bestScore stays at local's 500 over web's 300 (3
        // times 100). Stars 3, starsGold 3 and the gold star come from web.
        Assert.Equal(new object[] { 500, 3, 3, true }, new object[] { a.bestScore, a.stars, a.starsGold, a.hasGoldStar });
        // Local order is kept and the level only web has is appended: A, B, then C.
        Assert.Equal(new[] { "A", "B", "C" }, local.Levels.Select(l => l.levelName));
        // S takes the larger 9 over 5, not 14; T exists only in web and is copied.
        Assert.Equal(new[] { "S:9", "T:1" }, local.Statistics.Select(s => s.name + ":" + s.count));
        Assert.Equal(new[] { "X", "Y" }, local.Achievements.Select(x => x.name));
        // seenInWeb on X comes from web's copy of X.
        Assert.True(local.Achievements[0].seenInWeb);
    }

    [Fact]
    public void WithPlayGamesAtStartPlayWaitsForTheCloudLoadAlone()
    {
        Saves.Write(DataDir, Saves.New("W0L1", Saves.Level("W0L1", 1)));
        Settings.SocialApiChoice = 1;

        // Only the cloud path reports: the local save alone doesn't start play.
        string screen = Start();
        // Loading stays up behind the link prompt until the prompt is answered.
        Assert.Contains("Loading", screen);
        Assert.Contains("Do you want to link the local save to the Google account?", screen);

        screen = Do("press Link and Merge");
        Assert.DoesNotContain("Loading", screen);
        Assert.Equal("g1000", Save.googlePlayId);
    }
}

public class AchievementTests : OnlineTest
{
    sealed class PopupWatch : MonoBehaviour
    {
        readonly HashSet<AchievementPopup> seen = new HashSet<AchievementPopup>();
        public readonly List<string> Shown = new List<string>();
        public int MostNewInAFrame;

        void Update()
        {
            // seen.Add returns true only the first time it meets a popup, so each popup is
            // recorded once; MostNewInAFrame keeps the largest number of new popups found in one
            // frame.
            AchievementPopup[] fresh = FindObjectsOfType<AchievementPopup>().Where(seen.Add).ToArray();
            MostNewInAFrame = Math.Max(MostNewInAFrame, fresh.Length);
            Shown.AddRange(fresh.Select(p => p.text.text));
        }
    }

    [Fact]
    public void ThresholdsUnlockOncePopupsQueueAndTheListShowsThemInOrder()
    {
        // Every original level but W0L3 played with three stars; eight gold stars among them, and one elsewhere.
        SaveData save = Saves.New("W0L2");
        // Names are built as W, then i/5, then L, then i%5+1: i 0 gives W0L1, i 7 gives W1L3 and i
        // 24 gives W4L5. Skipping W0L3 leaves 24 levels, and each level added while fewer than 8
        // are listed gets the gold star.
        for (int i = 0; i < 25; i++)
        {
            string name = "W" + i / 5 + "L" + (i % 5 + 1);
            if (name != "W0L3")
            {
                save.Levels.Add(Saves.Level(name, 3, 3, save.Levels.Count < 8));
            }
        }
        save.Levels.Add(Saves.Level("W9L1", 3, 3, true));
        Saves.Write(DataDir, save);
        // StartLevel is expected to open W0L3, the one level left unplayed.
        StartLevel();
        Assert.Equal("W0L3", Application.loadedLevelName);
        PopupWatch watch = new GameObject("Watch").AddComponent<PopupWatch>();

        // Wins W0L3 with all lights and the gold star; wait 20 gives the queued popups time to
        // show.
        Do("throw 0 5", "touch Light1", "touch Light2", "touch Light3", "touch GoldStar", "touch EndStar", "wait 20");

        string[] unlocked = { "First Roll", "First Throw", "First Light", "Bright", "Radiant", "Iridescent", "Stargazer", "Finalizer" };
        Assert.Equal(unlocked, watch.Shown);
        // Never more than one new popup in a frame: the popups queue instead of stacking.
        Assert.Equal(1, watch.MostNewInAFrame);
        Assert.Equal(8, Save.Achievements.Count);
        // Restarting shows no popup, and the count stays at 8.
        Assert.DoesNotContain("Achievement unlocked", Do("press Restart"));
        Assert.Equal(8, Save.Achievements.Count);

        Do("press Pause", "press Levels", "press Back");
        Do("press Achievements");

        AchievementEntry[] list = Find("Content").GetComponentsInChildren<AchievementEntry>();
        // Entries are ordered by id, which differs from the unlock order above.
        Assert.Equal(new[] { "achv00", "achv01", "achv02", "achv03", "achv04", "achv08", "achv09", "achv10" }, list.Select(e => e.name));
        Assert.Equal(new[] { "First Roll", "First Throw", "First Light", "Finalizer", "Stargazer", "Bright", "Radiant", "Iridescent" },
            list.Select(e => e.text1.text));
        // Finalizer, the fourth entry, shows its description and today's date.
        Assert.Equal("Complete all 25 levels.", list[3].text2.text);
        Assert.Equal(DateTime.Now.ToShortDateString(), list[3].text3.text);
        // The silver, gold and rainbow sprites belong to entries 0, 3 and 7, and only these three
        // sprites occur.
        Assert.Equal(new[] { list[0].imageSilver, list[0].imageGold, list[0].imageRainbow }, new[] { list[0], list[3], list[7] }.Select(e => e.image.sprite));
        Assert.Equal(3, list.Select(e => e.image.sprite).Distinct().Count());
        // Later entries sit lower: anchored y falls down the list.
        Assert.True(list[1].GetComponent<RectTransform>().anchoredPosition.y < list[0].GetComponent<RectTransform>().anchoredPosition.y);
    }

    [Fact]
    public void PlayGamesOnlineReportsProgress()
    {
        Start();
        // Signs in to Google, opens the map, starts a level and throws; both achievements are
        // reported with the value 100.
        Do("press Connect with Google", "press Play", "press Play", "throw 0 5");

        Assert.Equal(100, PlayGamesPlatform.ReportedAchievements["PLAY_ACHIEVEMENT_ID_FIRST_ROLL"]);
        Assert.Equal(100, PlayGamesPlatform.ReportedAchievements["PLAY_ACHIEVEMENT_ID_FIRST_THROW"]);
        Assert.True(HasAchievement("achievement_first_throw"));
    }

    [Fact]
    public void FacebookOnlinePostsWithPublishPermission()
    {
        Start();
        Do("press Connect with Facebook", "press Play", "press Play");

        // Exactly one API call, a POST of the achievement; the login also holds publish_actions.
        FB.ApiCall post = FB.ApiCalls.Single();
        Assert.Equal("POST /me/achievements", post.ToString());
        Assert.Equal("https://games.example/ThrowGame/Achievements/FirstRoll.html", post.FormData["achievement"]);
        Assert.Contains("publish_actions", AccessToken.CurrentAccessToken.Permissions);
        Assert.True(HasAchievement("achievement_first_roll"));
    }
}
