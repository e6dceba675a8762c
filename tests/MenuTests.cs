/*
 * Checks menu flow in the running game. It covers prompt buttons and results, the pause stack with
 * its time scale, cursor and focus, going to the background, escape leading back through the
 * scenes to quit, and the rate-the-app dialog with its stored choices. Buttons turns the text
 * returned by Do or Screen into the list of visible button labels. Selected reads the
 * EventSystem's current focus.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class MenuTests : GameTest
{
    static string[] Buttons(string screen)
    {
        // The first line is dropped; the rest are trimmed and kept only if they begin with "[", so
        // "  [Sure]" becomes "[Sure]".
        return screen.Split('\n').Skip(1).Select(l => l.Trim()).Where(l => l.StartsWith("[")).ToArray();
    }

    static GameObject Selected => EventSystem.current.currentSelectedGameObject;

    [Fact]
    public void PromptShowsOnlyItsButtonsAndReportsTheChoice()
    {
        StartOffline();
        GameController.PromptResult? got = null;
        // With null negative and cancel labels, only the positive button appears.
        Game.BeginPrompt("Keep going?", "Sure", null, null, r => got = r);

        string screen = Screen();
        Assert.Contains("Keep going?", screen);
        Assert.Equal(new[] { "[Sure]" }, Buttons(screen));

        Do("press Sure");
        Assert.Equal(GameController.PromptResult.Positive, got);
        Assert.False(Game.IsPaused);

        // Escape picks cancel, then negative, then positive.
        string[][] labels = { new[] { "P", "N", "C" }, new[] { "P", "N", null }, new[] { "P", null, null } };
        GameController.PromptResult[] expected = { GameController.PromptResult.Cancel, GameController.PromptResult.Negative, GameController.PromptResult.Positive };
        // Each row removes the last label left, so escape falls back to the next remaining choice.
        // None of these escapes pauses the game or asks it to quit.
        for (int i = 0; i < labels.Length; i++)
        {
            got = null;
            Game.BeginPrompt("?", labels[i][0], labels[i][1], labels[i][2], r => got = r);
            Do("key escape");
            Assert.Equal(expected[i], got);
            Assert.False(Game.IsPaused);
        }
        Assert.False(EngineHost.QuitRequested);
    }

    [Fact]
    public void FirstMenuPausesAndTakesFocusTheLastPopResumes()
    {
        StartLevel();
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Do("press Pause");

        // The first menu pushed stops time, hides the normal overlay, frees and shows the cursor
        // and focuses Resume.
        Assert.True(Game.IsPaused);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(Game.NormalOverlay.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Assert.Equal("Resume", Selected.name);
        Assert.True(Game.IsTopMenu(Game.PausedOverlay));

        // A prompt over the pause menu takes the focus and the top; closing it gives both back.
        Game.BeginPrompt("Sure?", "Yes", null, "No", r => { });
        GameObject prompt = UnityEngine.Object.FindObjectOfType<PromptInfo>().gameObject;
        Assert.Equal("Positive", Selected.name);
        Assert.True(Game.IsTopMenu(prompt));
        Assert.False(Game.IsTopMenu(Game.PausedOverlay));
        Do("press No");
        Assert.True(Game.IsTopMenu(Game.PausedOverlay));
        Assert.Equal("Resume", Selected.name);
        Assert.Equal(0f, Time.timeScale);

        Do("press Resume");

        // Popping the last menu restores time, the overlay and the locked, hidden cursor, and
        // clears the focus.
        Assert.False(Game.IsPaused);
        Assert.False(Game.IsTopMenu(Game.PausedOverlay));
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Game.NormalOverlay.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        Assert.Null(Selected);
    }

    [Fact]
    public void GoingToTheBackgroundOpensThePauseMenuOnce()
    {
        StartLevel();

        // Going to the background and then to the foreground leaves the pause menu on top and time
        // stopped.
        string screen = Do("background", "foreground");

        Assert.Contains("Paused", screen);
        Assert.True(Game.IsTopMenu(Game.PausedOverlay));
        Assert.Equal(0f, Time.timeScale);

        Do("background", "press Resume"); // already paused: no second pause menu
        Assert.False(Game.IsPaused);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void EscapeLeavesTheLevelTheMapAndTheAchievementsThenQuits()
    {
        StartLevel();

        Assert.Contains("[LevelMenu]", Do("key escape")); // ReturnToMenu
        Assert.Contains("[MainMenu]", Do("key escape")); // ReturnTo

        Do("press Achievements");
        // The achievements screen counts as paused and focuses Back.
        Assert.True(Game.IsPaused);
        Assert.Equal("Back", Selected.name);
        Do("key escape"); // BuildAchievementList
        Assert.False(Game.IsPaused);
        Assert.False(EngineHost.QuitRequested);

        Do("key escape"); // QuitGame
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void RateAsksUnlessDelayedOrDeclinedAndYesOpensTheStore()
    {
        StartOffline();

        string screen = Do("press Rate");
        Assert.Contains("Are you enjoying the game?", screen);
        Assert.Equal(new[] { "[Yes]", "[Remind me later]", "[Don't Ask again]" }, Buttons(screen));

        Do("press Don't Ask again");
        // Declining stores RateApp 2, and later presses no longer open the prompt.
        Assert.Equal(2, Settings.RateApp);
        Do("press Rate");
        Assert.False(Game.IsPaused);

        Settings.RateApp = 0;
        Do("press Rate", "press Remind me later");
        // RateAppDelay holds a binary DateTime. It must fall within a minute before seven days
        // from now.
        DateTime until = DateTime.FromBinary(Settings.RateAppDelay);
        Assert.InRange(until, DateTime.UtcNow.AddDays(7).AddMinutes(-1), DateTime.UtcNow.AddDays(7));
        Do("press Rate");
        Assert.False(Game.IsPaused);

        // Moving the delay one second into the past lets the prompt appear again.
        Settings.RateAppDelay = DateTime.UtcNow.AddSeconds(-1).ToBinary();
        Do("press Rate", "press Yes");
        Assert.StartsWith("market://details?id=", EngineHost.LastOpenedURL);
        // Yes opens a store link and stores RateApp 1.
        Assert.Equal(1, Settings.RateApp);

        EngineHost.LastOpenedURL = null;
        Do("press Rate"); // already rated: straight to the store
        Assert.False(Game.IsPaused);
        Assert.NotNull(EngineHost.LastOpenedURL);
    }
}
