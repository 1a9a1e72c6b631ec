using UnityEngine;

/// <summary>
/// Gives gold and potions to the player's data and shows them on the main menu.
/// </summary>
public class UIGoldFeedback : MonoBehaviour
{
    public void ShowGoldFeedback(int iCoins, RectTransform kFrom, int iGoldPerCoin)
    {
        GameManager.PlayerData.Gold += iCoins * iGoldPerCoin;
        GameManager.Instance.MainMenu.UpdateGold(GameManager.PlayerData.Gold, true);
    }

    public void ShowPotFeedback(int iCount, RectTransform kFrom, string strKind)
    {
        if (strKind == "growth")
            GameManager.PlayerData.PotXp += iCount;
        else if (strKind == "chan")
            GameManager.PlayerData.PotHp += iCount;
        else if (strKind == "power")
            GameManager.PlayerData.PotPw += iCount;

        GameManager.Instance.MainMenu.RefreshUserData();
    }
}
