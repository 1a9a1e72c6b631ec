/*
 * Makes in-app purchases through the Google IAB plugin. Initialize hooks the plugin's events,
 * starts it with the public key and asks the store about every shop item marked IsInApp. The
 * answers fill the price cache used by the purchase buttons. PurchaseProduct keeps one success
 * callback, holds GameClient's disconnect timing, tells the server and opens the store. The plugin
 * then answers with either a success event, which sends the purchase to the server for validation
 * before calling back, or a failure event, which undoes that state and shows a message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// In-app purchases through the Google IAB plugin. Nothing is granted without the store's word:
/// a paid purchase goes to the server's validation (GameManager.ValidatePurchase), then to onSuccess.
/// </summary>
public class WoW_InAppManager : MonoBehaviour
{
    /// <summary>
    /// Each Awake overwrites this, so the last instance awakened is the one used.
    /// </summary>
    public static WoW_InAppManager Instance = null;

    [SerializeField] string GooglePublicKey = string.Empty;

    /// <summary>
    /// Guards against a second call subscribing the events twice.
    /// </summary>
    bool m_bInitialized = false;
    Action m_pOnSuccess;
    /// <summary>
    /// Store product ID to the price string the store reports.
    /// </summary>
    Dictionary<string, string> m_kStorePrices = new Dictionary<string, string>();

    void Awake()
    {
        Instance = this;
    }

    public void Initialize()
    {
        if (m_bInitialized)
            return;
        m_bInitialized = true;

        GoogleIAB.queryInventorySucceededEvent += OnQueryInventorySucceeded;
        GoogleIAB.purchaseSucceededEvent += OnPurchaseSucceeded;
        GoogleIAB.purchaseFailedEvent += OnPurchaseFailed;
        GoogleIAB.init(GooglePublicKey);

        List<string> skus = new List<string>();
        for (int i = 0; i < GameManager.Instance.ShopItemsInfos.Length; i++)
        {
            if (GameManager.Instance.ShopItemsInfos[i].IsInApp)
                skus.Add(GameManager.Instance.ShopItemsInfos[i].ProductName);
        }
        // Prices arrive later in OnQueryInventorySucceeded; until then the buttons show fake
        // prices.
        GoogleIAB.queryInventory(skus.ToArray());
    }

    void OnDestroy()
    {
        GoogleIAB.queryInventorySucceededEvent -= OnQueryInventorySucceeded;
        GoogleIAB.purchaseSucceededEvent -= OnPurchaseSucceeded;
        GoogleIAB.purchaseFailedEvent -= OnPurchaseFailed;
    }

    void OnQueryInventorySucceeded(List<GooglePurchase> kPurchases, List<GoogleSkuInfo> kSkus)
    {
        for (int i = 0; i < kSkus.Count; i++)
        {
            // A repeated query overwrites earlier prices; the purchases list is not used here.
            m_kStorePrices[kSkus[i].productId] = kSkus[i].price;
        }
    }

    public string GetPriceForPurchaseButton(int iShopItemID)
    {
        GameManager.ShopItemInfo pInfo = GameManager.Instance.GetShopItemInfo(iShopItemID);
        string strPrice = null;
        if (m_kStorePrices.TryGetValue(pInfo.ProductName, out strPrice))
            return strPrice;
        // Used when the store has not answered or does not know the product.
        return pInfo.ProductFakePrice;
    }

    public void PurchaseProduct(int iShopItemID, Action onSuccess)
    {
        PurchaseProduct(GameManager.Instance.GetShopItemInfo(iShopItemID).ProductName, onSuccess);
    }

    public void PurchaseProduct(string strProduct, Action onSuccess)
    {
        UIDebug.Log("purchasing " + strProduct);
        // Holds only one callback, so a second purchase before the answer replaces the first.
        m_pOnSuccess = onSuccess;
        // Keeps the time spent in the store out of GameClient's RTT.
        GameClient.AvoidDisconnection = true;
        GameManager.Instance.SendPurchaseStarted();
        GoogleIAB.purchaseProduct(strProduct, GameManager.UDID);
    }

    void OnPurchaseSucceeded(GooglePurchase kPurchase)
    {
        UIDebug.Log("store purchase paid " + kPurchase.productId);
        // AvoidDisconnection stays set on this path; only the failure handler in this class clears
        // it.
        GameManager.Instance.ValidatePurchase(kPurchase);
        m_pOnSuccess();
        m_pOnSuccess = null;
    }

    void OnPurchaseFailed(string strError)
    {
        UIDebug.Log("store purchase failed " + strError);
        m_pOnSuccess = null;
        GameClient.AvoidDisconnection = false;
        GameManager.Instance.SendPurchaseAborted();
        GameManager.Instance.InappFeedbackUI.TitleText.text = "Purchase";
        GameManager.Instance.ShowInAppFeedbackMenu("purchase failed! " + strError, true);
    }
}
