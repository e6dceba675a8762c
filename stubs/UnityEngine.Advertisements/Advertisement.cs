// Stand-in for Unity Ads (UnityEngine.Advertisements): a test-mode ad that plays no video and answers at once.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
        public string gamerSid { get; set; }
    }

    public static class Advertisement
    {
        // Host and test hooks: whether an ad is ready, the answer of every Show until reset, and what was shown.
        public static bool Ready = true;
        public static ShowResult NextResult = ShowResult.Finished;
        public static int ShowCount;
        public static string LastPlacementId;

        public static void ResetForTests()
        {
            Ready = true;
            NextResult = ShowResult.Finished;
            ShowCount = 0;
            LastPlacementId = null;
        }

        public static bool isShowing => false;

        public static bool IsReady(string placementId = null) => Ready;

        public static void Show(string placementId = null, ShowOptions options = null)
        {
            ShowCount++;
            LastPlacementId = placementId;
            options?.resultCallback?.Invoke(Ready ? NextResult : ShowResult.Failed);
        }

        public static void Show(ShowOptions options)
        {
            Show(null, options);
        }
    }
}
