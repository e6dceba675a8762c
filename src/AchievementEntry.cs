/*
 * Fills one row of the achievement list: the translated title and description come from the info's
 * key and the key plus ".desc", the unlock date is shown as a local short date, and the medal
 * sprite follows the class.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementEntry : MonoBehaviour {
	public Image image;
	public Text text1, text2, text3;
	public Sprite imageSilver, imageGold, imageRainbow;

	public void Initialize(AchievementInfo achievementInfo, SaveData.Achievement data){
		text1.text = GameController.GetTranslatedString(achievementInfo.Text, "--");
		text2.text = GameController.GetTranslatedString(achievementInfo.Text + ".desc", "--");
		text3.text = data.unlockDate.ToLocalTime().ToShortDateString();
		// A class with no matching case leaves the sprite the prefab already has.
		switch (achievementInfo.Class){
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
