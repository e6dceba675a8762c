using UnityEngine;

public class RotateOverTime : MonoBehaviour {

	public float rotationSpeed = 120.0f;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		RectTransform rt = this.GetComponent<RectTransform>();
		// Unscaled delta time keeps the spin going while the game is paused with a time scale of
		// zero.
		rt.Rotate(0, 0, rotationSpeed * Time.unscaledDeltaTime);
	}
}
