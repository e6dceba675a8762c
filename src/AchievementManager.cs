/*
 * Records achievements in the local save data and, depending on which social service is online,
 * also reports them to Google Play Games or Facebook. Callers get an instance from GetManager and
 * call one of the twelve named methods. The base versions only write the achievement key into the
 * cached save data. Each subclass overrides all twelve: it calls the base method first and then
 * sends its own service identifier, so the local record is written before any network call and
 * stays even if that call fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;

public class AchievementManager
{
    /// <summary>
    /// Maps each save-data achievement key to its list position (0 to 11), medal class and
    /// translation key: six are Silver, three Gold and three Rainbow. The twelve keys are the same
    /// strings the methods below pass to GiveAchievement, so the two must be kept matching.
    /// </summary>
    public static readonly Dictionary<string, AchievementInfo> Achievements = new Dictionary<string, AchievementInfo>()
    {
        {"achievement_first_roll",      new AchievementInfo(0, AchievementInfo.AchievementClass.Silver, "achievement.firstRoll")},
        {"achievement_first_throw",     new AchievementInfo(1, AchievementInfo.AchievementClass.Silver, "achievement.firstThrow")},
        {"achievement_first_light",     new AchievementInfo(2, AchievementInfo.AchievementClass.Silver, "achievement.firstLight")},
        {"achievement_finalizer",       new AchievementInfo(3, AchievementInfo.AchievementClass.Gold, "achievement.finalizer")},
        {"achievement_stargazer",       new AchievementInfo(4, AchievementInfo.AchievementClass.Silver, "achievement.stargazer")},
        {"achievement_stargazer_ii",    new AchievementInfo(5, AchievementInfo.AchievementClass.Silver, "achievement.stargazer2")},
        {"achievement_stargazer_iii",   new AchievementInfo(6, AchievementInfo.AchievementClass.Silver, "achievement.stargazer3")},
        {"achievement_starcatcher",     new AchievementInfo(7, AchievementInfo.AchievementClass.Rainbow, "achievement.starcatcher")},
        {"achievement_bright",          new AchievementInfo(8, AchievementInfo.AchievementClass.Gold, "achievement.bright")},
        {"achievement_radiant",         new AchievementInfo(9, AchievementInfo.AchievementClass.Gold, "achievement.radiant")},
        {"achievement_iridescent",      new AchievementInfo(10, AchievementInfo.AchievementClass.Rainbow, "achievement.iridescent")},
        {"achievement_support_the_game",new AchievementInfo(11, AchievementInfo.AchievementClass.Rainbow, "achievement.supportTheGame")},
    };

    /// <summary>
    /// Each base method only stores its key in the cached save data. An override that skips the
    /// base call would report remotely without recording the achievement locally.
    /// </summary>
    public virtual void SupportTheGame() { GameController.GlobalData.SaveDataCached.GiveAchievement("achievement_support_the_game"); }
    public virtual void Bright() { GameController.GlobalData.SaveDataCached.GiveAchievement("achievement_bright"); }
    public virtual void Stargazer3() { GameController.GlobalData.SaveDataCached.GiveAchievement("achievement_stargazer_iii"); }
    public virtual void Radiant() { GameController.GlobalData.SaveDataCached.GiveAchievement("achievement_radiant"); }
    public virtual void Finalizer() { GameController.GlobalData.SaveDataCached.GiveAchievement("achievement_finalizer"); }
    public virtual void Stargazer() { GameController.GlobalData.SaveDataCached.GiveAchievement("achievement_stargazer"); }
    public virtual void FirstThrow() { GameController.GlobalData.SaveDataCached.GiveAchievement("achievement_first_throw"); }
    public virtual void FirstRoll() { GameController.GlobalData.SaveDataCached.GiveAchievement("achievement_first_roll"); }
    public virtual void Iridescent() { GameController.GlobalData.SaveDataCached.GiveAchievement("achievement_iridescent"); }
    public virtual void Starcatcher() { GameController.GlobalData.SaveDataCached.GiveAchievement("achievement_starcatcher"); }
    public virtual void Stargazer2() { GameController.GlobalData.SaveDataCached.GiveAchievement("achievement_stargazer_ii"); }
    public virtual void FirstLight() { GameController.GlobalData.SaveDataCached.GiveAchievement("achievement_first_light"); }

    /// <summary>
    /// Returns a new instance on each call, so the choice follows the sign-in state at the time of
    /// the call. Play Games online comes first, then Facebook online; otherwise local-only.
    /// </summary>
    public static AchievementManager GetManager()
    {
        // When both services are online, only Play Games receives reports.
        if (GameController.GlobalData.playGamesState == GameController.SocialApiState.Online)
            return new PlayAchievements();
        if (GameController.GlobalData.facebookState == GameController.SocialApiState.Online)
            return new FacebookAchievements();
        return new AchievementManager();
    }

    /// <summary>
    /// Reports to Google Play Games using its own identifier constants, which differ from the local
    /// keys; each override maps one local achievement to one Play identifier.
    /// </summary>
    class PlayAchievements : AchievementManager
    {
        public override void SupportTheGame() { base.SupportTheGame(); GiveAchievement("PLAY_ACHIEVEMENT_ID_SUPPORT_THE_GAME"); }
        public override void Bright() { base.Bright(); GiveAchievement("PLAY_ACHIEVEMENT_ID_BRIGHT"); }
        public override void Stargazer3() { base.Stargazer3(); GiveAchievement("PLAY_ACHIEVEMENT_ID_STARGAZER_III"); }
        public override void Radiant() { base.Radiant(); GiveAchievement("PLAY_ACHIEVEMENT_ID_RADIANT"); }
        public override void Finalizer() { base.Finalizer(); GiveAchievement("PLAY_ACHIEVEMENT_ID_FINALIZER"); }
        public override void Stargazer() { base.Stargazer(); GiveAchievement("PLAY_ACHIEVEMENT_ID_STARGAZER"); }
        public override void FirstThrow() { base.FirstThrow(); GiveAchievement("PLAY_ACHIEVEMENT_ID_FIRST_THROW"); }
        public override void FirstRoll() { base.FirstRoll(); GiveAchievement("PLAY_ACHIEVEMENT_ID_FIRST_ROLL"); }
        public override void Iridescent() { base.Iridescent(); GiveAchievement("PLAY_ACHIEVEMENT_ID_IRIDESCENT"); }
        public override void Starcatcher() { base.Starcatcher(); GiveAchievement("PLAY_ACHIEVEMENT_ID_STARCATCHER"); }
        public override void Stargazer2() { base.Stargazer2(); GiveAchievement("PLAY_ACHIEVEMENT_ID_STARGAZER_II"); }
        public override void FirstLight() { base.FirstLight(); GiveAchievement("PLAY_ACHIEVEMENT_ID_FIRST_LIGHT"); }

        /// <summary>
        /// Progress 100 unlocks the achievement outright. Authentication is checked again on every
        /// call because sign-in can change after GetManager picked this class. When the check fails
        /// the report is skipped without notice, and the callback discards the result.
        /// </summary>
        void GiveAchievement(string achievement)
        {
            if (GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
                GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(achievement, 100, b => { });
        }
    }

    /// <summary>
    /// Publishes to the Facebook Graph API; each override passes the matching URL constant below
    /// rather than the local key.
    /// </summary>
    class FacebookAchievements : AchievementManager
    {
        public override void SupportTheGame() { base.SupportTheGame(); GiveAchievement(achievement_support_the_game); }
        public override void Bright() { base.Bright(); GiveAchievement(achievement_bright); }
        public override void Stargazer3() { base.Stargazer3(); GiveAchievement(achievement_stargazer_iii); }
        public override void Radiant() { base.Radiant(); GiveAchievement(achievement_radiant); }
        public override void Finalizer() { base.Finalizer(); GiveAchievement(achievement_finalizer); }
        public override void Stargazer() { base.Stargazer(); GiveAchievement(achievement_stargazer); }
        public override void FirstThrow() { base.FirstThrow(); GiveAchievement(achievement_first_throw); }
        public override void FirstRoll() { base.FirstRoll(); GiveAchievement(achievement_first_roll); }
        public override void Iridescent() { base.Iridescent(); GiveAchievement(achievement_iridescent); }
        public override void Starcatcher() { base.Starcatcher(); GiveAchievement(achievement_starcatcher); }
        public override void Stargazer2() { base.Stargazer2(); GiveAchievement(achievement_stargazer_ii); }
        public override void FirstLight() { base.FirstLight(); GiveAchievement(achievement_first_light); }

        /// <summary>
        /// Achievement object URLs, one per local achievement, sent as the value of the achievement
        /// parameter in RealGive.
        /// </summary>
        public const String achievement_support_the_game = "https://games.example/ThrowGame/Achievements/Support.html";
        public const String achievement_bright = "https://games.example/ThrowGame/Achievements/Bright.html";
        public const String achievement_stargazer_iii = "https://games.example/ThrowGame/Achievements/Stargazer3.html";
        public const String achievement_radiant = "https://games.example/ThrowGame/Achievements/Radiant.html";
        public const String achievement_finalizer = "https://games.example/ThrowGame/Achievements/Finalizer.html";
        public const String achievement_stargazer = "https://games.example/ThrowGame/Achievements/Stargazer.html";
        public const String achievement_first_throw = "https://games.example/ThrowGame/Achievements/FirstThrow.html";
        public const String achievement_first_roll = "https://games.example/ThrowGame/Achievements/FirstRoll.html";
        public const String achievement_iridescent = "https://games.example/ThrowGame/Achievements/Iridescent.html";
        public const String achievement_starcatcher = "https://games.example/ThrowGame/Achievements/Starcatcher.html";
        public const String achievement_stargazer_ii = "https://games.example/ThrowGame/Achievements/Stargazer2.html";
        public const String achievement_first_light = "https://games.example/ThrowGame/Achievements/FirstLight.html";

        /// <summary>
        /// Posts at once when the current access token already holds publish_actions. Otherwise it
        /// first asks the player for that permission and posts only if the request comes back
        /// neither cancelled nor failed. A current access token must exist.
        /// </summary>
        void GiveAchievement(string achievementUrl)
        {
            var permissions = AccessToken.CurrentAccessToken.Permissions;
            if (permissions.Contains("publish_actions"))
                RealGive(achievementUrl);
            else
                FB.LogInWithPublishPermissions(new[] { "publish_actions" }, result =>
                {
                    // Cancelled is tested before Error, so a declined prompt is only logged and
                    // nothing is posted; the local record from the base call remains.
                    if (result.Cancelled)
                        Debug.Log("cancelled");
                    else if (result.Error != null)
                        Debug.LogErrorFormat("Error requesting publish: {0}", result.Error);
                    else
                        RealGive(achievementUrl);
                });
        }

        void RealGive(string achievementUrl)
        {
            // The POST to /me/achievements carries the URL under the key "achievement", on behalf
            // of the signed-in user.
            var parameters = new Dictionary<string, string>() { { "achievement", achievementUrl } };
            FB.API("/me/achievements", HttpMethod.POST, AchievementCallback, parameters);
        }

        /// <summary>
        /// Errors are only logged as warnings, and nothing is retried.
        /// </summary>
        void AchievementCallback(IGraphResult result)
        {
            if (result.Error != null)
                Debug.LogWarning(result.Error);
        }
    }
}
