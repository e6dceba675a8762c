/*
 * Tests the local save file and the level map drawn from it. Saves turns a SaveData into
 * uncompressed XML and writes it to SaveData.dat under DataDir before the game starts, so the game
 * reads it at Start or StartOffline. LevelMapTests then drives the map with Do commands and checks
 * the screen text and the tint and visibility of each level's child parts. LocalSaveTests checks
 * three things: the file a win writes, the upgrade of an old plain-XML save on load, and the
 * choices offered when the file can't be read.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Xunit;

/// <summary>Saves made in tests: plain XML (as the game also reads) and level records.</summary>
static class Saves
{
    /// <summary>
    /// Serializes with a fresh XmlSerializer and no compression; the same bytes serve for
    /// SaveData.dat and for Play Games snapshots in other tests.
    /// </summary>
    public static byte[] Xml(SaveData save)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            new XmlSerializer(typeof(SaveData)).Serialize(ms, save);
            return ms.ToArray();
        }
    }

    public static SaveData New(string lastPlayed, params SaveData.LevelData[] levels)
    {
        SaveData save = new SaveData { lastPlayedLevel = lastPlayed };
        save.Levels.AddRange(levels);
        return save;
    }

    /// <summary>
    /// bestScore is derived as stars times 100, so a 3-star level records 300 and uploaded scores
    /// can be predicted; by default there is no gold piece and no gold star.
    /// </summary>
    public static SaveData.LevelData Level(string name, int stars, int gold = 0, bool hasGold = false)
    {
        return new SaveData.LevelData(name) { stars = stars, starsGold = gold, hasGoldStar = hasGold, bestScore = stars * 100 };
    }

    public static void Write(string dir, SaveData save)
    {
        // Called before Start or StartOffline so the seeded save is on disk when the game loads
        // it.
        File.WriteAllBytes(Path.Combine(dir, "SaveData.dat"), Xml(save));
    }
}

public class LevelMapTests : GameTest
{
    /// <summary>
    /// Looks up a child such as Star1 or Lock under the map object named after a level.
    /// </summary>
    static GameObject Part(string level, string part) => Find(level).transform.Find(part).gameObject;

    static Color Tint(string level, string part) => Part(level, part).GetComponent<SpriteRenderer>().color;

    [Fact]
    public void MapShowsPlayedLevelsAndTheNextDrawnFromTheSaveAndPlaysTheSelectedOne()
    {
        // Seed: W0L1 played with 2 stars, 1 gold piece and the gold star; W0L2 has no record yet.
        Saves.Write(DataDir, Saves.New("W0L1", Saves.Level("W0L1", 2, 1, true)));
        StartOffline();

        string screen = Do("press Play");

        // The level after the last played one is selected; the ball goes there from the played one.
        Assert.Contains("0-2", screen);
        Assert.Contains("Two Paths", screen);
        Assert.Contains("(map: view at y 4.0, ball at y 4.0)", screen);
        // W0L3 has no map object: besides the played levels, only the next one is drawn.
        Assert.Null(GameObject.Find("W0L3"));
        // With 2 stars of which 1 is gold, the expected tints are gold for Star1, plain white for
        // Star2 and dark grey for the unearned Star3; Light is expected gold as well.
        Assert.Equal(new Color(1, 0.8f, 0.2f, 1), Tint("W0L1", "Star1"));
        Assert.Equal(Color.white, Tint("W0L1", "Star2"));
        Assert.Equal(new Color(0.2f, 0.2f, 0.2f, 1), Tint("W0L1", "Star3"));
        Assert.Equal(new Color(1, 0.8f, 0.2f, 1), Tint("W0L1", "Light"));
        Assert.False(Part("W0L1", "StarGold").activeSelf);
        Assert.False(Part("W0L1", "Darkness").activeSelf);
        // The next level is drawn darkened but not locked.
        Assert.True(Part("W0L2", "Darkness").activeSelf);
        Assert.False(Part("W0L2", "Lock").activeSelf);

        // Drags scroll the view and select nothing, even when released over a level.
        screen = Do("drag 160", "drag -100");
        // Dragging 160 and then back 100 moves the view from y 4.0 to 2.5, while the ball and the
        // 0-2 selection stay put.
        Assert.Contains("(map: view at y 2.5, ball at y 4.0)", screen);
        Assert.Contains("0-2", screen);

        // A tap moves both the view and the ball to the tapped level, y 0.0 for W0L1.
        screen = Do("tap W0L1");
        Assert.Contains("The First Throw", screen);
        Assert.Contains("(map: view at y 0.0, ball at y 0.0)", screen);

        screen = Do("press Play");
        // Play on the map loads the selected level, which shows as [W0L1].
        Assert.Contains("[W0L1]", screen);
        Assert.Contains("The First Throw", screen);
    }

    [Fact]
    public void LockedLevelShowsItsStarsAndPlayPromptsHowManyAreMissing()
    {
        // Two one-star records, so 2 stars gathered in all; W0L3 is drawn with its lock on and its
        // light off.
        Saves.Write(DataDir, Saves.New("W0L1", Saves.Level("W0L1", 1), Saves.Level("W0L2", 1)));
        StartOffline();

        // The last played level stays selected while a later one exists.
        string screen = Do("press Play");
        Assert.Contains("The First Throw", screen);
        Assert.True(Part("W0L3", "Lock").activeSelf);
        Assert.False(Part("W0L3", "Light").activeSelf);
        Assert.Contains("x 4", screen);

        screen = Do("tap W0L3", "press Play");

        // Play on a locked level stays in LevelMenu and opens a prompt whose count matches the two
        // one-star records seeded above.
        Assert.Contains("[LevelMenu]", screen);
        Assert.Contains("Gather 2 more pieces of light to unlock.", screen);
        // Ok closes the prompt.
        Assert.DoesNotContain("Gather", Do("press Ok"));
    }
}

public class LocalSaveTests : GameTest
{
    string SaveFile => Path.Combine(DataDir, "SaveData.dat");

    [Fact]
    public void WinWritesCompressedXmlThatTheNextRunReadsBack()
    {
        StartLevel();
        // A throw, one light and the end star win W0L1, which writes the save.
        Do("throw 0 5", "touch Light1", "touch EndStar");

        byte[] file = File.ReadAllBytes(SaveFile);
        // The file is one leading byte, expected to be 1, followed by a zlib stream of the XML, so
        // decompression starts at offset 1.
        Assert.Equal(1, file[0]);
        SaveData written;
        using (ZLibStream z = new ZLibStream(new MemoryStream(file, 1, file.Length - 1), CompressionMode.Decompress))
        {
            written = (SaveData)new XmlSerializer(typeof(SaveData)).Deserialize(z);
        }
        // The win scored 100 on W0L1.
        Assert.Equal(100, written.Levels.Single(l => l.levelName == "W0L1").bestScore);

        // NextRun starts the game again over the same DataDir; the stars, stats and achievement
        // from the win come back from the file.
        NextRun();

        Assert.DoesNotContain("Play Offline", Screen());
        Assert.Equal(1, Save.Levels.Single(l => l.levelName == "W0L1").stars);
        Assert.Equal(1, Stat("LevelsCompleted"));
        Assert.True(HasAchievement("achievement_first_throw"));
    }

    [Fact]
    public void PlainXmlOfVersionZeroIsReadAndUpgraded()
    {
        SaveData old = Saves.New("W0L1", Saves.Level("W0L1", 3, 0, true), Saves.Level("W0L2", 2));
        // An old save at version 0; loading is expected to raise it to 2 and to fill in starsGold.
        old.saveVersion = 0;
        Saves.Write(DataDir, old);

        StartOffline();

        Assert.Equal(2, Save.saveVersion);
        // The level with 3 stars and the gold star gets starsGold 3; the one with 2 stars and no
        // gold star keeps 0.
        Assert.Equal(3, Save.Levels[0].starsGold);
        Assert.Equal(0, Save.Levels[1].starsGold);
    }

    [Fact]
    public void UnreadableSaveOffersTryAgainOrCreateNewSave()
    {
        // Four bytes that can't hold a save, so loading fails.
        File.WriteAllBytes(SaveFile, new byte[] { 1, 2, 3, 4 });

        string screen = StartOffline();

        Assert.Contains("Error loading Save Game data", screen);
        Assert.Contains("[Try Again]", screen);
        Assert.Contains("[Create New Save]", screen);
        // Try Again reads the file again, which is still damaged.
        Assert.Contains("Error loading Save Game data", Do("press Try Again"));
        screen = Do("press Create New Save");
        Assert.Contains("[Play]", screen);
        // Create New Save starts an empty save with no level records.
        Assert.Empty(Save.Levels);
    }

    [Fact]
    public void UnreadableSaveWithPlayGamesChosenReportsTheFailedSignIn()
    {
        File.WriteAllBytes(SaveFile, new byte[] { 1, 2, 3, 4 });
        // With Play Games as the stored choice, the failed load is reported as a failed sign-in
        // and playGamesState ends as Failed.
        Settings.SocialApiChoice = 1;

        Assert.Contains("Automatic connection to Google Play failed", Start());
        Assert.Equal(GameController.SocialApiState.Failed, Data.playGamesState);
    }
}
