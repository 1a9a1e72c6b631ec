/*
 * Shows one shop entry, looked up by ID from GameManager, and buys it on click. Start hides every
 * price widget, then lays the entry out either as an in-app purchase priced by WoW_InAppManager or
 * as a gold purchase. A click goes to WoW_InAppManager or to GameManager.SoftPurchaseRequest,
 * depending on IsInApp.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIShopItem : MonoBehaviour
{
    public int ID;

    public Text TitleText;

    public Text PriceText;
    public Text AmountGoldInApp;

    public Text GoldPriceText;

    public Image Icon;
    public GameObject GoldPriceIcon;

    public GameObject IconsGold;

    private GameManager.ShopItemInfo m_pData;

    private void Start ()
	{
        m_pData = GameManager.Instance.GetShopItemInfo( ID );

        TitleText.text = m_pData.name;

        Icon.sprite = m_pData.Icon;
        Icon.preserveAspect = true;

        AmountGoldInApp.gameObject.SetActive( false );
        PriceText.gameObject.SetActive( false );

        GoldPriceText.gameObject.SetActive( false );
        GoldPriceIcon.SetActive( false );

        if ( m_pData.IsInApp )
        {
            SetupForInapp( m_pData.GoldInAppAmount );
        }
        else
        {
            SetupForSoftPurchase( m_pData.GoldCost );
        }
    }

    /// <summary>
    /// In-app entries with a gold amount swap the plain icon for the IconsGold child named after
    /// the item ID; entries without one destroy IconsGold and keep the icon.
    /// </summary>
    private void SetupForInapp(int iGoldAmountInApp)
    {
        if( m_pData.GoldInAppAmount > 0 )
        {
            Icon.gameObject.SetActive( false );
            GameUtils.ActivateChild( IconsGold.transform, m_pData.ID + string.Empty );
        }
        else
        {
            Icon.gameObject.SetActive(true);
            Destroy( IconsGold );
        }

        AmountGoldInApp.gameObject.SetActive( iGoldAmountInApp > 0 );
        PriceText.gameObject.SetActive(true);

        AmountGoldInApp.text = iGoldAmountInApp + string.Empty;
        PriceText.text = WoW_InAppManager.Instance.GetPriceForPurchaseButton( ID );

        // The in-app layout moves the icon to a fixed local y of -9.4, keeping x and z.
        Icon.transform.localPosition = new Vector3( Icon.transform.localPosition.x, -9.4f, Icon.transform.localPosition.z );
    }

    /// <summary>
    /// The gold-purchase layout never uses the IconsGold group, so it is destroyed.
    /// </summary>
    private void SetupForSoftPurchase( int iGoldCost )
    {
        Destroy( IconsGold );
        Icon.gameObject.SetActive(true);

        GoldPriceText.gameObject.SetActive(true);
        GoldPriceText.text = iGoldCost + string.Empty;
        GoldPriceIcon.SetActive(true);
    }

    public void OnShopItemClick()
    {
        // Only gold-priced items with a positive cost are checked against the balance; in-app
        // items and items costing 0 go straight to their purchase request.
        if (m_pData.GoldCost > 0 && !m_pData.IsInApp && !GameManager.Instance.CanAfford(m_pData.GoldCost))
        {
            GameManager.Instance.ShowWaitingPopup("not enough gold!", true, false, true);
            return;
        }

        if (m_pData.IsInApp)
        {
            WoW_InAppManager.Instance.PurchaseProduct( m_pData.ID, OnPurchaseSuccess );
        }
        else
        {
            GameManager.Instance.SoftPurchaseRequest( m_pData.ProductName );
        }  
    }

    private void OnPurchaseSuccess()
    {
        Debug.Log("editor purchase does nothing");
    }

    private void Update ()
	{
        // m_pData stays null until Start has run.
        if ( m_pData == null )
            return;

        if ( m_pData.GoldCost > 0 && !m_pData.IsInApp )
        {
            bool bUserCanAfford = GameManager.Instance.CanAfford( m_pData.GoldCost );
        }

    }
}
