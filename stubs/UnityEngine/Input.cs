// Stand-in for the Unity engine (UnityEngine.Input): the host sets mouse position, clicks and keys one frame at a time.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The values here simply count up from zero and cover only these keys. In Unity's KeyCode,
    /// most values follow ASCII (A is 97), so casting to or from int gives different numbers here.
    /// </summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
    }

    public static class Input
    {
        private static readonly HashSet<string> s_aQueued = new HashSet<string>();
        private static readonly HashSet<string> s_aReleasing = new HashSet<string>();
        private static readonly HashSet<string> s_aDown = new HashSet<string>();
        private static readonly HashSet<string> s_aUp = new HashSet<string>();
        private static readonly HashSet<string> s_aHeld = new HashSet<string>();

        // (x, y) stands for the world point (x, 0, y).
        public static Vector3 mousePosition { get; private set; }

        public static void HostSetMousePosition(Vector3 kScreenPos) { mousePosition = kScreenPos; }

        // Next frame: GetMouseButtonDown/GetMouseButton true; the frame after: GetMouseButtonUp true.
        public static void HostClick(int iButton) { s_aQueued.Add("mouse " + iButton); }

        // Next frame: GetKeyDown/GetKey true; the frame after: GetKeyUp true.
        public static void HostKey(KeyCode eKey) { HostKey(KeyName(eKey)); }

        public static void HostKey(string strKey) { s_aQueued.Add(strKey.ToLowerInvariant()); }

        public static bool GetMouseButton(int iButton) { return s_aHeld.Contains("mouse " + iButton); }

        public static bool GetMouseButtonDown(int iButton) { return s_aDown.Contains("mouse " + iButton); }

        public static bool GetMouseButtonUp(int iButton) { return s_aUp.Contains("mouse " + iButton); }

        /// <summary>
        /// A name this stub does not know just gives false, while Unity throws an ArgumentException
        /// for an unknown key name.
        /// </summary>
        public static bool GetKey(string strKey) { return s_aHeld.Contains(strKey.ToLowerInvariant()); }

        public static bool GetKeyDown(string strKey) { return s_aDown.Contains(strKey.ToLowerInvariant()); }

        public static bool GetKeyUp(string strKey) { return s_aUp.Contains(strKey.ToLowerInvariant()); }

        public static bool GetKey(KeyCode eKey) { return GetKey(KeyName(eKey)); }

        public static bool GetKeyDown(KeyCode eKey) { return GetKeyDown(KeyName(eKey)); }

        public static bool GetKeyUp(KeyCode eKey) { return GetKeyUp(KeyName(eKey)); }

        private static string KeyName(KeyCode eKey)
        {
            if (eKey >= KeyCode.Alpha0 && eKey <= KeyCode.Alpha9)
            {
                return ((int)(eKey - KeyCode.Alpha0)).ToString();
            }
            if (eKey >= KeyCode.UpArrow)
            {
                return eKey.ToString().Replace("Arrow", string.Empty).ToLowerInvariant();
            }
            return eKey.ToString().ToLowerInvariant();
        }

        internal static void BeginFrame()
        {
            foreach (string s in s_aReleasing)
            {
                s_aHeld.Remove(s);
                s_aUp.Add(s);
            }
            s_aReleasing.Clear();
            foreach (string s in s_aQueued)
            {
                s_aDown.Add(s);
                s_aHeld.Add(s);
                s_aReleasing.Add(s);
            }
            s_aQueued.Clear();
        }

        internal static void EndFrame()
        {
            s_aDown.Clear();
            s_aUp.Clear();
        }
    }
}
