/*
 * Hides its own GameObject when StartPlaying is called.
 */
using UnityEngine;

public class LoadingFader : MonoBehaviour {

    void StartPlaying()
    {
        gameObject.SetActive(false);
    }
}
