using System.Globalization;
using UnityEngine;

/// <summary>
/// Player preferences kept in PlayerPrefs. Initialize loads them once per run, through
/// GlobalGameData.InitializePreferences; every setter writes through and saves at once.
/// </summary>
public static class Settings
{
    private const string SocialApiChoiceKey = "SocialApiChoice";
    private const string MusicPausedKey = "MusicPaused";
    private const string RateAppKey = "RateApp";
    private const string RateAppDelayKey = "RateAppDelay";
    private const string LastLoadedPlayIDKey = "LastLoadedPlayID";

    private static int socialApiChoice = -1;
    private static bool musicPaused;
    private static int rateApp;
    private static long rateAppDelay;
    private static string lastLoadedPlayID = string.Empty;

    public static void Initialize()
    {
        socialApiChoice = PlayerPrefs.GetInt(SocialApiChoiceKey, -1);
        musicPaused = PlayerPrefs.GetInt(MusicPausedKey, 0) != 0;
        rateApp = PlayerPrefs.GetInt(RateAppKey, 0);
        // PlayerPrefs has no long, so the delay is kept as an invariant decimal string.
        long delay;
        if (!long.TryParse(PlayerPrefs.GetString(RateAppDelayKey, "0"), NumberStyles.Integer, CultureInfo.InvariantCulture, out delay))
        {
            delay = 0;
        }
        rateAppDelay = delay;
        lastLoadedPlayID = PlayerPrefs.GetString(LastLoadedPlayIDKey, string.Empty);
    }

    /// <summary>
    /// -1 never asked, 0 offline, 1 Google Play, 2 Facebook.
    /// </summary>
    public static int SocialApiChoice
    {
        get
        {
            return socialApiChoice;
        }
        set
        {
            socialApiChoice = value;
            PlayerPrefs.SetInt(SocialApiChoiceKey, value);
            PlayerPrefs.Save();
        }
    }

    public static bool MusicPaused
    {
        get
        {
            return musicPaused;
        }
        set
        {
            musicPaused = value;
            PlayerPrefs.SetInt(MusicPausedKey, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// 0 ask, 1 already sent to the store, 2 never ask.
    /// </summary>
    public static int RateApp
    {
        get
        {
            return rateApp;
        }
        set
        {
            rateApp = value;
            PlayerPrefs.SetInt(RateAppKey, value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// A UTC DateTime in ToBinary form before which the review prompt is not shown; 0 means none.
    /// </summary>
    public static long RateAppDelay
    {
        get
        {
            return rateAppDelay;
        }
        set
        {
            rateAppDelay = value;
            PlayerPrefs.SetString(RateAppDelayKey, value.ToString(CultureInfo.InvariantCulture));
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// The Play Games id whose snapshots were last merged in; empty when none.
    /// </summary>
    public static string LastLoadedPlayID
    {
        get
        {
            return lastLoadedPlayID;
        }
        set
        {
            lastLoadedPlayID = value ?? string.Empty;
            PlayerPrefs.SetString(LastLoadedPlayIDKey, lastLoadedPlayID);
            PlayerPrefs.Save();
        }
    }
}
