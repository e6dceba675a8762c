/*
 * Drives the level-select map. Once started, it reads save data, shows the waypoints already
 * reached plus the next one, picks a selection and places the ball. Selection goes through
 * SelectedLevel, which retargets the ball and raises SelectedLevelChanged. PlaySelectedLevel loads
 * a scene by offset from this one, or prompts about missing stars.
 */
using UnityEngine;
using System;

public class LevelManager : MonoBehaviour {

    private bool initialized;
    public event Action<LevelInfo> SelectedLevelChanged;
    private Follow2DY ball;

    private LevelInfo selectedLevel;
    /// <summary>
    /// Every assignment raises SelectedLevelChanged, even of the same level; the ball is retargeted
    /// only after InitializeLevelManager has found it.
    /// </summary>
    public LevelInfo SelectedLevel {
        get { return selectedLevel; }
        set {
            selectedLevel = value;
            if(ball != null) {
                ball.Target = selectedLevel.gameObject;
            }
            OnSelectedLevelChanged(selectedLevel);
        }
    }

    public int SelectedLevelNumber {
        get {
            // 1-based position in LevelWaypoints; 0 when the selection is not in the array.
            return Array.IndexOf(LevelWaypoints, SelectedLevel) + 1;
        }
    }

    private void OnSelectedLevelChanged(LevelInfo info)
    {
        if(SelectedLevelChanged != null) {
            SelectedLevelChanged(info);
        }
    }

	public LevelInfo[] LevelWaypoints;

    /// <summary>
    /// Set in Awake, so it points at the most recently awakened instance.
    /// </summary>
    public static LevelManager _instance;

    public void Awake()
    {
        _instance = this;
    }

    // Use this for initialization
    void StartPlaying () {
        InitializeLevelManager();
    }

    void InitializeLevelManager()
    {
        // Repeated StartPlaying calls are ignored, so save data is read and the ball placed once.
        if (initialized) return;

        initialized = true;
        GameController.GlobalData.GetSaveData((result, data) =>
        {
            // playerProgression is the waypoint of the last played level and mostAdvance the
            // furthest waypoint with save data; -1 means none found.
            int playerProgression = -1;
            int mostAdvance = -1;
            for (int i = 0; i < LevelWaypoints.Length; i++)
            {
                LevelInfo levelInfo = LevelWaypoints[i];
                SaveData.LevelData levelData;
                if (data.GetLevelData(levelInfo.SceneName, out levelData))
                {
                    levelInfo.gameObject.SetActive(true);
                    mostAdvance = i;
                    if (levelData.levelName == data.lastPlayedLevel)
                    {
                        playerProgression = i;
                    }
                }
                else
                {
                    levelInfo.gameObject.SetActive(false);
                }
            }

            bool atSpecificLevel = GameController.GlobalData.LevelMenuMode == GameController.GlobalGameData.LevelMenuStyle.PassingThrough;
            // With save data for waypoints 0 to 2 and last played 1, passing-through selects 2 and
            // normal mode 1; with last played 2, normal mode selects 3 (clamped below if there is
            // no fourth).
            int levelToSelect = atSpecificLevel ? playerProgression + 1 : playerProgression >= 0 && playerProgression < mostAdvance ? playerProgression : mostAdvance + 1;
            if (levelToSelect >= LevelWaypoints.Length)
            {
                levelToSelect = LevelWaypoints.Length - 1;
                // Running past the last waypoint also drops passing-through mode back to Normal.
                if (atSpecificLevel)
                {
                    GameController.GlobalData.LevelMenuMode = GameController.GlobalGameData.LevelMenuStyle.Normal;
                }
            }

            // Reveals the first unreached waypoint so the next level shows; with no save data this
            // is waypoint 0.
            int mostAdvanceActive = mostAdvance + 1;
            if(mostAdvanceActive >= LevelWaypoints.Length) {
                mostAdvanceActive = LevelWaypoints.Length - 1;
            }
            LevelWaypoints[mostAdvanceActive].gameObject.SetActive(true);

            SelectedLevel = LevelWaypoints[levelToSelect];

            ball = GameObject.FindGameObjectWithTag("Ball").GetComponent<Follow2DY>();
            // Snap the ball to the last played waypoint, then give it the selection as the target
            // to move to.
            ball.SetTargetImmediate(LevelWaypoints[playerProgression >= 0 ? playerProgression : 0].gameObject);
            ball.Target = LevelWaypoints[levelToSelect].gameObject;
        });

    }

	public void PlaySelectedLevel()
    {
        if (GameController.GlobalData.TotalStars >= SelectedLevel.UnlockStars)
        {
            // Loads by build-index offset: from index 2, selecting the third waypoint loads scene
            // 5.
            GameController._instance.FadeToScene(Application.loadedLevel + SelectedLevelNumber);
        }
        else
        {
            GameController.GlobalData.LevelMenuMode = GameController.GlobalGameData.LevelMenuStyle.Normal;
            // Stars still missing, inserted into the translated prompt text.
            int toGo = SelectedLevel.UnlockStars - GameController.GlobalData.TotalStars;
            GameController._instance.BeginPrompt(
                string.Format(GameController.GlobalData.GetTranslatedString("prompt.notUnlocked.title", "This level has not been unlocked yet.\nGather {0} more pieces of light to unlock."), toGo),
                GameController.GlobalData.GetTranslatedString("prompt.notUnlocked.ok", "Ok"),
                null,
                null,
                (result) =>
                {

                }
            );
        }
	}
}
