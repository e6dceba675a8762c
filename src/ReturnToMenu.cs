/*
 * Fades back to the menu through the game controller on Escape or a DoReturn call.
 */
using UnityEngine;

public class ReturnToMenu : MonoBehaviour
{
  public void Update()
  {
    if(Input.GetKeyDown(KeyCode.Escape))
    {
      DoReturn();
    }
  }

  public void DoReturn()
  {
    GameController._instance.FadeToMenu();
  }
}
