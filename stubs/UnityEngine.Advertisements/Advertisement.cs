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
    }

    public static class Advertisement
    {
        // Test hooks: the answer of every Show until reset, and how many were shown.
        public static ShowResult NextResult = ShowResult.Finished;
        public static int ShowCount;

        public static void ResetForTests()
        {
            NextResult = ShowResult.Finished;
            ShowCount = 0;
        }

        public static bool IsReady(string placementId) => true;

        public static void Show(string placementId, ShowOptions options)
        {
            ShowCount++;
            options?.resultCallback?.Invoke(NextResult);
        }
    }
}
