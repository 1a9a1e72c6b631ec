using System;
using Xunit;

public class ConnectionTests
{
    [Fact]
    public void NextStartKeepsTheUdidAndReconnectsWithTheLastClass()
    {
        using (Game g = new Game())
        {
            g.Login("OnPriestClick");
            string strUDID = GameManager.UDID;
            g.Restart();
            // This is read before Until runs the game, so the rebuilt scene must open on the
            // connecting state and only then reconnect by itself.
            Assert.True(g.Shown("Canvas/LoginMenu/Connecting"));
            Assert.True(g.InMainMenu(), "no reconnection on the next start");
            // The id read before the restart must come back unchanged, and the main menu must show
            // it with the priest chosen at the first login.
            Assert.Equal(strUDID, GameManager.UDID);
            Assert.Contains(strUDID, g.Screen("Canvas/MainMenu"));
            Assert.Contains("PRIEST", g.Screen("Canvas/MainMenu/SelectedClassText"));
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RefusedClientSeesItsMenuAndDoesNotReconnect(bool bBanned)
    {
        using (Game g = new Game())
        {
            // There are two ways to be refused: the server's banned set gets this client's id, or
            // the client claims version 0.9. Game.Dispose sets CLIENT_VERSION back to 1.0, so the
            // old version does not reach later tests.
            if (bBanned)
                g.Server.BannedUDIDs.Add(GameManager.UDID);
            else
                GameClient.CLIENT_VERSION = "0.9";
            // The four seconds leave room for any further connection attempt to appear in the log.
            g.Run("call GameManager OnPriestClick", "wait 4");
            string strMenu = bBanned ? "Canvas/ClientBannedMenu" : "Canvas/ClientRejectMenu";
            Assert.True(g.Shown(strMenu));
            if (bBanned)
                Assert.Contains(GameManager.UDID, g.Screen(strMenu));
            Assert.False(g.Shown("Canvas/MainMenu"));
            Assert.False(GameManager.Instance.IsConnected());
            // Game.OnLogged adds under this same lock. Exactly one connecting line means the
            // refusal stopped any retry.
            lock (g.Log)
                Assert.Single(g.Log, l => l.Contains("GameClient connecting"));
        }
    }

    [Fact]
    public void DroppedServerBringsTheLoginMenuAndTheClientComesBackByItself()
    {
        using (Game g = new Game())
        {
            g.Login();
            // Waiting for the server to count one user makes sure the session is fully in before
            // the server stops.
            Assert.True(g.Until(() => g.Screen("Canvas/MainMenu").Contains("Users online : 1")));
            g.Server.Stop();
            Assert.True(g.Until(() => g.Shown("Canvas/LoginMenu/Connecting") && !g.Shown("Canvas/MainMenu")), "no login menu after the server went");
            // For two seconds there is no server on the port, and the client sits on the login
            // menu.
            g.Run("wait 2");
            // The new server takes the port the client already knows. Game does not own it, so it
            // is stopped in the finally block here.
            GameServer pAgain = new GameServer(g.Server.Port);
            pAgain.Start();
            try
            {
                Assert.True(g.Until(() => g.Shown("Canvas/MainMenu") && GameManager.Instance.IsConnected(), 15), "not back on the main menu");
            }
            finally
            {
                pAgain.Stop();
            }
        }
    }

    [Fact]
    public void ChosenServerIsKeptAndItsHostUsed()
    {
        using (Game g = new Game())
        {
            // a first start: the server shown selected is the one used
            g.Run("wait 0.1");
            // With fresh prefs the Local button is marked and its host is localhost.
            Assert.True(g.Shown("Canvas/LoginMenu/Servers/Local/Selected"));
            Assert.False(g.Shown("Canvas/LoginMenu/Servers/Live/Selected"));
            Assert.Equal("localhost", GameClient.GetServerHost());
            g.Run("press Canvas/LoginMenu/Servers/Live");
            Assert.False(g.Shown("Canvas/LoginMenu/Servers/Local/Selected"));
            g.Login();
            Assert.True(g.Logged("GameClient connecting to 127.0.0.1:"));
            g.Restart();
            // After the rebuild the Live choice is still set, so it outlived the scene.
            Assert.Equal(GameClient.Servers.Live, GameClient.Server);
            Assert.Equal("127.0.0.1", GameClient.GetServerHost());
            // and shown selected: the default button's Start, which marks the kept choice, runs last
            g.Run("wait 0.1");
            // activeSelf tests the marker itself, whatever its parents show.
            Assert.True(g.Find("Canvas/LoginMenu/Servers/Live/Selected").activeSelf);
            Assert.False(g.Find("Canvas/LoginMenu/Servers/Local/Selected").activeSelf);
        }
    }

    [Fact]
    public void DebugOverlayShowsFpsLogsCountsAndItsButtonsWork()
    {
        // Set before the Game builds the scene and cleared in finally, since Game.Dispose does not
        // reset it.
        UIDebug.DEBUG_ENABLED = true;
        try
        {
            using (Game g = new Game())
            {
                g.Login();
                // The FPS line needs frames to have run, so it is waited for; the rest of the
                // overlay is read from the same screen afterwards.
                Assert.True(g.Until(() => g.Screen("Canvas/Debug").Contains("FPS ")), "no fps");
                string strScreen = g.Screen("Canvas/Debug");
                Assert.Contains("rtt = ", strScreen);
                Assert.Contains("Users online : 1", strScreen);
                Assert.Contains("playing : 0", strScreen);
                Assert.Contains("Connected to instance", strScreen);
                // Each debug button acts at once: audio goes off in GameAudioManager, then a
                // disconnect logs its reason and brings back the login menu.
                g.Run("press Canvas/Debug/Buttons/ToggleAudio");
                Assert.Contains("Audio OFF", g.Screen("Canvas/Debug"));
                Assert.False(GameAudioManager.Instance.SoundsEnabled);
                g.Run("press Canvas/Debug/Buttons/Disconnect");
                Assert.True(g.Shown("Canvas/LoginMenu"));
                Assert.True(g.Logged("GameClient disconnect: disconnect request from game"));
            }
        }
        finally
        {
            UIDebug.DEBUG_ENABLED = false;
        }
    }

    [Fact]
    public void BotSessionLogsInAsksForAMatchMovesAndCastsByItself()
    {
        // With this switch no Login call is made. The bot session logs in, asks for a match, moves
        // and casts by itself, so each step is seen only in the server's received lines, with
        // 30-second waits.
        GameManager.ENABLE_BOT_SESSION = true;
        try
        {
            using (Game g = new Game())
            {
                Assert.True(g.Until(() => GameManager.Instance.ThePlayer.IsPlaying, 30), "the bot did not get into a match");
                Assert.True(g.Received(" MATCH_REQUEST|") > 0);
                Assert.True(g.Until(() => g.Received(" MOVE|") > 0 && g.Received(" START_CAST|") > 0, 30), "the bot did not move and cast");
            }
        }
        finally
        {
            GameManager.ENABLE_BOT_SESSION = false;
        }
    }
}
