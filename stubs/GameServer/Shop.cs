// Stand-in for the game's server: the shop (gold purchases, free gold, chests, in-app validation).
using System;
using System.Collections.Generic;
using MsgTypes = MsgPacket.MsgTypeInfo.MsgTypes;

public partial class GameServer
{
    public Dictionary<string, int> Prices = new Dictionary<string, int> { { "PotXp", 50 }, { "PotHp", 50 }, { "PotPw", 50 } };
    public int FreeGoldAmount = 50;
    public int FreeGoldWaitSeconds = 4 * 3600;

    readonly HashSet<string> m_kValidTokens = new HashSet<string>();
    readonly Random m_pRandom = new Random();

    // test only: the billing check accepts this purchase token once (as the client sends it, '_' turned to '$')
    public void MarkTokenValid(string strToken)
    {
        lock (m_kValidTokens)
            m_kValidTokens.Add(strToken.Replace('_', '$'));
    }

    void RegisterShopHandlers()
    {
        On(MsgTypes.SOFT_PURCHASE, OnSoftPurchase);
        On(MsgTypes.FREE_GOLD, OnFreeGold);
        On(MsgTypes.SPIN_AND_WIN, OnSpinAndWin);
        On(MsgTypes.VALIDATE_PURCHASE, OnValidatePurchase);
        On(MsgTypes.PURCHASE_START, (c, p) => { });
        On(MsgTypes.PURCHASE_ABORTED, (c, p) => { });
        On(MsgTypes.WATCH_ACHIEVEMENTS, (c, p) => { });
    }

    void OnSoftPurchase(Client c, MsgPacket p)
    {
        Profile pr = c.Profile;
        string strProduct = p.GetField(1);
        int iPrice;
        bool bBought = Prices.TryGetValue(strProduct, out iPrice) && pr.Gold >= iPrice;
        if (bBought)
        {
            pr.Gold -= iPrice;
            AddPotions(pr, strProduct, 1);
        }
        Send(c, new MsgPacket(MsgTypes.SOFT_PURCHASE, c.ID + "_" + (bBought ? 1 : 0) + "_" + pr.Gold));
    }

    static void AddPotions(Profile pr, string strKind, int iCount)
    {
        if (strKind.Contains("Xp"))
            pr.PotXp += iCount;
        else if (strKind.Contains("Hp"))
            pr.PotHp += iCount;
        else if (strKind.Contains("Pw"))
            pr.PotPw += iCount;
    }

    void OnFreeGold(Client c, MsgPacket p)
    {
        Profile pr = c.Profile;
        if (pr.FreeGoldSecondsLeft > 0)
        {
            Send(c, new MsgPacket(MsgTypes.FREE_GOLD, c.ID + "_fail"));
            return;
        }
        pr.Gold += FreeGoldAmount;
        pr.FreeGoldSecondsLeft = FreeGoldWaitSeconds;
        Send(c, new MsgPacket(MsgTypes.FREE_GOLD, c.ID + "_" + FreeGoldAmount + "_" + pr.FreeGoldSecondsLeft));
    }

    void OnSpinAndWin(Client c, MsgPacket p)
    {
        Profile pr = c.Profile;
        bool bFree = p.GetBool(1);
        if (bFree ? !pr.DailyChest : pr.SurpriseChests <= 0)
        {
            Send(c, new MsgPacket(MsgTypes.SPIN_AND_WIN, c.ID + "_fail"));
            return;
        }
        if (bFree)
            pr.DailyChest = false;
        else
            pr.SurpriseChests--;

        string strReward;
        int iRoll = m_pRandom.Next(6);
        if (iRoll < 3)
        {
            int iGold = new[] { 100, 200, 500 }[iRoll];
            pr.Gold += iGold;
            strReward = iGold + " gold";
        }
        else
        {
            string strKind = new[] { "Xp", "Hp", "Pw" }[iRoll - 3];
            AddPotions(pr, strKind, 2);
            strReward = "2 " + new[] { "growth", "chan", "power" }[iRoll - 3] + " potions";
        }
        Send(c, new MsgPacket(MsgTypes.SPIN_AND_WIN, c.ID + "_" + strReward));
        // the client adds nothing itself from the reward text: send it the profile
        SendPlayerData(c);
    }

    void OnValidatePurchase(Client c, MsgPacket p)
    {
        string strProduct = p.GetField(1);
        bool bValid;
        lock (m_kValidTokens)
            bValid = m_kValidTokens.Remove(p.GetField(2));
        if (bValid)
            GrantPack(c.Profile, strProduct.Replace('-', '_'));
        Send(c, new MsgPacket(MsgTypes.VALIDATE_PURCHASE, c.ID + "_" + (bValid ? 1 : 0) + "_" + strProduct));
    }

    static void GrantPack(Profile pr, string strProduct)
    {
        int[] kGold = { 0, 0, 500, 1500, 3500, 8000, 20000 };
        for (int i = 2; i <= 6; i++)
        {
            if (strProduct.Contains("gold_pack_0" + i))
                pr.Gold += kGold[i];
        }
        if (strProduct.Contains("starter_pack"))
        {
            pr.Gold += 200;
            pr.PotXp += 3;
            pr.PotHp += 1;
            pr.PotPw += 1;
        }
        else if (strProduct.Contains("potions_pack"))
        {
            pr.PotXp += 5;
            pr.PotHp += 5;
            pr.PotPw += 5;
        }
        else if (strProduct.Contains("surprise_chest"))
            pr.SurpriseChests++;
        else if (strProduct.Contains("warlock_pack"))
            pr.UnlockedWarlock = true;
        else if (strProduct.Contains("sorcerer_pack"))
            pr.UnlockedSorcerer = true;
    }
}
