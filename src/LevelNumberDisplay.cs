using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts the number of the selected level in a text object.
/// </summary>
public class LevelNumberDisplay : MonoBehaviour
{

    private Text text;

    void Start()
    {
        this.text = this.GetComponent<Text>();
    }

    void Update()
    {
        // Only set the text if there's a level currently selected
        if (LevelManager._instance.SelectedLevel != null)
        {
            // The number shown comes only from the scene name.
            text.text = GameController.GlobalGameData.MakeLevelNameNicer(LevelManager._instance.SelectedLevel.SceneName);
        }
        else
        {
            // Cleared so that deselecting a level leaves no stale number behind.
            text.text = string.Empty;
        }
    }
}
