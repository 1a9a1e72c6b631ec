/*
 * Checks the MsgPacket wire format and the class data string GameServer builds, then checks that
 * the menu shows each class's level and xp from the server after a restart.
 */
using System.Globalization;
using System.Linq;
using Xunit;

public class RuleTests
{
    [Fact]
    public void WireLineGivesItsFieldsInTheInvariantCulture()
    {
        CultureInfo pCulture = CultureInfo.CurrentCulture;
        // Under it-IT the decimal separator is a comma, so 0.5 becomes 0.5f only if the fields are
        // read in the invariant culture. The finally block puts back the old culture.
        CultureInfo.CurrentCulture = new CultureInfo("it-IT");
        try
        {
            // Fields split on underscores after the type: 7, Bob, 2, host-1, 0.5, 1, 0, true. The
            // trailing carriage return is dropped, and a missing field such as 8 or 20 reads as
            // false or as an empty string.
            MsgPacket p = MsgPacket.Parse("CLASS_CONFIRM|7_Bob_2_host-1_0.5_1_0_true\r");
            Assert.Equal(MsgPacket.MsgTypeInfo.MsgTypes.CLASS_CONFIRM, p.Type);
            Assert.Equal(7, p.ClientID());
            Assert.Equal("Bob", p.GetField(1));
            Assert.Equal(2, p.GetInt(2));
            Assert.Equal(0.5f, p.GetFloat(4));
            Assert.Equal(new[] { true, false, true, false }, new[] { p.GetBool(5), p.GetBool(6), p.GetBool(7), p.GetBool(8) });
            Assert.Equal(string.Empty, p.GetField(20));
            Assert.Equal("CLASS_CONFIRM|7_Bob_2_host-1_0.5_1_0_true", p.ToString());
            Assert.Null(MsgPacket.Parse("NOT_A_TYPE|1"));
            Assert.Null(MsgPacket.Parse("no separator"));
        }
        finally
        {
            CultureInfo.CurrentCulture = pCulture;
        }
    }

    [Fact]
    public void PerClassPlayerDataFromTheServerShowsEachClassLevelAndXp()
    {
        using (Game g = new Game())
        {
            g.Login("OnPriestClick");
            GameServer.Profile pProfile = g.Server.Clients.First(c => c.Profile != null).Profile;
            pProfile.Level[Hero.HeroClasses.PRIEST] = 7;
            pProfile.Exp[Hero.HeroClasses.PRIEST] = 42;
            pProfile.Level[Hero.HeroClasses.SHAMAN] = 12;
            pProfile.Exp[Hero.HeroClasses.SHAMAN] = 5;
            // Each entry is one digit, a two-digit level and a three-digit xp. The priest's 207042
            // is 2, 07, 042, and classes left unchanged read level 01 and xp 000.
            Assert.Equal("012005,101000,207042,301000,401000", GameServer.ClassDataString(pProfile));
            g.Restart();
            Assert.True(g.InMainMenu());
            Assert.Contains("LevelText: \"7\"", g.Screen("Canvas/MainMenu"));
            Assert.Contains("ExpText: \"42/350\"", g.Screen("Canvas/MainMenu"));
            g.Run("press Canvas/MainMenu/ClassButtons/SHAMAN");
            Assert.Contains("LevelText: \"12\"", g.Screen("Canvas/MainMenu"));
            Assert.Contains("ExpText: \"5/600\"", g.Screen("Canvas/MainMenu"));
        }
    }
}
