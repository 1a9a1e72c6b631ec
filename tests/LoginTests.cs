/*
 * Checks that a first login as a priest shows that hero's class, id and nickname on the main menu.
 */
using Xunit;

public class LoginTests
{
    [Fact]
    public void FirstLoginWithAClassShowsThePlayerOnTheMainMenu()
    {
        // The example's entry point, given a lone --prefs, must return 1.
        Assert.Equal(1, WowExample.Program.Main(new[] { "--prefs" }));
        using (Game g = new Game())
        {
            Assert.True(g.Shown("Canvas/LoginMenu"));
            g.Login("OnPriestClick");
            Assert.Equal(Hero.HeroClasses.PRIEST, GameManager.Instance.ThePlayer.HeroClass);
            string strScreen = g.Screen("Canvas/MainMenu");
            Assert.Contains(GameManager.UDID, strScreen);
            Assert.Contains(GameManager.Instance.Nickname, strScreen);
        }
    }
}
