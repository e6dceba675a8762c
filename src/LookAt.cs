/*
 * Turns toward Target each frame, in edit mode too, with UpVector as up.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LookAt : MonoBehaviour {

	public Transform Target;
	public Vector3 UpVector;

	void Update () {
		transform.LookAt(Target, UpVector);
	}
}
