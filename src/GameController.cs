/*
 * Drives a Unity scene from start-up to scene change. At start-up it asks for a social provider,
 * signs in to Google Play Games or Facebook, and loads and merges the save before play begins. It
 * keeps a stack of menu overlays that pauses the game while any overlay is open, and a per-level
 * undo log limited by charges that a watched video ad can extend. It also handles scoring, stars,
 * level wins and fades. Save and SDK callbacks are queued in PendingAsyncOperations and run from
 * Update, and the static GlobalGameData outlives scene loads, holding translations, social states,
 * the cached save and statistics.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Each Awake stores the new instance in the static _instance field, so GlobalGameData callbacks
/// reach the current scene's prompts, throbber and loading text.
/// </summary>
public class GameController : MonoBehaviour
{
    /// <summary>
    /// Undos allowed per level normally. MaxChargesPerLevelEffective raises this to
    /// MaxChargesPerLevelExtra while ad-granted extra time remains.
    /// </summary>
    public const int MaxChargesPerLevel = 3;
    public const int MaxChargesPerLevelExtra = 10;
    /// <summary>
    /// Length of the extra-undo window granted by one finished rewarded ad. AddExtraUndoTime sets
    /// extraTimeLimit this far ahead.
    /// </summary>
    public const int ExtraUndoTimeMinutes = 15;

    /// <summary>
    /// Ads are counted over a rolling 24 hours, and Update drops older entries. At this count no ad
    /// is offered, and once the notice has been shown, undos stay at the extra limit.
    /// </summary>
    public const int DailyAdsLimit = 20;
    /// <summary>
    /// Static so it survives scene loads. GlobalData creates it on first access.
    /// </summary>
    static GlobalGameData _globalData;

    public RenderTexture ColorTexture;
    public RenderTexture LightTexture;

    /// <summary>
    /// Tried in order by InitializeRenderTextures. The first format the device supports is used for
    /// the color target, and RenderTextureFormat.Default is used if none is supported.
    /// </summary>
    static readonly RenderTextureFormat[] preferredColorFormats = new RenderTextureFormat[]
    {
        RenderTextureFormat.ARGBHalf,
        RenderTextureFormat.ARGB32,
        RenderTextureFormat.RGB565,
    };

    /// <summary>
    /// The same first-supported rule applies to the light target, without the half-float option.
    /// </summary>
    static readonly RenderTextureFormat[] preferredLightFormats = new RenderTextureFormat[]
    {
        RenderTextureFormat.ARGB32,
        RenderTextureFormat.RGB565,
    };

    public static GlobalGameData GlobalData
    {
        get
        {
            if (_globalData == null)
            {
                _globalData = new GlobalGameData();
            }
            return _globalData;
        }
    }

    /// <summary>
    /// Undo log for the current level. Entries are pushed before each change, and PerformUndo pops
    /// them back to the last GroupBegin marker.
    /// </summary>
    readonly Stack<UndoInfo> undoInfo = new Stack<UndoInfo>();
    public float fadeInSpeed = 1f;
    public float fadeOutSpeed = 1f;
    public Camera MainCamera;

    /// <summary>
    /// Speed restored on resume. Pause sets expectedTimeScale to 0 or to this value.
    /// </summary>
    internal static float currentGameSpeed = 1f;
    /// <summary>
    /// Written into Time.timeScale every Update, so a timeScale set anywhere else is overridden on
    /// the next frame.
    /// </summary>
    internal static float expectedTimeScale = 1f;
    /// <summary>
    /// Work posted from save, social and SDK callbacks. Update drains and invokes it, so those
    /// continuations run inside the frame loop.
    /// </summary>
    internal static readonly ConcurrentQueue<Delegate> PendingAsyncOperations = new ConcurrentQueue<Delegate>();

    /// <summary>
    /// Internal so UndoInfo can restore it directly. Going through the setter would push a new undo
    /// record during the undo.
    /// </summary>
    internal float totalPower;
    public float TotalPower
    {
        get
        {
            return totalPower;
        }
        // Every assignment, including +=, first pushes the old value onto the undo log.
        set
        {
            RecordBeforePowerChange();
            totalPower = value;
        }
    }

    public float SceneTimeLimit = 0f;
    /// <summary>
    /// Score thresholds for one, two and three stars, compared against Score by StarCount.
    /// </summary>
    public int FirstStarScore;
    public int SecondStarScore;
    public int ThirdStarScore;

    // Overlays
    public GameObject NormalOverlay;
    public GameObject PausedOverlay;
    public GameObject WinOverlay;
    public GameObject LoseOverlay;
    public GameObject ThrobberOverlay;
    public GameObject AsyncThrobberOverlay;
    public GameObject AchievementsOverlay;
    /// <summary>
    /// Instantiated by BeginPrompt once per prompt and pushed as a menu.
    /// </summary>
    public GameObject PromptPrefab;
    public GameObject VideoAdPopupPrefab;
    public bool enableMouse;
    EventSystem eventSystem;
    /// <summary>
    /// Open overlays, with the active one on top. A non-empty stack means the game is paused; see
    /// PushMenu and PopTopMenu.
    /// </summary>
    readonly Stack<GameObject> menus = new Stack<GameObject>();
    /// <summary>
    /// Languages remapped before a translation file is chosen. Any language not listed keeps its
    /// own value.
    /// </summary>
    static Dictionary<SystemLanguage, SystemLanguage> preferredFallbacks = new Dictionary<SystemLanguage, SystemLanguage>()
    {
        { SystemLanguage.Unknown, SystemLanguage.English }
    };
    /// <summary>
    /// One callback per open prompt, kept in the same order as the prompt menus, so EndPrompt pairs
    /// the top prompt with its callback.
    /// </summary>
    public readonly Stack<Action<PromptResult>> promptCallbacks = new Stack<Action<PromptResult>>();

    /// <summary>
    /// When non-empty, this name is loaded instead of the nextLevelToLoad build index.
    /// </summary>
    public string nextLevelToLoadByName;
    public int nextLevelToLoad;
    public Animator fader;
    /// <summary>
    /// Undos spent in this level. Start resets it, and PerformUndo compares it with the charge
    /// limits.
    /// </summary>
    private int chargesUsed;

    /// <summary>
    /// Power scaled by 100 and rounded: a TotalPower of 2.5 gives 250. A normal piece adds 1 power
    /// (100 points) and a gold star adds 8 (800).
    /// </summary>
    public int Score
    {
        get
        {
            return Mathf.RoundToInt(TotalPower * 100);
        }
    }

    /// <summary>
    /// The highest threshold reached wins. With thresholds 100, 200 and 300, a score of 250 gives 2
    /// stars and 99 gives 0.
    /// </summary>
    public int StarCount
    {
        get
        {
            int s = Score;
            if (s >= ThirdStarScore)
            {
                return 3;
            }
            else if (s >= SecondStarScore)
            {
                return 2;
            }
            else if (s >= FirstStarScore)
            {
                return 1;
            }
            return 0;
        }
    }

    /// <summary>
    /// Set by GotPiece, restored by the undo log, and folded into the saved record by
    /// RecordLevelWin.
    /// </summary>
    public bool GoldStar { get; set; }

    public bool isGameLevel;
    public Animator mainAnim;
    /// <summary>
    /// Set by Fade and ActivatePiece. While it is true, PushPauseMenu does nothing.
    /// </summary>
    bool disablePausing;

    public bool CanUndo
    {
        get
        {
            return undoInfo.Count > 0;
        }
    }

    public int ChargesUsed
    {
        get
        {
            return chargesUsed;
        }
    }

    /// <summary>
    /// Charges left under the current limit. With an effective limit of 3 and 1 used this gives 2;
    /// after an ad the limit is 10, so the same count gives 9.
    /// </summary>
    public int AvailableUndos
    {
        get
        {
            return MaxChargesPerLevelEffective - chargesUsed;
        }
    }

    public bool IsPaused
    {
        get
        {
            return menus.Count > 0;
        }
    }

    /// <summary>
    /// Returns 10 while ad extra time has not expired, or when the 24-hour ad count is at the limit
    /// and that notice has already been shown; otherwise returns 3. Because &amp;&amp; binds
    /// tighter than ||, the ad-count test only counts together with the notice flag.
    /// </summary>
    public int MaxChargesPerLevelEffective
    {
        get
        {
            if (GlobalData.RemainingExtraTime > 0f ||
                GlobalData.SaveDataCached.watchedAdTimes.Count >= DailyAdsLimit &&
                    GlobalData.TooManyAdsMessageShown)
            {
                return MaxChargesPerLevelExtra;
            }
            return MaxChargesPerLevel;
        }
    }

    /// <summary>
    /// True while the normal limit is in force and fewer than 10 charges are spent, so watching an
    /// ad could still raise the limit.
    /// </summary>
    public bool CanObtainExtraCharges
    {
        get
        {
            return MaxChargesPerLevelEffective < MaxChargesPerLevelExtra &&
                ChargesUsed < MaxChargesPerLevelExtra;
        }
    }

    public UnityEngine.UI.Text loadingStatusMessage;
    public GameObject CurrentAchievementPrefab;
    /// <summary>
    /// Achievement keys waiting while another popup is on screen. They are shown one at a time in
    /// arrival order.
    /// </summary>
    private readonly Queue<string> AchievementsToShow = new Queue<string>();
    GameObject CurrentAchievementPopup;

    /// <summary>
    /// Shows the popup at once if none is up, otherwise queues the key. The key is looked up in
    /// AchievementManager.Achievements only when its popup is created.
    /// </summary>
    public void QueueAchievementPopup(string achievement)
    {
        if (CurrentAchievementPopup == null)
        {
            CurrentAchievementPopup = Instantiate(CurrentAchievementPrefab);
            CurrentAchievementPopup.GetComponent<AchievementPopup>().Initialize(AchievementManager.Achievements[achievement]);
        }
        else
        {
            AchievementsToShow.Enqueue(achievement);
        }
    }

    /// <summary>
    /// Destroys the current popup and shows the next queued key, if there is one. With an empty
    /// queue the field still holds the destroyed object, which Unity's overloaded == treats as
    /// null, so the next QueueAchievementPopup shows at once.
    /// </summary>
    public void AchievementPopupDone()
    {
        Destroy(CurrentAchievementPopup);

        if (AchievementsToShow.Count > 0)
        {
            string key = AchievementsToShow.Dequeue();
            CurrentAchievementPopup = Instantiate(CurrentAchievementPrefab);
            CurrentAchievementPopup.GetComponent<AchievementPopup>().Initialize(AchievementManager.Achievements[key]);
        }
    }

    /// <summary>
    /// Static shortcut to the shared translation table. It returns originalText when textId has no
    /// entry.
    /// </summary>
    public static string GetTranslatedString(string textId, string originalText)
    {
        return GlobalData.GetTranslatedString(textId, originalText);
    }

    /// <summary>
    /// Callers pair p, n and c with the Positive, Negative and Cancel results. The callback is
    /// pushed before the menu so EndPrompt can pop both together, and the prompt pauses the game
    /// like any other menu.
    /// </summary>
    public void BeginPrompt(string message, string p, string n, string c, Action<PromptResult> callback)
    {
        promptCallbacks.Push(callback);
        GameObject o = Instantiate(PromptPrefab);
        PromptInfo promptInfo = o.GetComponent<PromptInfo>();
        promptInfo.Configure(message, p, n, c);
        PushMenu(o);
    }

    /// <summary>
    /// Callers treat Positive as a retry and any other result as giving up on that provider.
    /// </summary>
    public void SocialConnectError(string apiName, Action<PromptResult> callback)
    {
        BeginPrompt(string.Format(
            GlobalData.GetTranslatedString("error.socialAuto.title", "Automatic connection to {0} failed"),
            apiName),
            GlobalData.GetTranslatedString("error.social.retry", "Try Again"),
            GlobalData.GetTranslatedString("error.social.cancel", "Cancel"),
            null,
            callback);
    }

    /// <summary>
    /// The Create New Save button comes back as Negative. BeginLoadSaveData then continues with the
    /// fresh save that SaveLoaded cached on failure.
    /// </summary>
    public void LoadErrorPrompt(Action<PromptResult> callback)
    {
        BeginPrompt(
            GlobalData.GetTranslatedString("error.savedata.title", "Error loading Save Game data"),
            GlobalData.GetTranslatedString("error.savedata.retry", "Try Again"),
            GlobalData.GetTranslatedString("error.savedata.cancel", "Create New Save"),
            null,
            callback);
    }

    /// <summary>
    /// When details is non-empty, such as the Facebook SDK error text, it goes on its own line
    /// under the title.
    /// </summary>
    public void SocialLoginError(string apiName, string details, Action<PromptResult> callback)
    {
        string text = string.Format(GlobalData.GetTranslatedString("error.social.title", "Error connecting with {0}"), apiName);
        if (!string.IsNullOrEmpty(details))
        {
            text += string.Format("\n{0}", details);
        }

        BeginPrompt(text,
            GlobalData.GetTranslatedString("error.social.retry", "Try Again"),
            GlobalData.GetTranslatedString("error.social.cancel", "Cancel"),
            null,
            callback);
    }

    /// <summary>
    /// Offers only Log Out (Positive) and Cancel. No Negative text is given.
    /// </summary>
    public void SocialLogoutPrompt(string apiName, Action<PromptResult> callback)
    {
        BeginPrompt(string.Format(GlobalData.GetTranslatedString("social.logout.title", "You are already logged into {0}.\nLog out?"), apiName),
            GlobalData.GetTranslatedString("social.logout.yes", "Log Out"),
            null,
            GlobalData.GetTranslatedString("social.logout.cancel", "Cancel"),
            callback);
    }

    /// <summary>
    /// apiName is the provider already online and apiName2 the one requested. Positive means log
    /// out of the first and sign in to the second.
    /// </summary>
    public void SingleSocialPrompt(string apiName, string apiName2, Action<PromptResult> callback)
    {
        BeginPrompt(string.Format(GlobalData.GetTranslatedString("social.single.title", "This game can't use the two Social networks at the same time.\nWhat do you want to do?"), apiName),
            string.Format(GlobalData.GetTranslatedString("social.single.yes", "Switch to {0}"), apiName2),
            null,
            string.Format(GlobalData.GetTranslatedString("social.single.cancel", "Continue with {0}"), apiName),
            callback);
    }

    /// <summary>
    /// Asked only while SocialApiChoice is -1. BeginInitializeSocial maps the result to a stored
    /// choice.
    /// </summary>
    public void SocialChoicePrompt(Action<PromptResult> callback)
    {
        BeginPrompt(GlobalData.GetTranslatedString("social.choice.title",
            "Online features such as cloud backup and achievements require a Social connection to identify you in the cloud.\nWhat do you want to do?"),
            GlobalData.GetTranslatedString("social.choice.gp", "Connect with Google"),
            GlobalData.GetTranslatedString("social.choice.fb", "Connect with Facebook"),
            GlobalData.GetTranslatedString("social.choice.cancel", "Play Offline"),
            callback);
    }

    /// <summary>
    /// Pops the callback and the top menu together, which assumes the prompt is the top menu. The
    /// callback runs after the prompt is destroyed and the stack updated, so it may open another
    /// prompt or menu.
    /// </summary>
    public void EndPrompt(PromptResult r)
    {
        var callback = promptCallbacks.Pop();
        Destroy(PopTopMenu());
        callback(r);
    }

    /// <summary>
    /// Awake runs before the Start methods of the scene's objects, so _instance, preferences,
    /// translations and render texture sizes are ready for them. GlobalGameData guards each of
    /// these so they load once per process.
    /// </summary>
    private void Awake()
    {
        _instance = this;
        GlobalData.InitializePreferences();
        LoadTranslationForCurrentLanguage();

        if (MainCamera != null)
        {
            // The camera's pixel size is the base that InitializeRenderTextures scales for the
            // quality level.
            Vector2 cameraPixels = new Vector2(MainCamera.pixelWidth, MainCamera.pixelHeight);

            GlobalData.InitializeRenderTextures(cameraPixels, ColorTexture, LightTexture);
        }
    }

    /// <summary>
    /// Resets per-level state, hides every overlay except the normal one and unpauses. It then
    /// starts the chain: social choice, Play Games, Facebook, save load, GameInitialized.
    /// </summary>
    private void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        if (loadingStatusMessage != null)
        {
            loadingStatusMessage.text = string.Empty;
        }

        chargesUsed = 0;
        currentGameSpeed = 1f;
        expectedTimeScale = 1f;
        // The default next scene is the following build index. The FadeToScene overloads overwrite
        // it.
        nextLevelToLoad = Application.loadedLevel + 1;
        HasEndStar = false;
        GoldStar = false;
        eventSystem = GetComponentInChildren<EventSystem>();
        if (NormalOverlay != null)
        {
            NormalOverlay.SetActive(true);
        }
        if (PausedOverlay != null)
        {
            PausedOverlay.SetActive(false);
        }

        if (WinOverlay != null)
        {
            WinOverlay.SetActive(false);
        }

        if (LoseOverlay != null)
        {
            LoseOverlay.SetActive(false);
        }

        if (ThrobberOverlay != null)
        {
            ThrobberOverlay.SetActive(false);
        }

        if (AsyncThrobberOverlay != null)
        {
            AsyncThrobberOverlay.SetActive(false);
        }

        if (AchievementsOverlay != null)
        {
            AchievementsOverlay.SetActive(false);
        }

        Pause(false);

        GlobalData.InitializeAds();
        BeginInitializeSocial();
    }

    /// <summary>
    /// Builds the table from Resources/Lang/English, then overlays the system language's file, so
    /// keys that file lacks keep the English text. If the English file is missing, nothing loads
    /// and TranslationInitialized stays false, so the next Awake tries again. If only the language
    /// file is missing, English alone is used.
    /// </summary>
    private void LoadTranslationForCurrentLanguage()
    {
        if (GlobalData.TranslationInitialized)
        {
            return;
        }

        SystemLanguage currentLanguage;
        // Unknown maps to English. Every other language keeps its own value, and its enum name
        // forms the file path, for example Lang/French.
        if (!preferredFallbacks.TryGetValue(Application.systemLanguage, out currentLanguage))
        {
            currentLanguage = Application.systemLanguage;
        }

        TextAsset langFile = Resources.Load<TextAsset>("Lang/English");
        if (langFile == null)
        {
            return;
        }
        IDictionary<string, string> mergedEn = ParseTranslationStrings(langFile.text);
        GlobalData.InitializeTranslations(mergedEn);

        if (currentLanguage != SystemLanguage.English)
        {
            langFile = Resources.Load<TextAsset>(string.Format("Lang/{0}", currentLanguage));
            if (langFile == null)
            {
                return;
            }
            IDictionary<string, string> addendum = ParseTranslationStrings(langFile.text);
            GlobalData.AppendTranslations(addendum);
        }
    }

    /// <summary>
    /// Reads one key=value per line, split at the first '=', so values may contain '='. Lines
    /// starting with '#' and lines without '=' are skipped. Blank lines disappear because newline
    /// and carriage return both split, with empty entries removed.
    /// </summary>
    private IDictionary<string, string> ParseTranslationStrings(string content)
    {
        string[] sourceLines = content.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        Dictionary<string, string> mergedTranslations = new Dictionary<string, string>();

        foreach (string item in sourceLines)
        {
            if (item.StartsWith("#"))
            {
                continue;
            }

            int idx = item.IndexOf('=');
            if (idx >= 0)
            {
                string key = item.Substring(0, idx);
                string value = item.Substring(idx + 1);

                string existing;
                // A repeated key continues the value on a new line: 'a=x' then 'a=y' yields 'x' +
                // Environment.NewLine + 'y'. This is the only way to get multi-line text, since
                // the split removes every line break.
                if (mergedTranslations.TryGetValue(key, out existing))
                {
                    existing += Environment.NewLine + value;
                    mergedTranslations[key] = existing;
                }
                else
                {
                    mergedTranslations.Add(key, value);
                }
            }
        }
        return mergedTranslations;
    }

    /// <summary>
    /// When no provider has ever been chosen (-1), the player is asked first. Positive stores 1
    /// (Google), Negative 2 (Facebook) and Cancel 0 (offline). Both branches then initialize Play
    /// Games.
    /// </summary>
    private void BeginInitializeSocial()
    {
        if (Settings.SocialApiChoice == -1)
        {
            SocialChoicePrompt(
                delegate (PromptResult res)
                {
                    switch (res)
                    {
                        case PromptResult.Positive:
                            Settings.SocialApiChoice = 1;
                            break;

                        case PromptResult.Negative:
                            Settings.SocialApiChoice = 2;
                            break;

                        case PromptResult.Cancel:
                            Settings.SocialApiChoice = 0;
                            break;
                    }

                    BeginInitializePlayGames();
                });
        }
        else
        {
            BeginInitializePlayGames();
        }
    }

    /// <summary>
    /// The throbber stays up during the attempt. On Failed the player may retry, which re-enters
    /// this method; declining marks Play Games Offline, so InitializePlayGames reports that state
    /// from then on. Either way the chain moves on to Facebook.
    /// </summary>
    private void BeginInitializePlayGames()
    {
        PushMenu(ThrobberOverlay);
        GlobalData.InitializePlayGames(
            delegate (SocialApiState result)
            {
                PopMenu();
                if (result == SocialApiState.Failed)
                {
                    SocialConnectError("Google Play",
                        delegate (PromptResult choice)
                        {
                            if (choice == PromptResult.Positive)
                            {
                                BeginInitializePlayGames();
                            }
                            else
                            {
                                GlobalData.playGamesState = SocialApiState.Offline;
                                BeginInitializeFacebook();
                            }
                        });
                }
                else
                {
                    BeginInitializeFacebook();
                }
            });
    }

    /// <summary>
    /// Same shape as the Play Games step, continuing to the save load. Declining a retry sets
    /// Facebook to Offline.
    /// </summary>
    private void BeginInitializeFacebook()
    {
        Debug.Log("Begin initialize Facebook");
        PushMenu(ThrobberOverlay);
        GlobalData.InitializeFacebook(
            delegate (SocialApiState result)
            {
                PopMenu();
                if (result == SocialApiState.Failed)
                {
                    SocialConnectError("Facebook",
                        delegate (PromptResult choice)
                        {
                            if (choice == PromptResult.Positive)
                            {
                                BeginInitializeFacebook();
                            }
                            else
                            {
                                GlobalData.facebookState = SocialApiState.Offline;
                                BeginLoadSaveData();
                            }
                        });
                }
                else
                {
                    BeginLoadSaveData();
                }
            });
    }

    /// <summary>
    /// Menu action for Google. If Google is online it offers logout; if Facebook is online it
    /// offers to switch by logging out of Facebook first; otherwise it signs in directly.
    /// </summary>
    public void LoginWithGoogle()
    {
        if (GlobalData.playGamesState == SocialApiState.Online)
        {
            SocialLogoutPrompt("Google",
                delegate (PromptResult r)
                {
                    switch (r)
                    {
                        case PromptResult.Positive:
                            PushMenu(ThrobberOverlay);
                            GlobalData.PlayGamesLogout(
                                delegate (SaveDataManager.OperationResult logoutResult, SaveData d)
                                {
                                    PopMenu();
                                });
                            break;
                    }
                });
        }
        else if (GlobalData.facebookState == SocialApiState.Online)
        {
            SingleSocialPrompt("Facebook", "Google",
                delegate (PromptResult r)
                {
                    switch (r)
                    {
                        case PromptResult.Positive:
                            PushMenu(ThrobberOverlay);
                            GlobalData.FacebookLogout(
                                delegate (SaveDataManager.OperationResult logoutResult, SaveData d)
                                {
                                    PopMenu();
                                    // Google sign-in starts only after the Facebook logout and its
                                    // save reload have finished.
                                    ActualPlayLogin();
                                });
                            break;
                    }
                });
        }
        else
        {
            ActualPlayLogin();
        }
    }

    /// <summary>
    /// Any result other than Succeeded, including a failed save load after sign-in, shows an error
    /// with a retry option.
    /// </summary>
    private void ActualPlayLogin()
    {
        PushMenu(ThrobberOverlay);
        GlobalData.PlayGamesLogin(
            delegate (SaveDataManager.OperationResult result)
            {
                PopMenu();
                if (result != SaveDataManager.OperationResult.Succeeded)
                {
                    SocialLoginError("Google Play Games", null,
                        delegate (PromptResult r)
                        {
                            if (r == PromptResult.Positive)
                            {
                                ActualPlayLogin();
                            }
                        });
                }
            });
    }

    /// <summary>
    /// Mirror of LoginWithGoogle for Facebook, with the same logout, switch and direct sign-in
    /// paths.
    /// </summary>
    public void LoginWithFacebook()
    {
        if (GlobalData.facebookState == SocialApiState.Online)
        {
            SocialLogoutPrompt("Facebook",
                delegate (PromptResult r)
                {
                    switch (r)
                    {
                        case PromptResult.Positive:
                            PushMenu(ThrobberOverlay);
                            GlobalData.FacebookLogout(
                                delegate (SaveDataManager.OperationResult logoutResult, SaveData d)
                                {
                                    PopMenu();
                                });
                            break;
                    }
                });
        }
        else if (GlobalData.playGamesState == SocialApiState.Online)
        {
            SingleSocialPrompt("Google", "Facebook",
                delegate (PromptResult r)
                {
                    switch (r)
                    {
                        case PromptResult.Positive:
                            PushMenu(ThrobberOverlay);
                            GlobalData.PlayGamesLogout(
                                delegate (SaveDataManager.OperationResult logoutResult, SaveData d)
                                {
                                    PopMenu();
                                    ActualFacebookLogin();
                                });
                            break;
                    }
                });
        }
        else
        {
            ActualFacebookLogin();
        }
    }

    private void ActualFacebookLogin()
    {
        PushMenu(ThrobberOverlay);
        GlobalData.FacebookLogin(
            delegate (int result)
            {
                PopMenu();
                // FacebookLogin reports 0 for success, 1 for an error or a failed save load, and 2
                // for a cancelled dialog. Only 1 shows an error, so cancelling is silent.
                if (result == 1)
                {
                    SocialLoginError("Facebook", GlobalData.FacebookErrorMessage,
                        delegate (PromptResult r)
                        {
                            if (r == PromptResult.Positive)
                            {
                                ActualFacebookLogin();
                            }
                        });
                }
            });
    }

    /// <summary>
    /// Final start-up step. On Failed the player can retry, which drops the cache and restarts the
    /// whole chain from BeginInitializeSocial. Otherwise the game starts with the fresh save that
    /// SaveLoaded cached on failure.
    /// </summary>
    private void BeginLoadSaveData()
    {
        PushMenu(ThrobberOverlay);
        GlobalData.GetSaveData(
            delegate (SaveDataManager.OperationResult result, SaveData data)
            {
                PopMenu();
                if (result == SaveDataManager.OperationResult.Failed)
                {
                    LoadErrorPrompt(
                        delegate (PromptResult choice)
                        {
                            switch (choice)
                            {
                                case PromptResult.Positive:
                                    GlobalData.ForgetSaveData();
                                    BeginInitializeSocial();
                                    break;

                                default:
                                    GameInitialized();
                                    break;
                            }
                        });
                }
                else
                {
                    GameInitialized();
                }
            });
    }

    public static GameController _instance;
    bool isInitialized = false;

    /// <summary>
    /// The chain can reach this more than once, through a retry or the Facebook check in Update.
    /// The flag makes the start trigger, fade-in, statistic and StartPlaying broadcast happen once
    /// per scene.
    /// </summary>
    void GameInitialized()
    {
        if (isInitialized)
        {
            return;
        }
        isInitialized = true;

        if (isGameLevel)
        {
            // The save is loaded by now, which IncrementStatistic needs.
            GlobalData.IncrementStatistic("LevelsStarted", 1);
        }

        if (mainAnim != null)
        {
            mainAnim.SetTrigger("StartGame");
        }

        if (fader != null)
        {
            fader.SetFloat("FadeInSpeed", fadeInSpeed);
            fader.SetFloat("FadeOutSpeed", fadeOutSpeed);
            fader.SetTrigger("BeginFadeIn");
        }

        if (isGameLevel)
        {
            // Records this scene's name in the cached save. It stays in memory until the next
            // Save.
            GlobalData.SaveDataCached.lastPlayedLevel = Application.loadedLevelName;
        }
        BroadcastToAll("StartPlaying");
    }

    /// <summary>
    /// RateApp 1 opens the store page directly, 0 asks the question, and 2 or any other value does
    /// nothing. RateAppDelay holds a DateTime.ToBinary value, where 0 means no pending delay.
    /// </summary>
    public void AskForGameReview()
    {
        int rate = Settings.RateApp;

        if (rate == 1)
        {
            LaunchStorePage();
        }
        else if (rate == 0)
        {
            if (Settings.RateAppDelay > 0)
            {
                DateTime rateDelayDate = DateTime.FromBinary(Settings.RateAppDelay);
                if (DateTime.UtcNow < rateDelayDate)
                {
                    return;
                }
            }
            BeginPrompt("Are you enjoying the game?\nDo you want to rate or review it?", "Yes", "Remind me later", "Don't Ask again",
            delegate (PromptResult result)
            {
                if (result == PromptResult.Positive)
                {
                    LaunchStorePage();
                }
                else if (result == PromptResult.Negative)
                {
                    // Remind me later moves the next prompt 7 days out. The next call compares
                    // this value with UtcNow.
                    Settings.RateAppDelay = DateTime.UtcNow.AddDays(7).ToBinary();
                }
                else
                {
                    Settings.RateApp = 2;
                }
            });
        }
    }

    /// <summary>
    /// Opens the store listing and stores RateApp = 1, so later calls skip the question and open
    /// the page directly.
    /// </summary>
    public void LaunchStorePage()
    {
        Application.OpenURL("market://details?id=com.dalnenogames.RollingLight.Throw");
        Settings.RateApp = 1;
    }

    /// <summary>
    /// Reaches every active object once. FindObjectsOfType returns only active objects, and only
    /// roots broadcast because BroadcastMessage already walks their children. DontRequireReceiver
    /// lets objects without the method pass silently.
    /// </summary>
    public void BroadcastToAll(string message)
    {
        foreach (Transform t in FindObjectsOfType<Transform>())
        {
            if (t.parent == null)
            {
                t.BroadcastMessage(message, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// Same traversal as the overload above, passing value as the single argument to each receiver.
    /// </summary>
    public void BroadcastToAll(string message, object value)
    {
        foreach (Transform t in FindObjectsOfType<Transform>())
        {
            if (t.parent == null)
            {
                t.BroadcastMessage(message, value, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public void ShowAchievementUI()
    {
        GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
    }

    /// <summary>
    /// Per-frame housekeeping: reapply the expected time scale, and add unscaled time to play time
    /// so paused time still counts. Then expire old ad records, repair the Facebook state and run
    /// queued async work.
    /// </summary>
    private void Update()
    {
        Time.timeScale = expectedTimeScale;
        GlobalData.AddElapsed(Time.unscaledDeltaTime);

        var data = GlobalData.SaveDataCached;
        if (data != null)
        {
            int changes = 0;

            // The index advances only when nothing was removed, since RemoveAt shifts the next
            // item into slot i.
            for (int i = 0; i < data.watchedAdTimes.Count; )
            {
                // An ad watched at 10:00 stops counting at 10:00 the next day, lowering the total
                // checked against DailyAdsLimit.
                if (data.watchedAdTimes[i].AddHours(24.0) < DateTime.UtcNow)
                {
                    data.watchedAdTimes.RemoveAt(i);
                    changes++;
                }
                else
                {
                    i++;
                }
            }

            // Saves only when something expired. The scene-change delay holds any pending scene
            // load until the write completes.
            if (changes > 0)
            {
                BeginDelaySceneChange();
                GlobalData.SaveDataCached.Save(
                    delegate (SaveDataManager.OperationResult result)
                    {
                        EndDelaySceneChange();
                    });
            }
        }

        // A live Facebook token with Facebook as the stored choice, but a state other than Online,
        // is trusted. The state is set Online and the cached save is dropped and reloaded, which
        // imports the Facebook web data.
        if (GlobalData.facebookState != SocialApiState.Online && Facebook.Unity.AccessToken.CurrentAccessToken != null && Settings.SocialApiChoice == 2)
        {
            Debug.LogWarning("Facebook token detected, but online status mismatched, FIXING");
            GlobalData.facebookState = SocialApiState.Online;
            GlobalData.ForgetSaveData();
            BeginLoadSaveData();
        }

        Delegate d;
        // Drained completely each frame, including items enqueued by the items run here.
        while (PendingAsyncOperations.TryDequeue(out d))
        {
            d.DynamicInvoke();
        }
    }

    /// <summary>
    /// Reward for a finished ad: closes the top menu, opens a 15-minute window with a limit of 10
    /// and logs the ad time. It then performs the blocked undo, which now passes because
    /// RemainingExtraTime is positive. The save holds any scene change until written.
    /// </summary>
    public void AddExtraUndoTime()
    {
        PopMenu();

        GlobalData.SaveDataCached.extraTimeLimit = DateTime.UtcNow.AddMinutes(ExtraUndoTimeMinutes);
        GlobalData.SaveDataCached.watchedAdTimes.Add(DateTime.UtcNow);
        PerformUndo();

        BeginDelaySceneChange();
        GlobalData.SaveDataCached.Save(
            delegate (SaveDataManager.OperationResult result)
            {
                EndDelaySceneChange();
            });
    }

    /// <summary>
    /// Marks the start of one undo step. PerformUndo reverts everything recorded after this marker
    /// as a single step.
    /// </summary>
    public void RecordGroupBegin()
    {
        undoInfo.Push(UndoInfo.RecordGroupBegin());
    }

    public void RecordBeforeActivation(GameObject value)
    {
        undoInfo.Push(UndoInfo.RecordBeforeActivation(value));
    }

    /// <summary>
    /// Called by the TotalPower setter, so power changes need no separate recording.
    /// </summary>
    public void RecordBeforePowerChange()
    {
        undoInfo.Push(UndoInfo.RecordBeforePowerChange(this));
    }

    public void RecordBeforePositionChange(GameObject o)
    {
        undoInfo.Push(UndoInfo.RecordBeforePositionChange(o));
    }

    public void RecordBeforeEndStar()
    {
        undoInfo.Push(UndoInfo.RecordBeforeEndStar(this));
    }

    public void RecordBeforeGoldStar()
    {
        undoInfo.Push(UndoInfo.RecordBeforeGoldStar(this));
    }

    /// <summary>
    /// Checks run in order. At 10 charges a final notice is shown and nothing is undone. Past 3
    /// charges with no extra time, an ad offer appears, or a one-time notice at the daily ad limit.
    /// Only then is the undo itself performed.
    /// </summary>
    public void PerformUndo()
    {
        if (chargesUsed >= MaxChargesPerLevelExtra)
        {
            BeginPrompt(
                GlobalData.GetTranslatedString(
                    "error.undoLimitMax.title",
                    "You have reached the maximum undos for this level. More extensions are not possible."),
                GlobalData.GetTranslatedString(
                    "error.undoLimitMax.ok",
                    "Ok"),
                null,
                null,
                delegate (PromptResult choice)
                {
                });
            return;
        }

        // Example with 3 used and no ad window: under 20 ads in 24h, the ad offer is shown. At 20
        // or more, the notice is shown once and its Ok reruns this method, which then skips both
        // branches and undoes, up to 10 charges.
        if (GlobalData.RemainingExtraTime <= 0 &&
            chargesUsed >= MaxChargesPerLevel &&
            chargesUsed < MaxChargesPerLevelExtra)
        {
            if (GlobalData.SaveDataCached.watchedAdTimes.Count >= DailyAdsLimit)
            {
                if (!GlobalData.TooManyAdsMessageShown)
                {
                    GlobalData.TooManyAdsMessageShown = true;
                    BeginPrompt(
                        GlobalData.GetTranslatedString(
                            "error.tooManyAds.title",
                            "You have watched a lot of Ads in the last 24h, your undos will remain unlocked for now."),
                        GlobalData.GetTranslatedString(
                            "error.tooManyAds.ok",
                            "Ok"),
                        null,
                        null,
                        delegate (PromptResult choice)
                        {
                            PerformUndo();
                        });
                    return;
                }
            }
            else
            {
                BeginPrompt(
                    GlobalData.GetTranslatedString(
                        "error.undoLimitAd.title",
                        "You have reached the maximum undos for this level. But you can extend the limit for a while by watching a Video Ad."),
                    GlobalData.GetTranslatedString(
                        "error.undoLimitAd.ok",
                        "Play Ad"),
                    null,
                    GlobalData.GetTranslatedString(
                        "error.undoLimitAd.cancel",
                        "Cancel"),
                    delegate (PromptResult choice)
                    {
                        switch (choice)
                        {
                            case PromptResult.Positive:
                                VideoAdPopup(
                                    "rewardedVideo",
                                    adResult =>
                                    {
                                        // Only a fully watched ad grants time. Skipped and Failed
                                        // leave the limit unchanged.
                                        if (adResult == ShowState.Finished)
                                        {
                                            AddExtraUndoTime();
                                        }
                                    }
                                    );
                                break;
                        }
                    });
                return;
            }
        }

        // Undoing from the pause or lose screen closes that screen so play resumes. Any other top
        // menu stays open.
        if (menus.Count > 0)
        {
            if (menus.Peek() == PausedOverlay ||
                menus.Peek() == LoseOverlay)
            {
                PopMenu();
            }
        }

        // The charge is counted before anything is reverted, and the statistic counts every undo
        // performed.
        chargesUsed++;
        GlobalData.IncrementStatistic("UndosPerformed", 1);

        // Pops and restores entries, newest first, until a GroupBegin marker returns true. A
        // marker must lie below the restored entries, because Pop on an empty stack throws.
        while (true)
        {
            UndoInfo info = undoInfo.Pop();
            if (info.PerformAction())
            {
                break;
            }
        }
        // Lets scene objects refresh after their state has been rewritten.
        BroadcastToAll("AfterUndo");
    }

    /// <summary>
    /// A new popup object is created per request, and zoneId and callback are handed to its ShowAd.
    /// </summary>
    public void VideoAdPopup(string zoneId, Action<ShowState> callback)
    {
        GameObject o = Instantiate(VideoAdPopupPrefab);
        ShowVideoAdPopup popup = o.GetComponent<ShowVideoAdPopup>();
        popup.ShowAd(zoneId, callback);
    }

    /// <summary>
    /// PassingThrough is stored in GlobalData.LevelMenuMode, which outlives the scene load. The top
    /// menu is closed once the fade starts.
    /// </summary>
    public void FadeToMenuNext()
    {
        FadeToScene("LevelMenu", GlobalGameData.LevelMenuStyle.PassingThrough);
        PopMenu();
    }

    public void FadeToMenu()
    {
        FadeToScene("LevelMenu");
        PopMenu();
    }

    /// <summary>
    /// BeforeRestart is broadcast before fading to the current build index.
    /// </summary>
    public void FadeToRestart()
    {
        BroadcastToAll("BeforeRestart");
        FadeToScene(Application.loadedLevel);
        PopMenu();
    }

    public void FadeToNext()
    {
        FadeToScene(Application.loadedLevel + 1);
        PopMenu();
    }

    public void FadeToStart()
    {
        FadeToScene("LevelMenu");
        PopMenu();
    }

    public void FadeToScene(int levelNumber)
    {
        FadeToScene(levelNumber, GlobalGameData.LevelMenuStyle.Normal);
    }

    public void FadeToScene(string levelName)
    {
        FadeToScene(levelName, GlobalGameData.LevelMenuStyle.Normal);
    }

    /// <summary>
    /// The FadeToScene overloads only record the target and mode, then start the fade. The actual
    /// load is left to ProceedToNextScene.
    /// </summary>
    public void FadeToScene(int levelNumber, GlobalGameData.LevelMenuStyle mode)
    {
        GlobalData.LevelMenuMode = mode;
        nextLevelToLoad = levelNumber;
        Fade();
    }

    public void FadeToScene(string levelName, GlobalGameData.LevelMenuStyle mode)
    {
        GlobalData.LevelMenuMode = mode;
        nextLevelToLoadByName = levelName;
        Fade();
    }

    /// <summary>
    /// Blocks pausing, starts the fader's fade-out and freezes the scene. Bodies become kinematic
    /// and 2D colliders and Follow2D components are disabled, so nothing moves or collides under
    /// physics while the screen fades.
    /// </summary>
    private void Fade()
    {
        disablePausing = true;
        fader.SetTrigger("BeginFadeOut");

        foreach (Rigidbody2D rb in GameObject.FindObjectsOfType<Rigidbody2D>())
        {
            rb.isKinematic = true;
        }
        foreach (Collider2D c in GameObject.FindObjectsOfType<Collider2D>())
        {
            c.enabled = false;
        }
        foreach (Follow2D f in GameObject.FindObjectsOfType<Follow2D>())
        {
            f.enabled = false;
        }
    }

    public void PushAchievementsMenu()
    {
        PushMenu(AchievementsOverlay);
    }

    public void PushPauseMenu()
    {
        if (!disablePausing)
        {
            PushMenu(PausedOverlay);
        }
    }

    /// <summary>
    /// The menu is shown first, then the record is saved. The save's scene-change delay keeps any
    /// scene load waiting until the write finishes.
    /// </summary>
    public void PushWinMenu()
    {
        PushMenu(WinOverlay);
        RecordLevelWin();
    }

    /// <summary>
    /// Merges this run into the level's record, keeping the best: bestScore and stars take the
    /// maximum, hasGoldStar is ORed, and starsGold rises only on gold-star runs. For example, a
    /// saved 2 stars and 180 plus a run of 1 star and 250 stores 2 stars and 250. changeCount grows
    /// on every win.
    /// </summary>
    private void RecordLevelWin()
    {
        BeginDelaySceneChange();

        var game = GlobalData;
        var saveData = game.SaveDataCached;
        SaveData.LevelData levelData;
        if (!saveData.GetLevelData(Application.loadedLevelName, out levelData))
        {
            levelData = new SaveData.LevelData(Application.loadedLevelName);
        }
        levelData.bestScore = Math.Max(levelData.bestScore, Score);
        levelData.hasGoldStar |= GoldStar;
        if (GoldStar)
        {
            levelData.starsGold = Math.Max(levelData.starsGold, StarCount);
        }
        levelData.stars = Math.Max(levelData.stars, StarCount);
        levelData.changeCount++;
        saveData.UpdateLevelRecord(levelData);
        GlobalData.SendLatestRecord(levelData);

        // Refreshes the totals from the updated save, which runs the star and gold-star
        // achievement checks.
        game.RefreshStatistic("TotalStarsGot", game.TotalStars);
        game.RefreshStatistic("GoldStarsGot", game.TotalGoldStars);
        game.IncrementStatistic("LevelsCompleted", 1);

        game.CheckCompletionProgress();

        // The delay ends when the save callback fires, whatever the result.
        saveData.Save(
            delegate (SaveDataManager.OperationResult result)
            {
                EndDelaySceneChange();
            });
    }

    public void PushLoseMenu()
    {
        GlobalData.IncrementStatistic("LevelsLost", 1);
        PushMenu(LoseOverlay);
    }

    /// <summary>
    /// Going to the background opens the pause menu only when no menu is open and pausing is
    /// allowed. Returning while Facebook is online reruns FB.Init with ActivateApp as its
    /// completion. InitializeFacebook also calls this from the SDK's hide callback.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (PausedOverlay != null && menus.Count == 0)
            {
                PushPauseMenu();
            }
        }

        if (!pauseStatus &&
                GlobalData.facebookState == SocialApiState.Online)
        {
            Facebook.Unity.FB.Init(Facebook.Unity.FB.ActivateApp);
        }
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// The lock lets save callbacks end a delay from any thread while Update or UI code requests a
    /// scene load.
    /// </summary>
    readonly object sceneLock = new object();
    /// <summary>
    /// Number of operations currently holding the scene change. Holds can nest.
    /// </summary>
    int delaySceneChangeLevel = 0;
    /// <summary>
    /// Set when a load was requested during a delay, so the last EndDelaySceneChange replays it.
    /// </summary>
    bool sceneChangeDelayed = false;

    /// <summary>
    /// Each call must pair with one BeginDelaySceneChange. With two saves in flight and a load
    /// requested, the count is 2 and the flag is set; the first end leaves 1, and the second
    /// reaches 0, hides the throbber and queues ProceedToNextScene for Update.
    /// </summary>
    public void EndDelaySceneChange()
    {
        lock (sceneLock)
        {
            if (--delaySceneChangeLevel == 0)
            {
                AsyncThrobberOverlay.SetActive(false);
                if (sceneChangeDelayed)
                {
                    PendingAsyncOperations.Enqueue(new Action(ProceedToNextScene));
                }
            }
        }
    }

    /// <summary>
    /// The first holder clears any stale deferred load and shows the async throbber. Later holders
    /// only add to the count.
    /// </summary>
    public void BeginDelaySceneChange()
    {
        lock (sceneLock)
        {
            if (delaySceneChangeLevel == 0)
            {
                sceneChangeDelayed = false;
                AsyncThrobberOverlay.SetActive(true);
            }
            ++delaySceneChangeLevel;
        }
    }

    /// <summary>
    /// While a delay is held, this only records the request. Otherwise it loads by name when one is
    /// set, else by build index.
    /// </summary>
    public void ProceedToNextScene()
    {
        lock (sceneLock)
        {
            if (delaySceneChangeLevel > 0)
            {
                sceneChangeDelayed = true;
                return;
            }
        }

        if (string.IsNullOrEmpty(nextLevelToLoadByName))
        {
            Application.LoadLevel(nextLevelToLoad);
        }
        else
        {
            Application.LoadLevel(nextLevelToLoadByName);
        }
    }

    /// <summary>
    /// The cursor is free and visible when the mouse is enabled or the game is paused, and locked
    /// and hidden otherwise.
    /// </summary>
    public void Pause(bool pause)
    {
        expectedTimeScale = pause ? 0 : currentGameSpeed;
        Time.timeScale = expectedTimeScale;
        BroadcastToAll(pause ? "OnPauseGame" : "OnResumeGame");
        if (enableMouse || pause)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    /// <summary>
    /// The first menu pauses the game and hides the normal overlay. The menu's first Button gets
    /// focus, so keyboard or gamepad navigation works at once.
    /// </summary>
    public void PushMenu(GameObject menu)
    {
        if (menus.Count == 0)
        {
            Pause(true);
            if (NormalOverlay != null)
            {
                NormalOverlay.SetActive(false);
            }
        }
        menu.SetActive(true);
        menus.Push(menu);

        if (eventSystem != null)
        {
            Button b = menu.GetComponentInChildren<Button>();
            if (b != null)
            {
                eventSystem.SetSelectedGameObject(b.gameObject);
            }
        }
    }

    public void PopMenu()
    {
        PopTopMenu();
    }

    /// <summary>
    /// Returns the removed menu, or null when the stack is empty. Emptying the stack clears focus,
    /// resumes play and shows the normal overlay; otherwise focus moves to the first Button of the
    /// new top menu.
    /// </summary>
    public GameObject PopTopMenu()
    {
        GameObject result = null;
        if (menus.Count > 0)
        {
            result = menus.Pop();
            result.SetActive(false);
        }

        if (menus.Count == 0)
        {
            if (eventSystem != null)
            {
                eventSystem.SetSelectedGameObject(null);
            }
            Pause(false);
            if (NormalOverlay != null)
            {
                NormalOverlay.SetActive(true);
            }
        }
        else if (eventSystem != null)
        {
            Button b = menus.Peek().GetComponentInChildren<Button>();
            if (b != null)
            {
                eventSystem.SetSelectedGameObject(b.gameObject);
            }
        }
        return result;
    }

    /// <summary>
    /// The id doubles as the fallback format string when no translation exists, and args fill its
    /// placeholders.
    /// </summary>
    public void GetStringTranslated(Text control, string id, string[] args)
    {
        control.text = string.Format(GetTranslatedString(id, id), args);
    }

    /// <summary>
    /// Reaching the end star ends the level: pausing is blocked and the win menu is shown.
    /// </summary>
    public void ActivatePiece(PieceOfLight piece)
    {
        if (piece.isEndStar)
        {
            disablePausing = true;
            PushWinMenu();
        }
    }

    /// <summary>
    /// Old flag values are recorded before they change, and TotalPower's setter records power, so
    /// one undo restores all three. End stars give no power, gold stars give 8 and other pieces 1.
    /// </summary>
    public void GotPiece(PieceOfLight piece)
    {
        GlobalData.IncrementStatistic("PiecesGot", 1);
        if (piece.isEndStar)
        {
            RecordBeforeEndStar();
            HasEndStar = true;
        }

        if (piece.isGoldStar)
        {
            RecordBeforeGoldStar();
            GoldStar = true;
        }

        if (!piece.isEndStar)
        {
            TotalPower += piece.isGoldStar ? 8 : 1;
        }
    }

    /// <summary>
    /// Set by GotPiece and restored by the undo log.
    /// </summary>
    public bool HasEndStar { get; internal set; }

    internal bool IsTopMenu(GameObject menu)
    {
        // Peek is the top of the stack, the menu pushed last.
        return menus.Count > 0 && menus.Peek() == menu;
    }

    /// <summary>
    /// Per-provider connection state. Uninitialized and Failed let InitializePlayGames and
    /// InitializeFacebook run again; any other state is reported back as is.
    /// </summary>
    public enum SocialApiState
    {
        Uninitialized,
        Authenticating,
        Failed,
        Offline,
        Online,
    }

    /// <summary>
    /// Process-wide state reached through GameController.GlobalData: translations, social states,
    /// the cached save, statistics with their achievement checks, and render texture setup. Members
    /// that read saveData need a loaded save.
    /// </summary>
    public class GlobalGameData
    {
        /// <summary>
        /// How a scaled render size is rounded: not at all, down to a power of two, or up to one.
        /// </summary>
        enum PowerOfTwoMode
        {
            None,
            LowerPower,
            UpperPower,
        }

        /// <summary>
        /// Render size rule for one quality level: a factor applied to the camera size, then a
        /// rounding mode.
        /// </summary>
        struct ScaleLevel
        {
            public PowerOfTwoMode PowerOfTwo;
            public float ScaleCoef;

            public ScaleLevel(PowerOfTwoMode mode, float coef)
            {
                PowerOfTwo = mode;
                ScaleCoef = coef;
            }

            public static ScaleLevel One()
            {
                return new ScaleLevel(PowerOfTwoMode.None, 1f);
            }

            public static ScaleLevel FreeScale(float coef)
            {
                return new ScaleLevel(PowerOfTwoMode.None, coef);
            }

            public static ScaleLevel LowerPower(float coef)
            {
                return new ScaleLevel(PowerOfTwoMode.LowerPower, coef);
            }

            public static ScaleLevel UpperPower(float coef)
            {
                return new ScaleLevel(PowerOfTwoMode.UpperPower, coef);
            }
        }

        /// <summary>
        /// Light texture size for one quality level: either the color texture's size or a fixed
        /// width and height.
        /// </summary>
        struct LightDetail
        {
            public readonly bool AsScreen;
            public readonly int Width;
            public readonly int Height;

            public LightDetail(bool same, int w, int h)
            {
                AsScreen = same;
                Width = w;
                Height = h;
            }

            public static LightDetail SameAsScreen()
            {
                return new LightDetail(true, 0, 0);
            }

            public static LightDetail FixedSize(int width, int height)
            {
                return new LightDetail(false, width, height);
            }
        }

        readonly Dictionary<string, string> TranslationTable = new Dictionary<string, string>();

        /// <summary>
        /// Indexed by the QualitySettings quality level. Level 0 renders at 90% rounded down to
        /// powers of two; level 1 renders at full camera size.
        /// </summary>
        ScaleLevel[] Levels = new ScaleLevel[]
        {
            ScaleLevel.LowerPower(0.9f),
            ScaleLevel.One(),
        };

        /// <summary>
        /// Light size per quality level: 256x128 at level 0, and the color texture's size at level
        /// 1.
        /// </summary>
        LightDetail[] LightDetails = new LightDetail[]
        {
            LightDetail.FixedSize(256, 128),
            LightDetail.SameAsScreen(),
        };

        public SocialApiState playGamesState;
        public SocialApiState facebookState;
        SaveData saveData;
        private bool renderTexturesInitialized;
        public LevelMenuStyle LevelMenuMode;
        bool prefsInitialized;

        public enum LevelMenuStyle
        {
            Normal,
            PassingThrough,
        }

        /// <summary>
        /// Null until a load finishes, and again after ForgetSaveData.
        /// </summary>
        public SaveData SaveDataCached
        {
            get
            {
                return saveData;
            }
        }

        /// <summary>
        /// Drops the cached save, so the next GetSaveData loads it again.
        /// </summary>
        public void ForgetSaveData()
        {
            saveData = null;
        }

        /// <summary>
        /// playTime is the seconds that AddElapsed adds each frame.
        /// </summary>
        public TimeSpan CumulativeElapsedGameTime
        {
            get
            {
                return TimeSpan.FromSeconds(saveData.playTime);
            }
        }

        public bool HasSupportBeenShown { get; internal set; }

        /// <summary>
        /// Seconds until the ad-granted extra time ends; zero or negative once it has expired.
        /// Needs a loaded save.
        /// </summary>
        public float RemainingExtraTime
        {
            get
            {
                return (float)(saveData.extraTimeLimit - DateTime.UtcNow).TotalSeconds;
            }
        }

        /// <summary>
        /// Set once the daily-ad notice has been shown. It is kept only in this object, not in the
        /// save.
        /// </summary>
        public bool TooManyAdsMessageShown { get; internal set; }
        public bool TranslationInitialized;

        public GlobalGameData()
        {
            LevelMenuMode = LevelMenuStyle.Normal;
        }

        /// <summary>
        /// The 25 base levels. Gold-star totals, minimum stars and completion consider only these
        /// names.
        /// </summary>
        private static readonly HashSet<string> OriginalLevels = new HashSet<string>()
        {
            "W0L1","W0L2","W0L3","W0L4","W0L5",
            "W1L1","W1L2","W1L3","W1L4","W1L5",
            "W2L1","W2L2","W2L3","W2L4","W2L5",
            "W3L1","W3L2","W3L3","W3L4","W3L5",
            "W4L1","W4L2","W4L3","W4L4","W4L5",
        };

        /// <summary>
        /// Stars summed over every level record, including levels outside OriginalLevels.
        /// </summary>
        public int TotalStars
        {
            get
            {
                return saveData.Levels.Sum(level => level.stars);
            }
        }

        public int TotalGoldStars
        {
            get
            {
                return saveData.Levels.Where(l => OriginalLevels.Contains(l.levelName)).Count(level => level.hasGoldStar);
            }
        }

        /// <summary>
        /// Lowest star count across the base levels, capped at 3. Any base level without a record
        /// gives 0; if all 25 have records and the lowest holds 2 stars, the result is 2.
        /// </summary>
        public int MinStarsPerLevel
        {
            get
            {
                int result = 3;
                foreach (var level in OriginalLevels)
                {
                    SaveData.LevelData data;
                    if (saveData.GetLevelData(level, out data))
                    {
                        result = Mathf.Min(result, data.stars);
                    }
                    else
                    {
                        result = 0;
                        break;
                    }
                }
                return result;
            }
        }

        public string FacebookErrorMessage { get; internal set; }

        /// <summary>
        /// Settings.Initialize runs once per process, even though every scene's Awake calls this.
        /// </summary>
        public void InitializePreferences()
        {
            if (prefsInitialized)
            {
                return;
            }
            prefsInitialized = true;
            Settings.Initialize();
        }

        /// <summary>
        /// Skips time while no save is loaded.
        /// </summary>
        public void AddElapsed(float time)
        {
            if (saveData != null)
            {
                saveData.playTime += time;
            }
        }

        /// <summary>
        /// With a cached save the callback runs synchronously. Otherwise the loading text shows
        /// until LoadSave reports back.
        /// </summary>
        public void GetSaveData(Action<SaveDataManager.OperationResult, SaveData> callback)
        {
            if (saveData != null)
            {
                callback(SaveDataManager.OperationResult.Succeeded, saveData);
            }
            else
            {
                if (GameController._instance.loadingStatusMessage != null)
                {
                    GameController._instance.loadingStatusMessage.text = GetTranslatedString("loading.message.saveData", "Loading Save Data...");
                }
                LoadSave((r, d) =>
                    {
                        if (GameController._instance.loadingStatusMessage != null)
                        {
                            GameController._instance.loadingStatusMessage.text = string.Empty;
                        }
                        callback(r, d);
                    });
            }
        }

        /// <summary>
        /// Loads the local save first, then continues on the main thread. When it loaded and a social
        /// provider is online, its cloud data is merged through LoadWebSaveData. Otherwise the local
        /// result goes straight to SaveLoaded.
        /// </summary>
        public void LoadSave(Action<SaveDataManager.OperationResult, SaveData> callback)
        {
            SaveDataManager.GetLocalManager().LoadSave(
                delegate (SaveDataManager.OperationResult r, SaveData d)
                {
                    PendingAsyncOperations.Enqueue(
                        new Action(
                        delegate
                        {
                            if (r != SaveDataManager.OperationResult.Succeeded)
                            {
                                SaveLoaded(r, d, callback);
                            }
                            else if (playGamesState == SocialApiState.Online)
                            {
                                SaveDataManager.GetPlayManager().LoadSave(
                                    (playResult, playData) =>
                                    {
                                        // Play Games cloud data is merged with the web save, then
                                        // checked against the account ids in the local save.
                                        LoadWebSaveData(d, playData, (mergeResult, mergedData) => SaveLoaded(mergeResult, mergedData, callback));
                                    });
                            }
                            else if (facebookState == SocialApiState.Online)
                            {
                                // For Facebook a new empty save is passed as playData, so after
                                // merging it holds only the imported web data.
                                LoadWebSaveData(d, new SaveData(true), (mergeResult, mergedData) => SaveLoaded(mergeResult, mergedData, callback));
                            }
                            else
                            {
                                Debug.Log("Loading saves, Facebook state is " + facebookState);
                                SaveLoaded(r, d, callback);
                            }
                        }));
                });
        }

        /// <summary>
        /// Sets saveData from a load result and forwards it. Cancel with a provider online logs
        /// that provider out, which reloads without it, and a successful reload is cached and
        /// passed on. NothingToLoad caches a fresh save and reports Succeeded, while other failures
        /// cache a fresh save but still report the failure.
        /// </summary>
        private void SaveLoaded(SaveDataManager.OperationResult result, SaveData data, Action<SaveDataManager.OperationResult, SaveData> callback)
        {
            if (result == SaveDataManager.OperationResult.Cancel)
            {
                Debug.Log("Load canceled");
                if (facebookState == SocialApiState.Online)
                {
                    FacebookLogout(
                        delegate (SaveDataManager.OperationResult r, SaveData d)
                        {
                            if (r == SaveDataManager.OperationResult.Succeeded)
                            {
                                saveData = d;
                                callback(r, d);
                            }
                            else
                            {
                                // If the reload after logout fails, the caller gets the original
                                // Cancel result and data.
                                PendingAsyncOperations.Enqueue(
                                    new Action(delegate
                                    {
                                        callback(result, data);
                                    }));
                            }
                        });
                    return;
                }
                else if (playGamesState == SocialApiState.Online)
                {
                    PlayGamesLogout(
                        delegate (SaveDataManager.OperationResult r, SaveData d)
                        {
                            if (r == SaveDataManager.OperationResult.Succeeded)
                            {
                                saveData = d;
                                callback(r, d);
                            }
                            else
                            {
                                PendingAsyncOperations.Enqueue(
                                    new Action(delegate
                                    {
                                        callback(result, data);
                                    }));
                            }
                        });
                    return;
                }
            }
            else if (result == SaveDataManager.OperationResult.NothingToLoad)
            {
                Debug.Log("Nothing to load");
                SaveData fresh = new SaveData(true);
                saveData = fresh;
                // The callback is queued, so it runs on a later Update pass rather than inside
                // this call.
                PendingAsyncOperations.Enqueue(
                    new Action(
                        delegate
                        {
                            callback(SaveDataManager.OperationResult.Succeeded, fresh);
                        }));

                return;
            }
            else if (result != SaveDataManager.OperationResult.Succeeded)
            {
                Debug.Log("Load failed");
                saveData = new SaveData(true);
            }
            else
            {
                Debug.Log("Load successful");
                saveData = data;
            }
            PendingAsyncOperations.Enqueue(
                new Action(
                    delegate
                    {
                        callback(result, data);
                    }));
        }

        /// <summary>
        /// Fetches web data for whichever provider ids are online and folds it into playData, then
        /// decides by the ids stored in the local save. A matching id merges the cloud data into
        /// the local save; an online id the local save lacks asks to link. Anything else, such as a
        /// local save tied to another account, asks to overwrite.
        /// </summary>
        void LoadWebSaveData(SaveData localData, SaveData playData, Action<SaveDataManager.OperationResult, SaveData> callback)
        {
            string facebookId = null;
            string googlePlayId = null;

            if (facebookState == SocialApiState.Online)
            {
                facebookId = GetFacebookId();
            }

            if (playGamesState == SocialApiState.Online)
            {
                googlePlayId = GetPlayGamesId();
            }
            Debug.LogFormat("LoadWebSaveData for {0}{1} with local?{2} play?{3}", facebookId, googlePlayId, localData != null, playData != null);

            WebSaveApi webSave = new WebSaveApi();
            webSave.ImportSaveData(facebookId, googlePlayId,
                delegate (SaveDataManager.OperationResult r, SaveData d)
                {
                    if (d != null)
                    {
                        Debug.Log("Web data acquired, merging with play data");
                        playData.MergeWith(d);
                    }

                    // If the local save has Facebook id A and the player signs into A, the data
                    // merges. Signing into B, when the local save already has an id, leads to the
                    // overwrite prompt. A local save with no ids leads to the link prompt.
                    bool hasFacebookId = localData.facebookId != null;
                    bool hasGooglePlayId = localData.googlePlayId != null;
                    bool facebookMatch = hasFacebookId && localData.facebookId == facebookId;
                    bool playGamesMatch = hasGooglePlayId && localData.googlePlayId == googlePlayId;

                    // Must either have the same data, or have nothing and use incoming data

                    if (facebookMatch || playGamesMatch)
                    {
                        Debug.Log("Data match, merging");
                        localData.MergeWith(playData);
                        localData.Save(
                            (saveResult) =>
                            {
                                callback(SaveDataManager.OperationResult.Succeeded, localData);
                            });
                    }
                    else if (facebookId != null && !hasFacebookId || googlePlayId != null && !hasGooglePlayId)
                    {
                        Debug.Log("Data mismatch, asking to link");
                        PromptLinkSaves(localData, playData, callback);
                    }
                    else
                    {
                        Debug.Log("Data mismatch, asking to overwrite");
                        PromptOverwrite(playData, callback);
                    }
                });
        }

        /// <summary>
        /// With both providers online, Google is named because the second check wins. Positive
        /// merges cloud into local and keeps local; Negative saves the cloud copy as the local
        /// save. Cancel returns Cancel, which makes SaveLoaded log the provider out.
        /// </summary>
        private void PromptLinkSaves(SaveData local, SaveData cloud, Action<SaveDataManager.OperationResult, SaveData> callback)
        {
            string apiName = null;
            if (facebookState == SocialApiState.Online)
            {
                apiName = "Facebook";
            }
            if (playGamesState == SocialApiState.Online)
            {
                apiName = "Google";
            }

            GameController._instance.BeginPrompt(
                string.Format(GetTranslatedString("save.merge.title",
                    "Do you want to link the local save to the {0} account?"), apiName),
                GetTranslatedString("save.merge.merge",
                    "Link and Merge"),
                GetTranslatedString("save.merge.overwrite",
                    "Overwrite Local Data"),
                GetTranslatedString("save.merge.cancel",
                    "Cancel Login"),
                delegate (PromptResult r)
                {
                    switch (r)
                    {
                        case PromptResult.Positive:
                            local.MergeWith(cloud);
                            local.Save(
                                (saveResult) =>
                                {
                                    callback(SaveDataManager.OperationResult.Succeeded, local);
                                });
                            break;

                        case PromptResult.Negative:
                            cloud.Save(
                                (saveResult) =>
                                {
                                    callback(SaveDataManager.OperationResult.Succeeded, cloud);
                                });
                            break;

                        case PromptResult.Cancel:
                            callback(SaveDataManager.OperationResult.Cancel, cloud);
                            break;
                    }
                });
        }

        /// <summary>
        /// No Positive text is given, so Positive and Negative both keep the cloud copy. Cancel
        /// returns Cancel, as in PromptLinkSaves.
        /// </summary>
        private void PromptOverwrite(SaveData cloud, Action<SaveDataManager.OperationResult, SaveData> callback)
        {
            string apiName = null;
            if (facebookState == SocialApiState.Online)
            {
                apiName = "Facebook";
            }
            if (playGamesState == SocialApiState.Online)
            {
                apiName = "Google";
            }

            GameController._instance.BeginPrompt(
                string.Format(GetTranslatedString("save.overwrite.title",
                    "Local data is for a different {0} account. Overwrite?"), apiName),
                null,
                GetTranslatedString("save.overwrite.overwrite",
                    "Overwrite Local Data"),
                GetTranslatedString("save.overwrite.cancel",
                    "Cancel Login"),
                delegate (PromptResult r)
                {
                    switch (r)
                    {
                        case PromptResult.Positive:
                        case PromptResult.Negative:
                            cloud.Save(
                                (saveResult) =>
                                {
                                    callback(SaveDataManager.OperationResult.Succeeded, cloud);
                                });
                            break;

                        case PromptResult.Cancel:
                            callback(SaveDataManager.OperationResult.Cancel, cloud);
                            break;
                    }
                });
        }

        /// <summary>
        /// Runs once, unless the last sign-in failed. Later calls report the cached state. Sign-in is
        /// attempted only when Google is the stored choice.
        /// </summary>
        public void InitializePlayGames(Action<SocialApiState> callback)
        {
            if (playGamesState != SocialApiState.Uninitialized && playGamesState != SocialApiState.Failed)
            {
                callback(playGamesState);
                return;
            }

            // The platform is configured with Saved Games enabled before any sign-in.
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
                .EnableSavedGames()
                .Build();
            PlayGamesPlatform.InitializeInstance(config);

            if (Settings.SocialApiChoice == 1)
            {
                PlayGamesLogin(result =>
                    {
                        if (result != SaveDataManager.OperationResult.Succeeded)
                        {
                            // A failed sign-in or save load becomes Failed, which lets
                            // BeginInitializePlayGames offer a retry.
                            playGamesState = SocialApiState.Failed;
                        }
                        callback(playGamesState);
                    });
            }
            else
            {
                playGamesState = SocialApiState.Offline;
                callback(playGamesState);
            }
        }

        /// <summary>
        /// Sets Authenticating, then either reuses an existing session or shows sign-in. After
        /// sign-in the save is reloaded with cloud data. If that load fails, the player is signed
        /// out and the choice reset to 0.
        /// </summary>
        public void PlayGamesLogin(Action<SaveDataManager.OperationResult> callback)
        {
            playGamesState = SocialApiState.Authenticating;
            if (GameController._instance.loadingStatusMessage != null)
            {
                GameController._instance.loadingStatusMessage.text = GetTranslatedString("loading.message.social", "Connecting to Google Play...");
            }
            if (PlayGamesPlatform.Instance.IsAuthenticated())
            {
                if (GameController._instance.loadingStatusMessage != null)
                {
                    GameController._instance.loadingStatusMessage.text = string.Empty;
                }
                playGamesState = SocialApiState.Online;
                LoadSave(
                    delegate (SaveDataManager.OperationResult result, SaveData data)
                    {
                        if (result != SaveDataManager.OperationResult.Succeeded)
                        {
                            playGamesState = SocialApiState.Offline;
                            PlayGamesPlatform.Instance.SignOut();
                            Settings.SocialApiChoice = 0;
                        }
                        callback(result);
                    });
                return;
            }
            PlayGamesPlatform.Instance.Authenticate(
                delegate (bool success)
                {
                    if (GameController._instance.loadingStatusMessage != null)
                    {
                        GameController._instance.loadingStatusMessage.text = string.Empty;
                    }
                    playGamesState = success ? SocialApiState.Online : SocialApiState.Offline;
                    if (!success)
                    {
                        callback(SaveDataManager.OperationResult.Failed);
                    }
                    else
                    {
                        // The choice is stored only after a successful sign-in, so
                        // InitializePlayGames signs in on the next launch.
                        Settings.SocialApiChoice = 1;
                        LoadSave(
                            delegate (SaveDataManager.OperationResult result, SaveData data)
                            {
                                if (result != SaveDataManager.OperationResult.Succeeded)
                                {
                                    playGamesState = SocialApiState.Offline;
                                    PlayGamesPlatform.Instance.SignOut();
                                    Settings.SocialApiChoice = 0;
                                }
                                callback(result);
                            });
                    }
                });
        }

        /// <summary>
        /// Signs out first, so LoadSave sees Play Games offline and loads local data only.
        /// </summary>
        public void PlayGamesLogout(Action<SaveDataManager.OperationResult, SaveData> callback)
        {
            PlayGamesPlatform.Instance.SignOut();
            playGamesState = SocialApiState.Offline;
            Settings.SocialApiChoice = 0;
            LoadSave(callback);
        }

        public string GetPlayGamesId()
        {
            return PlayGamesPlatform.Instance.GetUserId();
        }

        /// <summary>
        /// Result handling for FB.Init is queued and runs in Update. An initialized SDK logs app
        /// activation and signs in only when Facebook is the stored choice; otherwise the state
        /// becomes Offline.
        /// </summary>
        internal void InitializeFacebook(Action<SocialApiState> callback)
        {
            if (facebookState != SocialApiState.Uninitialized && facebookState != SocialApiState.Failed)
            {
                Debug.Log("Facebook already initialized!");
                callback(facebookState);
                return;
            }

            Debug.Log("Calling FB.Init");
            Facebook.Unity.FB.Init(
                () => {
                    Debug.Log("FB.Init completed. Queueing");
                    PendingAsyncOperations.Enqueue(new Action(() =>
                {
                    if (!Facebook.Unity.FB.IsInitialized)
                    {
                        Debug.Log("FB is not initialized after FB.Init");
                        facebookState = SocialApiState.Failed;
                        callback(facebookState);
                    }
                    else
                    {
                        Debug.Log("FB.ActivateApp");
                        Facebook.Unity.FB.ActivateApp();

                        if (Settings.SocialApiChoice == 2)
                        {
                            Debug.Log("FB is the active choice, logging in");
                            FacebookLogin(result =>
                            {
                                if (result == 1)
                                {
                                    facebookState = SocialApiState.Failed;
                                }
                                callback(facebookState);
                            });
                        }
                        else
                        {
                            Debug.Log("FB is NOT the active choice, skipping login");
                            facebookState = SocialApiState.Offline;
                            callback(facebookState);
                        }
                    }
                }));
                },
                (shown) =>
                {
                    // The SDK reports whether the game is shown. Hiding it is handled like the app
                    // going to the background.
                    GameController._instance.OnApplicationPause(!shown);
                });
        }

        /// <summary>
        /// Reports 0 for success, 1 for an error or a failed save load, and 2 for cancelled.
        /// FacebookErrorMessage keeps the SDK error text for SocialLoginError.
        /// </summary>
        public void FacebookLogin(Action<int> callback)
        {
            Debug.Log("Facebook login start");
            facebookState = SocialApiState.Authenticating;
            if (GameController._instance.loadingStatusMessage != null)
            {
                GameController._instance.loadingStatusMessage.text = GetTranslatedString("loading.message.social", "Connecting to Facebook...");
            }
            if (Facebook.Unity.FB.IsLoggedIn)
            {
                Debug.Log("Facebook is already logged in, loading save data");
                if (GameController._instance.loadingStatusMessage != null)
                {
                    GameController._instance.loadingStatusMessage.text = string.Empty;
                }
                facebookState = SocialApiState.Online;
                LoadSave(
                    delegate (SaveDataManager.OperationResult result, SaveData data)
                    {
                        Debug.LogFormat("Save data load returned {0}", result);
                        callback(result == SaveDataManager.OperationResult.Succeeded ? 0 : 1);
                    });
                return;
            }
            Facebook.Unity.FB.LogInWithReadPermissions(
                new List<string>(new string[] { "public_profile ", "user_friends" }),
                delegate (Facebook.Unity.ILoginResult result)
                {
                    if (GameController._instance.loadingStatusMessage != null)
                    {
                        GameController._instance.loadingStatusMessage.text = string.Empty;
                    }

                    FacebookErrorMessage = result.Error;
                    int code;
                    if (result.Cancelled)
                    {
                        Debug.Log("Facebook login cancelled");
                        facebookState = SocialApiState.Offline;
                        code = 2;
                    }
                    else if (!string.IsNullOrEmpty(result.Error))
                    {
                        Debug.LogFormat("FB login error: {0}", result.Error);
                        facebookState = SocialApiState.Offline;
                        code = 1;
                    }
                    else
                    {
                        Debug.Log("FB login success");
                        facebookState = SocialApiState.Online;
                        code = 0;
                    }

                    if (code != 0)
                    {
                        callback(code);
                        return;
                    }

                    LoadSave(
                        delegate (SaveDataManager.OperationResult loadResult, SaveData data)
                        {
                            Debug.LogFormat("Save data load returned {0}", loadResult);
                            // Facebook becomes the stored choice only after the save loaded and
                            // the state is still Online.
                            if (loadResult == SaveDataManager.OperationResult.Succeeded && facebookState == SocialApiState.Online)
                            {
                                Settings.SocialApiChoice = 2;
                            }
                            callback(loadResult == SaveDataManager.OperationResult.Succeeded ? 0 : 1);
                        });
                });
        }

        /// <summary>
        /// Mirror of PlayGamesLogout: sign out, mark Offline, reset the choice and reload local
        /// data.
        /// </summary>
        public void FacebookLogout(Action<SaveDataManager.OperationResult, SaveData> callback)
        {
            Facebook.Unity.FB.LogOut();
            facebookState = SocialApiState.Offline;
            Settings.SocialApiChoice = 0;
            LoadSave(callback);
        }

        public void FacebookFriendsScores(
            Action<int> friendScore,
            Action<bool> endCallback)
        {
            Facebook.Unity.FB.API("/scores",
                 Facebook.Unity.HttpMethod.GET,
                 FriendsResult, new UnityEngine.WWWForm());
        }

        private void FriendsResult(Facebook.Unity.IGraphResult result)
        {
        }

        /// <summary>
        /// Returns null when there is no access token, and LoadWebSaveData then imports without a
        /// Facebook id.
        /// </summary>
        public string GetFacebookId()
        {
            if (Facebook.Unity.AccessToken.CurrentAccessToken == null)
            {
                return null;
            }
            return Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
        }

        public void InitializeAds()
        {
        }

        /// <summary>
        /// Sets a statistic to an absolute value in the cached save, then checks achievements with
        /// the stored result.
        /// </summary>
        internal void RefreshStatistic(string name, int amount)
        {
            var value = SaveDataCached.RefreshStatistic(name, amount);
            UpdateAchievement(name, value);
        }

        /// <summary>
        /// Adds to a statistic, by 1 by default. This and RefreshStatistic both need a loaded save.
        /// </summary>
        internal void IncrementStatistic(string name, int amount = 1)
        {
            var value = SaveDataCached.IncrementStatistic(name, amount);
            UpdateAchievement(name, value);
        }

        /// <summary>
        /// Unlocks achievements by statistic thresholds. Names not listed do nothing.
        /// </summary>
        private void UpdateAchievement(string name, long newCount)
        {
            switch (name)
            {
                case "LevelsStarted":
                    {
                        if (newCount > 0)
                        {
                            AchievementManager.GetManager().FirstRoll();
                        }
                    }
                    break;

                case "Throws":
                    {
                        if (newCount > 0)
                        {
                            AchievementManager.GetManager().FirstThrow();
                        }
                    }
                    break;

                case "PiecesGot":
                    {
                        if (newCount > 0)
                        {
                            AchievementManager.GetManager().FirstLight();
                        }
                    }
                    break;

                case "TotalStarsGot":
                    {
                        // Star achievements use the minimum over the base levels, not newCount. A
                        // minimum of 2 unlocks Bright and Radiant.
                        int min = MinStarsPerLevel;
                        if (min >= 1)
                        {
                            AchievementManager.GetManager().Bright();
                        }
                        if (min >= 2)
                        {
                            AchievementManager.GetManager().Radiant();
                        }
                        if (min >= 3)
                        {
                            AchievementManager.GetManager().Iridescent();
                        }
                    }
                    break;

                case "GoldStarsGot":
                    {
                        // Thresholds are 5, 10, 15 and 25 gold stars; 25 means every base level.
                        if (newCount >= 5)
                        {
                            AchievementManager.GetManager().Stargazer();
                        }
                        if (newCount >= 10)
                        {
                            AchievementManager.GetManager().Stargazer2();
                        }
                        if (newCount >= 15)
                        {
                            AchievementManager.GetManager().Stargazer3();
                        }
                        if (newCount >= 25)
                        {
                            AchievementManager.GetManager().Starcatcher();
                        }
                    }
                    break;

                case "AdsWatched":
                    {
                        if (newCount >= 0)
                        {
                            AchievementManager.GetManager().SupportTheGame();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Counts the distinct base level names among the save's records. When all 25 have a
        /// record, the completion achievement unlocks; other levels and duplicates do not count.
        /// </summary>
        internal void CheckCompletionProgress()
        {
            HashSet<string> completed = new HashSet<string>();
            foreach (var level in saveData.Levels)
            {
                if (!completed.Contains(level.levelName) && OriginalLevels.Contains(level.levelName))
                {
                    completed.Add(level.levelName);
                }
            }

            if (completed.Count == OriginalLevels.Count)
            {
                AchievementManager.GetManager().Finalizer();
            }
        }

        internal void SendLatestRecord(SaveData.LevelData levelData)
        {
        }

        /// <summary>
        /// Runs once per process. Created textures are released first, since Unity does not allow
        /// their size or format to change while they are created. The size is the camera's pixels
        /// times the level's factor, then rounded by its power-of-two mode.
        /// </summary>
        internal void InitializeRenderTextures(Vector2 sz, RenderTexture color, RenderTexture light)
        {
            if (renderTexturesInitialized)
            {
                return;
            }

            int qualityLevel = UnityEngine.QualitySettings.GetQualityLevel();

            if (light.IsCreated())
            {
                light.Release();
            }

            if (color.IsCreated())
            {
                color.Release();
            }

            // For a 1920x1080 camera at level 0, the 0.9 factor gives 1728x972. LowerPower then
            // yields 1024x512, and UpperPower would yield 2048x1024.
            ScaleLevel level = Levels[qualityLevel];
            sz *= level.ScaleCoef;

            int w = 1;
            int h = 1;

            switch (level.PowerOfTwo)
            {
                case PowerOfTwoMode.None:
                    w = Mathf.RoundToInt(sz.x);
                    h = Mathf.RoundToInt(sz.y);
                    break;

                case PowerOfTwoMode.LowerPower:
                    // Doubles while the next power is still below the size, giving the largest
                    // power of two under it, with 1 as the minimum. An exact power is halved, so
                    // 1024 gives 512.
                    for (; (w << 1) < sz.x; w <<= 1) { }
                    for (; (h << 1) < sz.y; h <<= 1) { }
                    break;

                case PowerOfTwoMode.UpperPower:
                    // Doubles until it reaches the size, giving the smallest power of two at or
                    // above it.
                    for (; w < sz.x; w <<= 1) { }
                    for (; h < sz.y; h <<= 1) { }
                    break;
            }

            color.width = w;
            color.height = h;
            color.format = RenderTextureFormat.Default;
            foreach (RenderTextureFormat pref in GameController.preferredColorFormats)
            {
                if (SystemInfo.SupportsRenderTextureFormat(pref))
                {
                    color.format = pref;
                    break;
                }
            }

            Debug.LogFormat("Using render format {0} for light", light.format);
            LightDetail lightDetail = LightDetails[qualityLevel];

            // At level 1 the light buffer matches the color buffer; at level 0 it is fixed at
            // 256x128.
            if (lightDetail.AsScreen)
            {
                light.width = color.width;
                light.height = color.height;
            }
            else
            {
                light.width = lightDetail.Width;
                light.height = lightDetail.Height;
            }
            light.format = RenderTextureFormat.Default;
            foreach (RenderTextureFormat pref in GameController.preferredLightFormats)
            {
                if (SystemInfo.SupportsRenderTextureFormat(pref))
                {
                    light.format = pref;
                    break;
                }
            }

            renderTexturesInitialized = true;
        }

        /// <summary>
        /// Replaces the whole table and marks translations ready, so Awake in later scenes skips
        /// reloading.
        /// </summary>
        public void InitializeTranslations(IEnumerable<KeyValuePair<string, string>> translations)
        {
            TranslationTable.Clear();
            foreach (var item in translations)
            {
                TranslationTable.Add(item.Key, item.Value);
            }
            TranslationInitialized = true;
        }

        /// <summary>
        /// Overwrites existing keys and adds new ones, so the language file wins over English.
        /// </summary>
        public void AppendTranslations(IEnumerable<KeyValuePair<string, string>> translations)
        {
            foreach (var item in translations)
            {
                TranslationTable[item.Key] = item.Value;
            }
        }

        public string GetTranslatedString(string textId, string originalText)
        {
            string result;
            if (TranslationTable.TryGetValue(textId, out result))
            {
                return result;
            }
            return originalText;
        }

        /// <summary>
        /// Drops the first character and turns every 'L' into '-', so 'W1L3' becomes '1-3'.
        /// </summary>
        internal static string MakeLevelNameNicer(string loadedLevelName)
        {
            return loadedLevelName.Substring(1).Replace('L', '-');
        }
    }

    /// <summary>
    /// Small lock-based queue used for PendingAsyncOperations. Every method takes the same lock, so
    /// callbacks and Update can share it.
    /// </summary>
    internal class ConcurrentQueue<T>
    {
        private Queue<T> queue;
        private readonly object syncLock = new object();

        public ConcurrentQueue()
        {
            queue = new Queue<T>();
        }

        public void Enqueue(T obj)
        {
            lock (syncLock)
            {
                queue.Enqueue(obj);
            }
        }

        /// <summary>
        /// Returns false with a default item when the queue is empty, which ends Update's drain
        /// loop.
        /// </summary>
        public bool TryDequeue(out T item)
        {
            lock (syncLock)
            {
                if (queue.Count == 0)
                {
                    item = default(T);
                    return false;
                }

                item = queue.Dequeue();
                return true;
            }
        }

        public void Clear()
        {
            lock (syncLock)
            {
                queue.Clear();
            }
        }
    }

    /// <summary>
    /// Button choice made in a prompt, passed to its callback by EndPrompt.
    /// </summary>
    public enum PromptResult
    {
        Positive,
        Negative,
        Cancel,
    }

    /// <summary>
    /// Outcome of a video ad. Only Finished grants extra undo time.
    /// </summary>
    public enum ShowState
    {
        Failed,
        Skipped,
        Finished,
    }

    /// <summary>
    /// One reversible change: an action kind plus its boxed values, captured before the change. The
    /// Record factories capture current state, and PerformAction writes it back.
    /// </summary>
    private class UndoInfo
    {
        enum UndoAction
        {
            GroupBegin,
            ActiveChanged,
            PowerChanged,
            PositionChanged,
            EndStar,
            GoldStar,
        }

        private readonly UndoAction action;
        private readonly object[] values;

        private UndoInfo(UndoAction action, params object[] values)
        {
            this.action = action;
            this.values = values;
        }

        /// <summary>
        /// Restores the captured state and returns false, so PerformUndo keeps popping. GroupBegin
        /// restores nothing and returns true to stop.
        /// </summary>
        internal bool PerformAction()
        {
            switch (action)
            {
                case UndoAction.GroupBegin:
                    return true;

                case UndoAction.ActiveChanged:
                    (values[0] as GameObject).SetActive((bool)values[1]);
                    break;

                case UndoAction.PowerChanged:
                    (values[0] as GameController).totalPower = (float)values[1];
                    break;

                case UndoAction.EndStar:
                    (values[0] as GameController).HasEndStar = (bool)values[1];
                    break;

                case UndoAction.GoldStar:
                    (values[0] as GameController).GoldStar = (bool)values[1];
                    break;

                // Local position, rotation and scale are restored together.
                case UndoAction.PositionChanged:
                    GameObject go = values[0] as GameObject;
                    go.transform.localPosition = (Vector3)values[1];
                    go.transform.localRotation = (Quaternion)values[2];
                    go.transform.localScale = (Vector3)values[3];
                    break;
            }

            return false;
        }

        public static UndoInfo RecordGroupBegin()
        {
            return new UndoInfo(UndoAction.GroupBegin);
        }

        /// <summary>
        /// Captures activeSelf, the object's own flag, not whether its parents are active.
        /// </summary>
        public static UndoInfo RecordBeforeActivation(GameObject value)
        {
            return new UndoInfo(UndoAction.ActiveChanged, value, value.activeSelf);
        }

        /// <summary>
        /// Reads TotalPower before the setter assigns the new value.
        /// </summary>
        public static UndoInfo RecordBeforePowerChange(GameController c)
        {
            return new UndoInfo(UndoAction.PowerChanged, c, c.TotalPower);
        }

        internal static UndoInfo RecordBeforePositionChange(GameObject o)
        {
            return new UndoInfo(UndoAction.PositionChanged, o, o.transform.localPosition, o.transform.localRotation, o.transform.localScale);
        }

        internal static UndoInfo RecordBeforeEndStar(GameController c)
        {
            return new UndoInfo(UndoAction.EndStar, c, c.HasEndStar);
        }

        internal static UndoInfo RecordBeforeGoldStar(GameController c)
        {
            return new UndoInfo(UndoAction.GoldStar, c, c.GoldStar);
        }
    }
}
