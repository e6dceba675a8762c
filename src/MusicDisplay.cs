using UnityEngine;
using System.Text;
using UnityEngine.UI;

/// <summary>
/// Displays track attribution for the current music track.
/// </summary>
public class MusicDisplay : MonoBehaviour
{

    private Text text;

    private void Start()
    {
        this.text = this.GetComponent<Text>();
    }

    private void Update()
    {
        // Update the display text
        if (MusicManager._instance == null || MusicManager._instance.CurrentTrack == null)
        {
            text.text = string.Empty;
            return;
        }

        StringBuilder sb = new StringBuilder();
        string format = GameController.GetTranslatedString("overlay.music.track", "Track: {0}");
        sb.AppendFormat(format, MusicManager._instance.CurrentTrack.title);
        sb.AppendLine();
        sb.Append(MusicManager._instance.CurrentTrack.credits.text);

        text.text = sb.ToString();


        // Update the display alpha

        float playbackTime = MusicManager._instance.Source.time;
        // Alpha is 1 until 5 s, 0.5 at 7.5 s and 0 at 10 s; near the end it is 0 with 10 s left
        // and 1 with 5 s left.
        float trackLength = MusicManager._instance.CurrentTrack.track.length;

        // Color is a struct, so this copy must be assigned back.
        Color color = text.color;

        // Order matters: pause overrides everything, and the start fade comes before the NaN
        // check, so tracks of unknown length still fade out.
        if (GameController._instance.IsPaused)
        {
            // If game has been paused, display credits
            color.a = 1;
        }
        else if (playbackTime < 10)
        {
            // If we're near the beginning of the track, fade the credits out
            color.a = Mathf.Min(1, 2f - playbackTime / 5f);
        }
        else if (float.IsNaN(trackLength))
        {
            // If track length is indeterminable, don't display credits (e.g. for streaming music)
            color.a = 0;
        }
        else if (playbackTime > trackLength - 10)
        {
            // If we're near the end of the track, fade the credits in
            color.a = Mathf.Min(1, 2f - (trackLength - playbackTime) / 5f);
        }
        else
        {
            // Otherwise do not display credits
            color.a = 0;
        }

        text.color = color;
    }
}
