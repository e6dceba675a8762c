/*
 * Each frame, copies field of view, orthographic size and aspect from saneCamera onto this
 * object's camera, one flag per property, and does nothing while saneCamera is null.
 */
using UnityEngine;

public class SanitizeCamera : MonoBehaviour {

	public Camera saneCamera;
	public bool SanitizeFov = true;
	public bool SanitizeOrthographicSize = true;
	public bool SanitizeAspectRatio = true;

	// Update is called once per frame
	void Update () {
		if (saneCamera != null) {
			var c = GetComponent<Camera>();
			if (SanitizeFov) {
				c.fieldOfView = saneCamera.fieldOfView;
			}
			if (SanitizeOrthographicSize) {
				c.orthographicSize = saneCamera.orthographicSize;
			}
			if (SanitizeAspectRatio) {
				c.aspect = saneCamera.aspect;
			}
		}
	}
}
