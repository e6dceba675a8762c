/*
 * Opens the address in URL with Application.OpenURL whenever LaunchUrl is invoked.
 */
using UnityEngine;

public class LaunchWebsite : MonoBehaviour {

	public string URL;

	public void LaunchUrl () {
        Application.OpenURL(URL);
	}

}
