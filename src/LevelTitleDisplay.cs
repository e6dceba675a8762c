/*
 * On start, shows a prettified form of the loaded scene's name and its translated title, keyed
 * "level.<scene name>".
 */
using UnityEngine;

public class LevelTitleDisplay : MonoBehaviour {

    public TextMesh sceneName;
    public TextMesh levelName;

    void Start()
    {
        sceneName.text = GameController.GlobalGameData.MakeLevelNameNicer(Application.loadedLevelName);
        levelName.text = GameController.GetTranslatedString(string.Format("level.{0}", Application.loadedLevelName), "Level Name Here");
    }
}
