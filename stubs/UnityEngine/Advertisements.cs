// Stand-in for Unity Ads (UnityEngine.Advertisements): ready once initialized; every ad shown finishes at once.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        private static bool s_bInitialized;

        public static void Initialize(string strGameId) { s_bInitialized = true; }

        // Ready once Initialize was called.
        public static bool IsReady(string strPlacementId) { return s_bInitialized; }

        // Calls back Finished right away.
        public static void Show(string strPlacementId, ShowOptions kOptions)
        {
            kOptions?.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}
