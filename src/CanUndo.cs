/*
 * Refreshes the undo button and its charge labels every frame from GameController's current state.
 * The button is enabled only when an undo is possible and either a charge remains or extra charges
 * can still be obtained.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class CanUndo : MonoBehaviour
{
    public Button undoButton;
    public Text chargesAvilable;
    public Text shortCharges;

    void Update()
    {
        var controller = GameController._instance;
        undoButton.interactable = controller.CanUndo && (controller.AvailableUndos > 0 || controller.CanObtainExtraCharges);

        var sb = new StringBuilder();

        if (chargesAvilable != null)
        {
            string format = GameController.GetTranslatedString("menu.pause.chargesUsed", "{0}/{1} remaining for this level");
            sb.AppendFormat(format, Mathf.Max(0, controller.AvailableUndos), GameController._instance.MaxChargesPerLevelEffective); sb.AppendLine();
            // At most one status line follows the count. It shows a countdown while extra time
            // remains, otherwise a notice that extra charges are available, otherwise the daily ad
            // limit notice.
            float extraCharges = GameController.GlobalData.RemainingExtraTime;
            if (extraCharges > 0)
            {
                // Rounding up to whole seconds turns 125.3 into 126, which shows as 02:06.
                int seconds = Mathf.CeilToInt(extraCharges);
                int minutes = seconds / 60;
                seconds %= 60;
                format = GameController.GetTranslatedString("menu.pause.chargeTime", "{0:00}:{1:00} remaining with extra charges");
                sb.AppendFormat(format, minutes, seconds);
            }
            else if (GameController._instance.MaxChargesPerLevelEffective < GameController.MaxChargesPerLevelExtra)
            {
                format = GameController.GetTranslatedString("menu.pause.chargeExtraAvailable", "Extra charges available!");
                sb.Append(format);
            }
            else if (GameController.GlobalData.SaveDataCached.watchedAdTimes.Count >= GameController.DailyAdsLimit)
            {
                format = GameController.GetTranslatedString("menu.pause.tooManyAds", "Too Many Ads! Undos unlocked until further notice.");
                sb.Append(format);
            }
            chargesAvilable.text = sb.ToString();
        }

        // The Unity object test is false when the label is unassigned or destroyed. The count is
        // clamped at 0 (max 3 with 5 used shows 0), and the label drops to half alpha while the
        // button is disabled.
        if (shortCharges)
        {
            int shortChargesAvailable = Mathf.Max(0, controller.MaxChargesPerLevelEffective - controller.ChargesUsed);
            shortCharges.text = string.Format("{0}", shortChargesAvailable);
            if (undoButton.interactable)
                shortCharges.color = new Color(1, 1, 1, 1);
            else
                shortCharges.color = new Color(1, 1, 1, 0.5f);
        }
    }
}
