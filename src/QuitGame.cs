/*
 * Asks the game controller to exit the game when Escape is pressed.
 */
using UnityEngine;

public class QuitGame : MonoBehaviour
{
  private void Update()
  {
    if(Input.GetKeyDown(KeyCode.Escape))
    {
      GameController._instance.ExitGame();
    }
  }
}
