/*
 * Checks the music manager across scenes and restarts: the stop setting stays stored, each new
 * track avoids the recent ones, and credits fade with the track's time. MusicManager._instance is
 * read through Music, so after a scene load or NextRun the tests see whichever manager is current.
 * WaitForNextTrack advances play time by what is left of the current clip.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MusicTests : GameTest
{
    static MusicManager Music => MusicManager._instance;

    // Runs until the current clip has ended and the next has played for a moment.
    string WaitForNextTrack(float extra = 0.5f)
    {
        // Wait = clip length - time played + extra; a 120-second clip at 100 seconds waits 20.5
        // seconds. The invariant culture keeps a period as the decimal mark in the command.
        return Do("wait " + (Music.Source.clip.length - Music.Source.time + extra).ToString(CultureInfo.InvariantCulture));
    }

    [Fact]
    public void OneManagerPlaysAcrossScenesAndStopIsKeptAcrossARestart()
    {
        StartOffline();
        MusicManager first = Music;
        Assert.True(first.Source.isPlaying);
        Assert.False(Settings.MusicPaused);

        Do("press Music Off");
        Assert.True(Settings.MusicPaused);
        Assert.False(Music.Source.isPlaying);
        Assert.Null(Music.CurrentTrack);
        Do("press Music On");
        Assert.False(Settings.MusicPaused);
        MusicManager.MusicTrack track = Music.CurrentTrack;
        Assert.NotNull(track);

        Do("press Play");
        Assert.Equal("LevelMenu", Application.loadedLevelName);
        // Loading LevelMenu keeps a single manager, the same object, on the same track.
        Assert.Same(first, Object.FindObjectsOfType<MusicManager>().Single());
        Assert.Same(track, Music.CurrentTrack);
        Assert.True(Music.Source.time > 4);

        Music.Toggle();
        Assert.True(Settings.MusicPaused);
        Assert.False(Music.Source.isPlaying);

        NextRun();
        Assert.NotSame(first, Music);
        // The new manager after a restart picks up the stored stop and starts with no track.
        Assert.True(Settings.MusicPaused);
        Assert.Null(Music.CurrentTrack);
        Music.Toggle();
        Assert.True(Music.Source.isPlaying);
        Assert.False(Settings.MusicPaused);
    }

    [Fact]
    public void EachEndedClipGivesATrackNotAmongTheLastThree()
    {
        // A fixed seed makes the order of track picks repeat from run to run.
        Random.InitState(7);
        StartOffline();
        List<MusicManager.MusicTrack> played = new List<MusicManager.MusicTrack> { Music.CurrentTrack };
        for (int i = 0; i < 5; i++)
        {
            WaitForNextTrack();
            Assert.True(Music.Source.isPlaying);
            // Between 0.3 and 0.6 seconds into the new clip shows it started right when the old
            // one ended.
            Assert.InRange(Music.Source.time, 0.3f, 0.6f);
            Assert.DoesNotContain(Music.CurrentTrack, played.Skip(played.Count - 3));
            played.Add(Music.CurrentTrack);
        }

        // With three tracks, the one played longest ago comes round again.
        Music.tracks = Music.tracks.Take(3).ToArray();
        for (int i = 0; i < 4; i++)
        {
            WaitForNextTrack();
            // With only three tracks, just the last two are ruled out.
            Assert.DoesNotContain(Music.CurrentTrack, played.Skip(played.Count - 2));
            played.Add(Music.CurrentTrack);
        }
    }

    [Fact]
    public void CreditsFadeOutAfterTheStartInNearTheEndAndShowWhilePaused()
    {
        StartOffline();
        Text credits = Find("Music").GetComponent<Text>();
        MusicManager.MusicTrack track = Music.CurrentTrack;
        string screen = Screen();
        Assert.Contains("Track: " + track.title, screen);
        Assert.Contains(track.credits.text, screen);
        Assert.Equal(1, credits.color.a);

        Do("wait " + (7.5f - Music.Source.time).ToString(CultureInfo.InvariantCulture));
        // 7.5 seconds after the start, the credits are about half faded; 3 seconds later they are
        // gone from the screen.
        Assert.InRange(credits.color.a, 0.4f, 0.6f);
        Assert.DoesNotContain("Track:", Do("wait 3"));
        Assert.Equal(0, credits.color.a);

        Do("wait " + (track.track.length - Music.Source.time - 7.5f).ToString(CultureInfo.InvariantCulture));
        // 7.5 seconds before the end they are halfway back in, and fully shown 3 seconds later.
        Assert.InRange(credits.color.a, 0.4f, 0.6f);
        Assert.Contains("Track: " + track.title, Do("wait 3"));
        Assert.Equal(1, credits.color.a);

        WaitForNextTrack(10.5f);
        // 10.5 seconds into the next track the credits are hidden, yet pausing shows them again.
        Assert.Equal(0, credits.color.a);
        Assert.Contains("Track: " + Music.CurrentTrack.title, Do("press Play", "press Play", "press Pause"));
    }
}
