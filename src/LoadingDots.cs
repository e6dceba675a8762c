/*
 * Animates a Text by appending one to three periods to its starting text, changing once per
 * second.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingDots : MonoBehaviour {

    private Text text;
    private string original;

	// Use this for initialization
	void Start () {
        text = GetComponent<Text>();
        original = text.text;
	}
	
	// Update is called once per frame
	void Update () {
        float time = Time.unscaledTime;
        int seconds = Mathf.FloorToInt(time);
        int periodCount = seconds % 3;
        string newText = original;
        while (periodCount-- >= 0) newText += ".";
        text.text = newText;
    }
}
