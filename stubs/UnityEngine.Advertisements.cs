// Stand-in for the engine's ads module (UnityEngine.Advertisements). No ad service is reached: it
// works as in test mode, where an ad is ready once initialized, and Show plays it at once and reports
// how the viewer ended it.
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
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isInitialized;
        public static bool isShowing;

        /// <summary>
        /// Whether the ad service can be reached, and how the viewer ends the next ad: the host or a
        /// test says.
        /// </summary>
        public static bool reachable = true;
        public static ShowResult viewerEnds = ShowResult.Finished;

        public static void Initialize(string gameId, bool testMode) => isInitialized = reachable;

        public static bool isReady(string placementId) => isInitialized;

        public static void Show(string placementId, ShowOptions options)
        {
            isShowing = true;
            Debug.Log("Advertisement: shown, " + viewerEnds);
            isShowing = false;
            options.resultCallback(viewerEnds);
        }
    }
}
