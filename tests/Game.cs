using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using WowExample;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test's world: the game server stand-in in-process on a free port, fresh prefs, and the example's scene.
public sealed class Game : IDisposable
{
    public readonly GameServer Server;
    public readonly string PrefsFolder;
    public readonly List<string> Log = new List<string>();
    readonly TextWriter m_pOut = Console.Out;
    readonly StringWriter m_pConsole = new StringWriter();

    public Game(Action<GameServer> pSetup = null, string strPrefsFolder = null)
    {
        // Game code and the server thread both write to the console. Synchronized serializes their
        // writes, and Tee keeps a copy for Received and Answered.
        Console.SetOut(TextWriter.Synchronized(new Tee(m_pConsole, m_pOut)));
        // Port 0 lets the system pick a free port. The short match wait keeps Play quick.
        Server = new GameServer(0) { MatchWaitSeconds = 0.2f };
        // Runs before Start, so the settings are in place when the server begins.
        if (pSetup != null)
            pSetup(Server);
        Server.Start();
        // Server.Port is read only after Start.
        Environment.SetEnvironmentVariable("WOW_SERVER_PORT", Server.Port.ToString());
        // A fresh folder for each test, so no prefs leak between tests; Restart reuses it on
        // purpose.
        PrefsFolder = strPrefsFolder ?? Path.Combine(Path.GetTempPath(), "wow-test-" + Guid.NewGuid().ToString("N"));
        PlayerPrefs.Folder = PrefsFolder;
        // Subscribed before the scene is built, so startup messages are caught too.
        Debug.Logged += OnLogged;
        Scene.Build();
    }

    void OnLogged(string strMessage, string strKind)
    {
        lock (Log)
            Log.Add(strKind + ": " + strMessage);
    }

    public bool Logged(string strPart)
    {
        lock (Log)
            return Log.Exists(l => l.Contains(strPart));
    }

    // how many packets the server stand-in got ("[server] <- 1 TYPE|data") / sent ("-> ") whose line holds that part
    public int Received(string strPart)
    {
        return ServerLines("[server] <- ", strPart);
    }

    public int Answered(string strPart)
    {
        return ServerLines("[server] -> ", strPart);
    }

    int ServerLines(string strStart, string strPart)
    {
        // The same lock Tee takes for each char, so ToString never runs during a write.
        lock (m_pConsole)
            return m_pConsole.ToString().Split('\n').Count(l => l.StartsWith(strStart) && l.Contains(strPart));
    }

    // runs typed commands, as the example's console does
    public void Run(params string[] kCommands)
    {
        foreach (string strCommand in kCommands)
            Commands.Run(strCommand);
    }

    // runs the game in real time until the condition holds; false after the timeout
    public bool Until(Func<bool> pCondition, float fSeconds = 10.0f)
    {
        DateTime kEnd = DateTime.Now.AddSeconds(fSeconds);
        // A condition that already holds costs no frames.
        while (!pCondition())
        {
            if (DateTime.Now > kEnd)
                return false;
            Commands.RunFor(0.05f);
        }
        Commands.TickNow();
        return true;
    }

    public GameObject Find(string strPath)
    {
        return Commands.Find(strPath);
    }

    public bool Shown(string strPath)
    {
        return Find(strPath).activeInHierarchy;
    }

    // the text of the Text at that path
    public string Text(string strPath)
    {
        return Find(strPath).GetComponent<UnityEngine.UI.Text>().text;
    }

    public string Screen(string strPath = "")
    {
        return Commands.Show(strPath);
    }

    // a first login through a class button of the login menu, until the main menu shows
    public void Login(string strButton = "OnFrostWizardClick")
    {
        Run("call GameManager " + strButton);
        // Asserts here, so a failed login names the button in the message.
        Assert.True(InMainMenu(), "no main menu after " + strButton);
    }

    // runs the game until the main menu shows, connected
    public bool InMainMenu()
    {
        return Until(() => Shown("Canvas/MainMenu") && GameManager.Instance.IsConnected());
    }

    // the scene goes, as when the application quits; the prefs stay for a next start
    public void Restart()
    {
        Scene.Unload();
        Scene.Build();
    }

    public void Dispose()
    {
        Scene.Unload();
        Debug.Logged -= OnLogged;
        Server.Stop();
        Console.SetOut(m_pOut);
        // Puts back statics the tests change, since later tests share them.
        GameClient.CLIENT_VERSION = "1.0";
        Time.timeScale = 1.0f;
        if (Directory.Exists(PrefsFolder))
            Directory.Delete(PrefsFolder, true);
    }
}

// the console goes on to the test's output and is kept for Received / Answered
sealed class Tee : TextWriter
{
    readonly TextWriter m_pKept, m_pOut;

    public Tee(TextWriter pKept, TextWriter pOut)
    {
        m_pKept = pKept;
        m_pOut = pOut;
    }

    public override Encoding Encoding
    {
        get { return Encoding.UTF8; }
    }

    public override void Write(char c)
    {
        // Locked so ServerLines never reads while a char is written. m_pOut needs no lock of its
        // own: SetOut already wrapped the whole Tee in Synchronized.
        lock (m_pKept)
            m_pKept.Write(c);
        m_pOut.Write(c);
    }
}
