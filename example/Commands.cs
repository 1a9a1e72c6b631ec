using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace WowExample
{
    // The typed commands: what a player's clicks, touches and key presses would do. Used by Program (standard
    // input) and by tests in-process (Run / Tick on the scene Scene.Build made).
    //   press PATH            the Button at PATH is clicked (its onClick runs)
    //   call PATH METHOD [ARG] a public method of a component on the object at PATH is called, as an onClick would
    //   click X Z / rclick X Z a left / right click on the ground point X,Z (or on a hero standing there)
    //   drag DX               the mouse is held and moved DX over a few frames (turns the offgame character)
    //   key K                 key K is pressed for one frame (a letter, a digit, or a KeyCode name)
    //   type PATH TEXT        the InputField at PATH gets TEXT
    //   wait SECONDS          the game runs that long in real time
    //   show [PATH]           the active objects and texts under PATH (or the whole scene): the screen, with cameras and sounds
    //   quit
    public static class Commands
    {
        public const float FRAME = 0.02f;
        static readonly Stopwatch s_kClock = Stopwatch.StartNew();
        static double s_fLastTick = -1;

        // Runs one frame, with the real time since the previous one.
        public static void Tick(float fDelta)
        {
            try
            {
                Host.Tick(fDelta);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("[exception] " + e);
            }
        }

        // Runs frames in real time, about every 20 ms, for that long.
        public static void RunFor(float fSeconds)
        {
            double fEnd = s_kClock.Elapsed.TotalSeconds + fSeconds;
            do
            {
                TickNow();
                Thread.Sleep((int)(FRAME * 1000));
            }
            while (s_kClock.Elapsed.TotalSeconds < fEnd);
        }

        // Runs one frame with the real time since the last one (at most a quarter second, as Unity caps deltaTime).
        public static void TickNow()
        {
            double fNow = s_kClock.Elapsed.TotalSeconds;
            float fDelta = s_fLastTick < 0 ? FRAME : (float)Math.Min(fNow - s_fLastTick, 0.25);
            s_fLastTick = fNow;
            Tick(fDelta);
        }

        // Runs one command line; returns false on quit.
        public static bool Run(string strLine)
        {
            strLine = strLine.Trim();
            if (strLine.Length == 0 || strLine.StartsWith("#"))
                return true;
            System.Console.WriteLine("> " + strLine);
            string[] a = strLine.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string strRest = a.Length > 1 ? a[1].Trim() : string.Empty;
            try
            {
                switch (a[0])
                {
                    case "quit":
                        return false;
                    case "wait":
                        RunFor(ParseFloat(strRest));
                        break;
                    case "press":
                        Press(strRest);
                        break;
                    case "call":
                        Call(strRest);
                        break;
                    case "click":
                    case "rclick":
                        Click(strRest, a[0] == "click" ? 0 : 1);
                        break;
                    case "drag":
                        Drag(ParseFloat(strRest));
                        break;
                    case "key":
                        KeyCode eKey;
                        if (strRest.Length > 1 && Enum.TryParse(strRest, true, out eKey))
                            Input.HostKey(eKey);
                        else
                            Input.HostKey(strRest);
                        TickNow();
                        break;
                    case "type":
                        Type(strRest);
                        break;
                    case "show":
                        System.Console.Write(Show(strRest));
                        break;
                    default:
                        System.Console.WriteLine("unknown command " + a[0] + " (press, call, click, rclick, drag, key, type, wait, show, quit)");
                        break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                System.Console.WriteLine("(" + e.Message + ")");
            }
            catch (Exception e)
            {
                System.Console.WriteLine("[exception] " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
            }
            return true;
        }

        static float ParseFloat(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        // An object by its path from the scene root ("Canvas/LoginMenu/Priest"), or from another root object
        // (a hero "User_100000", or the first of "User_*").
        public static GameObject Find(string strPath)
        {
            strPath = strPath.Trim('/');
            if (strPath.Length == 0)
                return Scene.Root;
            Transform t = Scene.Root.transform.Find(strPath);
            if (t != null)
                return t.gameObject;
            string[] parts = strPath.Split('/', 2);
            foreach (Transform root in Roots())
            {
                bool bMatch = parts[0].EndsWith("*") ? root.name.StartsWith(parts[0].TrimEnd('*')) : root.name == parts[0];
                if (!bMatch)
                    continue;
                t = parts.Length == 1 ? root : root.Find(parts[1]);
                if (t != null)
                    return t.gameObject;
            }
            throw new ArgumentException("no object at " + strPath);
        }

        static Transform[] Roots()
        {
            return Array.FindAll(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.parent == null);
        }

        static void Press(string strPath)
        {
            GameObject go = Find(strPath);
            Button b = go.GetComponent<Button>();
            if (b == null)
                throw new ArgumentException(strPath + " has no Button");
            if (!go.activeInHierarchy || !b.interactable)
                System.Console.WriteLine("(" + strPath + " is " + (go.activeInHierarchy ? "not interactable" : "not shown") + ")");
            else
                b.onClick.Invoke();
            TickNow();
        }

        static void Call(string strArgs)
        {
            string[] a = strArgs.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            GameObject go = Find(a[0]);
            string strArg = a.Length > 2 ? a[2] : null;
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                foreach (MethodInfo m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (m.Name != a[1] || ps.Length != (strArg == null ? 0 : 1))
                        continue;
                    object[] args = strArg == null ? null : new[] { Parse(strArg, ps[0].ParameterType) };
                    m.Invoke(mb, args);
                    TickNow();
                    return;
                }
            }
            throw new ArgumentException("no component on " + a[0] + " has a public " + a[1] + (strArg == null ? "()" : "(arg)"));
        }

        static object Parse(string s, Type t)
        {
            if (t == typeof(string))
                return s;
            if (t.IsEnum)
                return Enum.Parse(t, s, true);
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        static void Click(string strArgs, int iButton)
        {
            string[] a = strArgs.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Input.HostSetMousePosition(new Vector3(ParseFloat(a[0]), ParseFloat(a[1]), 0));
            Input.HostClick(iButton);
            TickNow();
            TickNow();
        }

        // The mouse held down and moved by DX in ten steps, one a frame.
        static void Drag(float fDx)
        {
            Vector3 kPos = Input.mousePosition;
            for (int i = 1; i <= 10; i++)
            {
                Input.HostSetMousePosition(kPos + new Vector3(fDx * i / 10f, 0, 0));
                Input.HostClick(0);
                TickNow();
                Thread.Sleep((int)(FRAME * 1000));
            }
            TickNow();
        }

        static void Type(string strArgs)
        {
            string[] a = strArgs.Split(' ', 2);
            InputField f = Find(a[0]).GetComponent<InputField>();
            if (f == null)
                throw new ArgumentException(a[0] + " has no InputField");
            f.text = a.Length > 1 ? a[1] : string.Empty;
            TickNow();
        }

        // The screen: active objects under PATH, indented, with their texts, icons, bars, buttons ([press]), heroes' state,
        // cameras' positions and the clips playing (what is heard).
        public static string Show(string strPath)
        {
            StringBuilder sb = new StringBuilder();
            if (strPath.Trim().Length > 0)
            {
                Show(Find(strPath).transform, 0, sb);
                return sb.ToString();
            }
            foreach (Transform root in Roots())
            {
                if (root.gameObject.activeInHierarchy)
                    Show(root, 0, sb);
            }
            return sb.ToString();
        }

        static void Show(Transform t, int iDepth, StringBuilder sb)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            sb.Append(' ', iDepth * 2).Append(t.name);
            Text text = t.GetComponent<Text>();
            if (text != null && !string.IsNullOrEmpty(text.text))
                sb.Append(": \"").Append(text.text.Replace("\n", "\\n")).Append('"');
            TextMesh mesh = t.GetComponent<TextMesh>();
            if (mesh != null && !string.IsNullOrEmpty(mesh.text))
                sb.Append(": \"").Append(mesh.text).Append('"');
            if (t.GetComponent<Button>() != null)
                sb.Append(" [press]");
            InputField input = t.GetComponent<InputField>();
            if (input != null)
                sb.Append(" [input: \"").Append(input.text).Append("\"]");
            Image img = t.GetComponent<Image>();
            if (img != null && img.sprite != null)
                sb.Append(" [").Append(img.sprite.name).Append(']');
            if (img != null && img.fillAmount > 0f && img.fillAmount < 1f)
                sb.Append(" (fill ").Append(img.fillAmount.ToString("0.00", CultureInfo.InvariantCulture)).Append(')');
            float fTurn = t.localRotation.eulerAngles.y;
            if (fTurn > 0.5f && fTurn < 359.5f && t.GetComponent<Hero>() == null)
                sb.Append(" (turned ").Append(fTurn.ToString("0", CultureInfo.InvariantCulture)).Append("°)");
            Hero h = t.GetComponent<Hero>();
            if (h != null)
                sb.Append(string.Format(CultureInfo.InvariantCulture, " (hero {0} id {1} {2} hp {3}/{4} mp {5} at {6:0.0},{7:0.0})",
                    h.Nickname, h.HeroID, h.HeroClass, h.Hp, h.HpMax, h.Mp, t.position.x, t.position.z));
            if (t.GetComponent<Camera>() != null)
                sb.Append(string.Format(CultureInfo.InvariantCulture, " (camera at {0:0.0},{1:0.0},{2:0.0})", t.position.x, t.position.y, t.position.z));
            foreach (AudioSource src in t.GetComponents<AudioSource>())
            {
                if (src.isPlaying)
                    sb.Append(" (playing ").Append(src.clip.name).Append(src.mute ? " muted)" : ")");
            }
            sb.Append('\n');
            for (int i = 0; i < t.childCount; i++)
                Show(t.GetChild(i), iDepth + 1, sb);
        }
    }
}
