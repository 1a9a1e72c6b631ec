// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): keys and values in a plain text file under PlayerPrefs.Folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// Unity keeps prefs in a platform store such as the registry on Windows. This stub writes
        /// them to playerprefs.txt in this folder, taken from WOW_PREFS_DIR or else a prefs folder
        /// under the working directory. Folder, which Unity lacks, lets each test point the prefs
        /// elsewhere.
        /// </summary>
        private static string s_strFolder = Environment.GetEnvironmentVariable("WOW_PREFS_DIR") ?? Path.Combine(Directory.GetCurrentDirectory(), "prefs");
        private static Dictionary<string, object> s_kValues;
        private static bool s_bSaveOnExit;

        // Folder of the prefs file; setting it drops what was loaded from the old folder.
        public static string Folder
        {
            get { return s_strFolder; }
            set { s_strFolder = value; s_kValues = null; }
        }

        private static string FilePath { get { return Path.Combine(s_strFolder, "playerprefs.txt"); } }

        // One line per key: kind (i, f, s), key, value; tab separated, with \t \n \\ escaped.
        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_kValues == null)
                {
                    if (!s_bSaveOnExit)
                    {
                        // Unity writes the prefs when the application quits.
                        s_bSaveOnExit = true;
                        AppDomain.CurrentDomain.ProcessExit += (o, e) => Save();
                    }
                    s_kValues = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string strLine in File.ReadAllLines(FilePath))
                        {
                            string[] a = strLine.Split('\t');
                            if (a.Length != 3)
                            {
                                continue;
                            }
                            string strValue = Unescape(a[2]);
                            s_kValues[Unescape(a[1])] = a[0] == "i" ? int.Parse(strValue, CultureInfo.InvariantCulture) : a[0] == "f" ? float.Parse(strValue, CultureInfo.InvariantCulture) : (object)strValue;
                        }
                    }
                }
                return s_kValues;
            }
        }

        private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        private static string Unescape(string s)
        {
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    c = s[++i];
                    c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
                }
                b.Append(c);
            }
            return b.ToString();
        }

        public static void SetInt(string strKey, int iValue) { Values[strKey] = iValue; }

        public static void SetFloat(string strKey, float fValue) { Values[strKey] = fValue; }

        public static void SetString(string strKey, string strValue) { Values[strKey] = strValue ?? string.Empty; }

        public static int GetInt(string strKey, int iDefault = 0) { return Values.TryGetValue(strKey, out object v) && v is int i ? i : iDefault; }

        public static float GetFloat(string strKey, float fDefault = 0f) { return Values.TryGetValue(strKey, out object v) && v is float f ? f : fDefault; }

        public static string GetString(string strKey, string strDefault = "") { return Values.TryGetValue(strKey, out object v) && v is string s ? s : strDefault; }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(s_strFolder);
            List<string> aLines = new List<string>();
            foreach (KeyValuePair<string, object> kPair in Values)
            {
                string strKind = kPair.Value is int ? "i" : kPair.Value is float ? "f" : "s";
                aLines.Add(strKind + "\t" + Escape(kPair.Key) + "\t" + Escape(Convert.ToString(kPair.Value, CultureInfo.InvariantCulture)));
            }
            File.WriteAllLines(FilePath, aLines);
        }
    }
}
