/*
 * Shows the unlock popup for one achievement. Initialize sets the translated title and picks the
 * medal sprite by class, and Update starts the particle effect when startParticles turns true.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementPopup : MonoBehaviour
{
    public Image image;
    public Text text;
    public ParticleSystem particles;
    public Sprite imageSilver, imageGold, imageRainbow;
    public bool startParticles;

    /// <summary>
    /// Last seen value of startParticles. Play runs only on a false-to-true change, so a flag held
    /// true does not restart the effect each frame, and setting it false does not stop it.
    /// </summary>
    bool prevParticles;

    void Update()
    {
        if (prevParticles != startParticles)
        {
            prevParticles = startParticles;

            if (startParticles)
            {
                particles.Play();
            }
        }
    }

    public void Initialize(AchievementInfo achievementInfo)
    {
        text.text = GameController.GetTranslatedString(achievementInfo.Text, "--");
        switch (achievementInfo.Class)
        {
            case AchievementInfo.AchievementClass.Silver:
                image.sprite = imageSilver;
                break;
            case AchievementInfo.AchievementClass.Gold:
                image.sprite = imageGold;
                break;
            case AchievementInfo.AchievementClass.Rainbow:
                image.sprite = imageRainbow;
                break;
        }
    }
}
