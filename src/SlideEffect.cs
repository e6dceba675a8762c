/*
 * Exposes a single acceleration value, set in the Unity inspector.
 */
using UnityEngine;

public class SlideEffect : MonoBehaviour {
    public float Acceleration;
}
