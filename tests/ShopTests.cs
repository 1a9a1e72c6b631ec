/*
 * Tests shop flows through the Game harness against a server profile, reached through Profile,
 * that holds gold, potions, chests and unlocks; each test checks both the client screens and that
 * profile. GoogleIAB.TestMarkNextPurchasePaid lets the next store purchase go through, and the
 * server accepts its token only after MarkTokenValid. An unpaid purchase fails at the store, and a
 * paid one whose token wasn't accepted fails at the server. The lambda passed to Game sets server
 * options such as start gold, the free-gold wait and match length.
 */
using System;
using System.Linq;
using Xunit;

// Jobs 5 and 18-22: class unlock, shop with gold and in-app, free gold, surprise chests, potions.
public class ShopTests
{
    const string FREE_GOLD_TIMER = "Canvas/ShopPanel/FreeGold/TimerText";

    static GameServer.Profile Profile(Game g)
    {
        // Reads the first client's profile, so each test relies on a single connected client.
        return g.Server.Clients.First().Profile;
    }

    [Fact]
    public void UnlockingALockedWarlockAsksTheStoreAndUnpaidUnlocksNothing()
    {
        using (Game g = new Game())
        {
            g.Login("OnWarlockClick");
            Assert.True(g.Shown("Canvas/MainMenu/LockedChar"));
            g.Run("press Canvas/MainMenu/LockedChar/Unlock");
            // The unpaid store purchase gives one PURCHASE_START and then one PURCHASE_ABORTED,
            // and neither the client data nor the server profile unlocks the warlock.
            Assert.True(g.Until(() => g.Received("PURCHASE_ABORTED|") == 1));
            Assert.Equal(1, g.Received("PURCHASE_START|"));
            Assert.Contains("purchase failed! unpaid", g.Screen("Canvas/InappFeedback"));
            Assert.True(g.Shown("Canvas/MainMenu/LockedChar"));
            Assert.False(GameManager.PlayerData.UnlockedWarlock || Profile(g).UnlockedWarlock);
        }
    }

    [Fact]
    public void APotionBoughtWithGoldLowersTheGoldAndNotEnoughGoldSendsNothing()
    {
        using (Game g = new Game(s => s.StartGold = 80))
        {
            g.Login();
            // a second tap before the server answers buys nothing more
            g.Run("press Canvas/MainMenu/Shop", "press Canvas/ShopPanel/Potions/PotXp", "press Canvas/ShopPanel/Potions/PotXp");
            // The potion costs 50: gold goes from 80 to 30, and the double tap still brings only
            // one potion.
            Assert.True(g.Until(() => g.Text("Canvas/MainMenu/GoldText") == "30"));
            Assert.Equal(1, GameManager.PlayerData.PotXp);
            // At 30 gold the client refuses a third tap, so the server receives just one
            // SOFT_PURCHASE.
            g.Run("press Canvas/ShopPanel/Potions/PotXp");
            Assert.Contains("not enough gold!", g.Screen("Canvas/WaitingPopup"));
            g.Run("wait 0.5");
            Assert.Equal(1, g.Received("SOFT_PURCHASE|"));
            Assert.Equal((30, 1), (Profile(g).Gold, Profile(g).PotXp));
        }
    }

    [Fact]
    public void AnInAppGoldPackIsGrantedOnlyWhenPaidAndTheServerTakesTheToken()
    {
        using (Game g = new Game())
        {
            g.Login();
            g.Run("press Canvas/MainMenu/ShopGold", "press Canvas/ShopPanel/Gold/gold_pack_02");
            Assert.Contains("purchase failed! unpaid", g.Screen("Canvas/InappFeedback"));
            // This purchase is paid at the store, but the server hasn't accepted its token, so it
            // answers not valid and gold stays at 200.
            GoogleIAB.TestMarkNextPurchasePaid("refused");
            g.Run("press Canvas/ShopPanel/Gold/gold_pack_02");
            Assert.True(g.Until(() => g.Screen("Canvas/InappFeedback").Contains("not valid token gold_pack_02")));
            Assert.Equal("200", g.Text("Canvas/MainMenu/GoldText"));
            // Once the token is accepted, the pack adds 500 and takes gold from 200 to 700 on both
            // client and server.
            g.Server.MarkTokenValid("paid");
            GoogleIAB.TestMarkNextPurchasePaid("paid");
            g.Run("press Canvas/ShopPanel/Gold/gold_pack_02");
            Assert.True(g.Until(() => g.Text("Canvas/MainMenu/GoldText") == "700"));
            Assert.Equal(700, Profile(g).Gold);
        }
    }

    [Fact]
    public void FreeGoldAfterTheAdAddsGoldAndCountsDownRefusingASecondTry()
    {
        using (Game g = new Game(s => s.FreeGoldWaitSeconds = 5))
        {
            g.Login();
            g.Run("press Canvas/MainMenu/Shop", "press Canvas/ShopPanel/FreeGold");
            Assert.True(g.Logged("The ad was successfully shown."));
            // The ad grants 50 gold, from 200 to 250. The 5-second wait then counts down, and a
            // second try at 3'' is refused with gold left at 250.
            Assert.True(g.Until(() => g.Text("Canvas/MainMenu/GoldText") == "250"));
            Assert.True(g.Until(() => g.Text(FREE_GOLD_TIMER) == "3''"));
            g.Run("press Canvas/ShopPanel/FreeGold");
            Assert.True(g.Until(() => g.Screen("Canvas/WaitingPopup").Contains("request failed!")));
            Assert.Equal((250, "250"), (Profile(g).Gold, g.Text("Canvas/MainMenu/GoldText")));
        }
    }

    [Fact]
    public void ChestsOpenFreeAfterTheAdAndPaidOnlyWhenBought()
    {
        using (Game g = new Game())
        {
            g.Login();
            g.Run("press Canvas/MainMenu/FreeChestButton", "press Canvas/SurpriseChest/ChestFree");
            Assert.True(g.Until(() => g.Shown("Canvas/ChestOpenMenu")));
            // The free chest opens after the ad, and its reward is gold or potions.
            Assert.Matches("gold|potions", g.Text("Canvas/ChestOpenMenu/RewardText"));
            g.Run("press Canvas/ChestOpenMenu/Close", "press Canvas/MainMenu/ChestButton", "press Canvas/SurpriseChest/ChestPay");
            Assert.Contains("purchase failed! unpaid", g.Screen("Canvas/InappFeedback"));
            // The unpaid chest sends no SPIN_AND_WIN beyond the one from the free chest.
            Assert.Equal(1, g.Received("SPIN_AND_WIN|"));
            g.Server.MarkTokenValid("chest");
            GoogleIAB.TestMarkNextPurchasePaid("chest");
            g.Run("press Canvas/InappFeedback/Close", "press Canvas/MainMenu/ChestButton", "press Canvas/SurpriseChest/ChestPay");
            Assert.True(g.Until(() => g.Received("SPIN_AND_WIN|") == 2 && g.Shown("Canvas/ChestOpenMenu")));
            // After both opens the profile has no surprise chests left and the daily chest is
            // used.
            Assert.Equal((0, false), (Profile(g).SurpriseChests, Profile(g).DailyChest));
        }
    }

    [Fact]
    public void UnlockedPotionsAreAnnouncedOnceChosenBeforeAMatchAndUsedUp()
    {
        using (Game g = new Game(s => s.MatchSeconds = 2))
        {
            g.Login();
            GameServer.Profile pr = Profile(g);
            g.Run("press Canvas/MainMenu/Shop", "press Canvas/ShopPanel/Potions/PotHp");
            Assert.True(g.Until(() => pr.PotHp == 1));
            // the server stand-in unlocks potions after a first finished match: announced on the main menu after Collect
            g.Run("press Canvas/ShopPanel/Close", "press Canvas/MainMenu/GameSelection/PlayButton/Play");
            Assert.True(g.Until(() => g.Shown("Canvas/GameResultsMenu/CollectButton"), 15));
            // The unlock popup doesn't appear on the results screen; it appears only after
            // Collect.
            Assert.False(g.Shown("Canvas/Unlocked"));
            g.Run("press Canvas/GameResultsMenu/CollectButton", "wait 0.5");
            Assert.True(g.Shown("Canvas/Unlocked/UnlockedPotions"));
            Assert.DoesNotContain("Icon", g.Screen("Canvas/Unlocked"));
            g.Restart();
            Assert.True(g.InMainMenu());
            // After Restart the popup doesn't come back, so it is shown only once.
            Assert.False(g.Shown("Canvas/Unlocked"));
            g.Run("wait 0.1", "press Canvas/MainMenu/GameSelection/PlayButton/Play");
            Assert.True(g.Shown("Canvas/MainMenu/PotionChoice"));
            // Choosing PotHp and confirming sends the second MATCH_REQUEST, and the server then
            // uses up the potion, taking PotHp from 1 to 0.
            g.Run("press Canvas/MainMenu/PotionChoice/PotHp", "press Canvas/MainMenu/PotionChoice/Confirm");
            Assert.True(g.Until(() => g.Received("MATCH_REQUEST|") == 2));
            Assert.Equal(1, g.Received("_WIZARD_010"));
            Assert.True(g.Until(() => pr.PotHp == 0));
        }
    }

    [Theory]
    [InlineData("gold_pack_02", "t_1", "gold-pack-02_t$1")]
    [InlineData("potions_pack", "a_b_c", "potions-pack_a$b$c")]
    public void InAppProductsGoWithDashesAndTokensWithDollarsThenTurnBack(string strProduct, string strToken, string strSent)
    {
        using (Game g = new Game())
        {
            g.Login();
            // Underscores separate wire fields, so underscores in the product are sent as dashes
            // and those in the token as dollars. For example, gold_pack_02 with t_1 goes out as
            // gold-pack-02_t$1. The reply names the product with its underscores back, and the
            // product is consumed even though the token is refused.
            GameManager.Instance.ValidatePurchase(new GooglePurchase { productId = strProduct, purchaseToken = strToken });
            Assert.True(g.Until(() => g.Screen("Canvas/InappFeedback").Contains("not valid token " + strProduct)));
            Assert.Equal(1, g.Received("VALIDATE_PURCHASE|1_" + strSent));
            Assert.Contains(strProduct, GoogleIAB.Consumed);
        }
    }

    [Theory]
    [InlineData(3725, "1h 2m 5''", false)]
    [InlineData(120, "2m ", false)]
    [InlineData(59, "59''", false)]
    [InlineData(0, "", true)]
    public void TheFreeGoldTimerShowsHoursMinutesSecondsAndTheShopBadgeWhenDone(int iSeconds, string strText, bool bBadge)
    {
        using (Game g = new Game())
        {
            // 3725 s is 1 h, 2 m and 5 s. For 120 s the zero seconds are dropped, leaving "2m ",
            // and 59 shows seconds only. At 0 the text is empty and the shop badge turns on.
            g.Run("call Canvas/ShopPanel/FreeGold UpdateTimerText " + iSeconds);
            Assert.Equal(strText, g.Text(FREE_GOLD_TIMER));
            Assert.Equal(bBadge, g.Find("Canvas/MainMenu/BadgeNewShop").activeSelf);
        }
    }
}
