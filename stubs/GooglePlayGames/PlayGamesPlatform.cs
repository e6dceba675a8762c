// Stand-in for the Google Play Games plugin for Unity: a local player sign-in, achievements and saved games, for running the game off the device.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        // Host and test hooks.
        public static string TestPlayerId = "g1000";
        public static bool FailNextLogin;
        public static readonly Dictionary<string, double> ReportedAchievements = new Dictionary<string, double>();

        public static void AddSnapshot(string name, byte[] data)
        {
            LocalSavedGameClient.Snapshots[name] = data ?? new byte[0];
        }

        public static void ResetForTests()
        {
            TestPlayerId = "g1000";
            FailNextLogin = false;
            ReportedAchievements.Clear();
            LocalSavedGameClient.Snapshots.Clear();
            instance = null;
        }

        static PlayGamesPlatform instance;
        string userId;

        PlayGamesPlatform()
        {
            SavedGame = new LocalSavedGameClient(IsAuthenticated);
        }

        public static PlayGamesPlatform Instance => instance ??= new PlayGamesPlatform();

        public ISavedGameClient SavedGame { get; private set; }

        /// <summary>
        /// The configuration is ignored here, whereas the plugin builds its client from it.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            if (instance == null)
            {
                instance = new PlayGamesPlatform();
            }
        }

        public void Authenticate(Action<bool> callback)
        {
            bool fail = FailNextLogin;
            FailNextLogin = false;
            userId = fail ? null : TestPlayerId;
            callback?.Invoke(!fail);
        }

        public bool IsAuthenticated() => userId != null;

        public string GetUserId() => userId ?? "0";

        public void SignOut()
        {
            userId = null;
        }

        /// <summary>
        /// Progress is only stored in ReportedAchievements, not sent to Play Games.
        /// </summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (userId == null)
            {
                callback?.Invoke(false);
                return;
            }
            ReportedAchievements[achievementID] = progress;
            callback?.Invoke(true);
        }

        /// <summary>
        /// Prints to the console instead of opening the achievements screen.
        /// </summary>
        public void ShowAchievementsUI()
        {
            Console.WriteLine("Achievements ({0} reported):", ReportedAchievements.Count);
            foreach (var pair in ReportedAchievements)
            {
                Console.WriteLine("  {0}: {1}%", pair.Key, pair.Value);
            }
        }
    }
}
