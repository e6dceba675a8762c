/*
 * Plays one rewarded Unity Ads video and reports its outcome once through the caller's callback,
 * then destroys its own GameObject. ShowAd keeps the callback and either fails at once when the
 * zone has no ad ready or hands HandleShowResult to Advertisement.Show. Each outcome ends in
 * Finish, which calls back first and only then destroys the object.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Shows one rewarded video ad, reports how it ended, then removes itself.
/// </summary>
public class ShowVideoAdPopup : MonoBehaviour
{
    private Action<GameController.ShowState> callback;

    public void ShowAd(string zoneId, Action<GameController.ShowState> callback)
    {
        this.callback = callback;
        // When no ad is ready, the callback runs inside ShowAd itself, before ShowAd returns.
        if (!Advertisement.IsReady(zoneId))
        {
            Finish(GameController.ShowState.Failed);
            return;
        }

        ShowOptions options = new ShowOptions();
        options.resultCallback = HandleShowResult;
        Advertisement.Show(zoneId, options);
    }

    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                // Counting the view is what gives the SupportTheGame achievement.
                GameController.GlobalData.IncrementStatistic("AdsWatched", 1);
                Finish(GameController.ShowState.Finished);
                break;

            case ShowResult.Skipped:
                Finish(GameController.ShowState.Skipped);
                break;

            // Any result other than Finished or Skipped, such as Failed, is reported as Failed.
            default:
                Finish(GameController.ShowState.Failed);
                break;
        }
    }

    private void Finish(GameController.ShowState state)
    {
        if (callback != null)
        {
            callback(state);
        }
        Destroy(gameObject);
    }
}
