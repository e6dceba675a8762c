/*
 * Plays the configured animation state on the assigned Animator when FadeOut runs.
 */
using UnityEngine;

public class StartFadeOut : MonoBehaviour {
    public Animator animator;

    public string animationName;

    public void FadeOut () {
        animator.Play(animationName);
    }
}
