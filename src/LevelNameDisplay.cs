using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts the name of the selected level in a text object.
/// </summary>
public class LevelNameDisplay : MonoBehaviour
{

    private Text text;

    private void Start()
    {
        this.text = this.GetComponent<Text>();
    }

    private void Update()
    {
        // Set the display text to the current level
        if (LevelManager._instance.SelectedLevel != null)
        {
            // The key is "level." plus the scene name. When nothing is selected, the previous text
            // stays.
            text.text = GameController.GetTranslatedString(string.Format("level.{0}", LevelManager._instance.SelectedLevel.SceneName), "Not yet named");
        }
    }
}
