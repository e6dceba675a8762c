/*
 * Fades to the scene named in ReturnScene on Escape, or whenever DoReturn is called.
 */
using UnityEngine;

public class ReturnTo : MonoBehaviour
{

  public string ReturnScene;
  public void Update()
  {
    if(Input.GetKeyDown(KeyCode.Escape))
    {
      DoReturn();
    }
  }

  public void DoReturn()
  {
    GameController._instance.FadeToScene(ReturnScene);
  }
}
