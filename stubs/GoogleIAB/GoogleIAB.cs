// Stand-in for the Google IAB billing plugin: every purchase answers unpaid (failed); only a test's own call makes one succeed.
using System;
using System.Collections.Generic;

// A purchase as the store reports it.
public class GooglePurchase
{
    public string productId;
    public string purchaseToken;
    public string developerPayload;
}

// A product's store listing (its price as the store shows it).
public class GoogleSkuInfo
{
    public string productId;
    public string price;
}

// The plugin's own object: it raises the answers on a later frame, as the real plugin's messages arrive.
public class GoogleIABManager : UnityEngine.MonoBehaviour
{
    internal static readonly Queue<Action> s_kAnswers = new Queue<Action>();

    void Update()
    {
        while (s_kAnswers.Count > 0)
            s_kAnswers.Dequeue()();
    }
}

// All answers come through the events, on the main thread, a frame after the call.
public static class GoogleIAB
{
    private static readonly Dictionary<string, string> s_kPrices = new Dictionary<string, string>();
    private static string s_strPaidToken;
    private static GoogleIABManager s_pManager;

    private static void Answer(Action pAnswer)
    {
        if (s_pManager == null)
            s_pManager = new UnityEngine.GameObject("GoogleIABManager").AddComponent<GoogleIABManager>();
        GoogleIABManager.s_kAnswers.Enqueue(pAnswer);
    }

    // Raised by queryInventory: owned purchases (none) and the listings of the asked skus that have a price set.
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;

    // Raised by purchaseProduct only when a test armed it with TestMarkNextPurchasePaid.
    public static event Action<GooglePurchase> purchaseSucceededEvent;

    // Raised by purchaseProduct otherwise, with the error text "unpaid".
    public static event Action<string> purchaseFailedEvent;

    // The skus consumed so far, in order.
    public static readonly List<string> Consumed = new List<string>();

    // Starts billing with the app's public key (nothing to answer).
    public static void init(string strPublicKey) { }

    // Answers queryInventorySucceededEvent; no prices unless a test set them (TestSetPrice).
    public static void queryInventory(string[] aSkus)
    {
        List<GoogleSkuInfo> aInfos = new List<GoogleSkuInfo>();
        foreach (string strSku in aSkus)
        {
            if (s_kPrices.TryGetValue(strSku, out string strPrice))
            {
                aInfos.Add(new GoogleSkuInfo { productId = strSku, price = strPrice });
            }
        }
        Answer(() => queryInventorySucceededEvent?.Invoke(new List<GooglePurchase>(), aInfos));
    }

    // Fails ("unpaid") unless a test armed exactly one success with TestMarkNextPurchasePaid.
    public static void purchaseProduct(string strSku, string strDeveloperPayload)
    {
        string strToken = s_strPaidToken;
        s_strPaidToken = null;
        if (strToken == null)
        {
            Answer(() => purchaseFailedEvent?.Invoke("unpaid"));
            return;
        }
        Answer(() => purchaseSucceededEvent?.Invoke(new GooglePurchase { productId = strSku, purchaseToken = strToken, developerPayload = strDeveloperPayload }));
    }

    // Records the sku as consumed.
    public static void consumeProduct(string strSku) { Consumed.Add(strSku); }

    // Test only: the next purchaseProduct succeeds once, with this purchase token.
    public static void TestMarkNextPurchasePaid(string strPurchaseToken) { s_strPaidToken = strPurchaseToken; }

    // Test only: the price queryInventory reports for this sku.
    public static void TestSetPrice(string strSku, string strPrice) { s_kPrices[strSku] = strPrice; }
}
