using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace WowExample
{
    // What Unity's player does for the game: load the scene, run the player loop in real time, and turn the
    // typed commands (standard input, typed or piped) into clicks and key presses between frames.
    // usage: Example [--debug] [--bot] [--unlock-all] [--prefs DIR]
    public static class Program
    {
        public static int Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--debug": UIDebug.DEBUG_ENABLED = true; break;
                    case "--bot": GameManager.ENABLE_BOT_SESSION = true; break;
                    case "--unlock-all": GameManager.UNLOCK_ALL = true; break;
                    case "--prefs" when i + 1 < args.Length: PlayerPrefs.Folder = args[++i]; break;
                    default:
                        System.Console.WriteLine("usage: Example [--debug] [--bot] [--unlock-all] [--prefs DIR]");
                        return 1;
                }
            }

            BlockingCollection<string> kLines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string strLine;
                while ((strLine = System.Console.ReadLine()) != null)
                    kLines.Add(strLine);
                kLines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            Scene.Build();
            while (true)
            {
                string strLine;
                if (kLines.TryTake(out strLine))
                {
                    if (!Commands.Run(strLine))
                        break;
                    continue;
                }
                if (kLines.IsCompleted)
                    break;
                Commands.TickNow();
                Thread.Sleep((int)(Commands.FRAME * 1000));
            }
            // as Unity's player does when the application quits
            PlayerPrefs.Save();
            return 0;
        }
    }
}
