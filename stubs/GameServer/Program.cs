// Stand-in for the game's server: the console program; settings come from the environment or the command line.
using System;
using System.Globalization;

static class Program
{
    static string Setting(string strName, string strDefault)
    {
        string strValue = Environment.GetEnvironmentVariable(strName);
        return string.IsNullOrEmpty(strValue) ? strDefault : strValue;
    }

    // usage: GameServer [port]
    static void Main(string[] args)
    {
        int iPort = int.Parse(args.Length > 0 ? args[0] : Setting("WOW_SERVER_PORT", "7777"));
        GameServer pServer = new GameServer(iPort);
        pServer.BannedUDIDs.AddRange(Setting("WOW_BANNED_UDIDS", "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        pServer.MatchSeconds = float.Parse(Setting("WOW_MATCH_SECONDS", "180"), CultureInfo.InvariantCulture);
        pServer.RespawnSeconds = float.Parse(Setting("WOW_RESPAWN_SECONDS", "5"), CultureInfo.InvariantCulture);
        pServer.Run();
    }
}
