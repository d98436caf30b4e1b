// Stand-ins for the ad service (UnityEngine.Advertisements) and the leaderboard (Social): no ad
// network and no sign-in here. No ad is ever ready and Show answers Failed, unless a test's own call
// makes a video ready; the player is never signed in and ReportScore answers false.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        static bool videoReady;

        // For tests only.
        public static void SetVideoReadyForTest(bool ready) { videoReady = ready; }

        public static bool IsReady(string placementId) => videoReady;

        public static void Show(string placementId, ShowOptions showOptions)
        {
            showOptions?.resultCallback?.Invoke(IsReady(placementId) ? ShowResult.Finished : ShowResult.Failed);
        }

        public static class Banner
        {
            public static void Show(string placementId) { }
            public static void Hide() { }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        class NoUser : ILocalUser
        {
            public bool authenticated => false;
        }

        public static ILocalUser localUser { get; } = new NoUser();

        public static void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
    }
}
