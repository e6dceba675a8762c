/*
 * Waypoint data: the scene name matched against save data, and the stars needed to play it.
 */
using UnityEngine;

public class LevelInfo : MonoBehaviour {

	public string SceneName;

    public int UnlockStars;
}
