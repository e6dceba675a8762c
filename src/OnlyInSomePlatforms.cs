/*
 * On Start, destroys Target (or its own GameObject when Target is unset) if AllowInPlatforms lacks
 * a platform bit.
 */
using UnityEngine;
using System;

public class OnlyInSomePlatforms : MonoBehaviour {

    public GameObject Target;

    [Flags]
    public enum Platforms
    {
        Desktop = 1,
        Player = 2,
        Android = 4,
        Ios = 8,
        WebGL = 16,
    }

    [EnumFlag]
    public Platforms AllowInPlatforms = (Platforms)~0;

    private bool HasFlag(Platforms p, Platforms flag)
    {
        return ((p & flag) == flag);
    }

    // Use this for initialization
    void Start () {
        // Only the Android bit is tested, whatever platform is running.
        if (!HasFlag(AllowInPlatforms, Platforms.Android))
        {
            Destroy(Target != null ? Target : gameObject);
        }
	}
}
