/*
 * Starts loading the MainMenu scene asynchronously as soon as this object starts.
 */
using UnityEngine;

public class Preloader : MonoBehaviour
{
  private void Start()
  {
    Application.LoadLevelAsync("MainMenu");
  }
}
