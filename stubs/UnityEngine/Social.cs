// Stand-in for Unity's Social API (Google Play Games' face in Unity): the local user authenticates; reports are recorded.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> kCallback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private sealed class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> kCallback)
            {
                authenticated = true;
                kCallback?.Invoke(true);
            }
        }

        public static ILocalUser localUser { get; } = new LocalUser();

        // Achievement id -> last progress reported (0..100).
        public static readonly Dictionary<string, double> ReportedProgress = new Dictionary<string, double>();

        // How many times the achievements list was shown.
        public static int AchievementsUIShown { get; private set; }

        public static void ReportProgress(string strAchievementId, double fProgress, Action<bool> kCallback)
        {
            ReportedProgress[strAchievementId] = fProgress;
            kCallback?.Invoke(true);
        }

        public static void ShowAchievementsUI() { AchievementsUIShown++; }
    }
}
