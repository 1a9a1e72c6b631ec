// Stand-in for the Unity engine (Application, Screen, Resources, WWW): plain settings of this machine.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Application
    {
        // A folder under the prefs folder.
        public static string persistentDataPath
        {
            get
            {
                string strPath = Path.Combine(PlayerPrefs.Folder, "data");
                Directory.CreateDirectory(strPath);
                return strPath;
            }
        }

        /// <summary>
        /// Always LAN here; Unity reports the device's current connection.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class Resources
    {
        /// <summary>
        /// Unloads nothing and gives null, unlike Unity, which returns an AsyncOperation.
        /// </summary>
        public static object UnloadUnusedAssets() { return null; }
    }

    // Fetches the url (http(s) or file) in the background; a coroutine yielding it waits until it is done.
    public class WWW : CustomYieldInstruction
    {
        private readonly Task<string> m_kTask;

        public WWW(string strUrl)
        {
            m_kTask = strUrl.StartsWith("file://", StringComparison.Ordinal) ? Task.Run(() => File.ReadAllText(new Uri(strUrl).LocalPath)) : new HttpClient().GetStringAsync(strUrl);
        }

        public bool isDone { get { return m_kTask.IsCompleted; } }

        public override bool keepWaiting { get { return !isDone; } }

        public string text { get { return m_kTask.IsCompletedSuccessfully ? m_kTask.Result : string.Empty; } }

        // null when the fetch succeeded (or is not done), else why it failed
        public string error { get { return m_kTask.IsFaulted ? m_kTask.Exception.InnerException.Message : null; } }
    }
}
