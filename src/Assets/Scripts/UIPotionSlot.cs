/*
 * One selectable potion slot in the pre-match menu. Start looks up its shop item by Id, finds the
 * selected and unselected child objects named after the item's ProductName, shows the owned count
 * and starts unselected. Tapping toggles selection while potions are owned, and opens the shop's
 * potion section when none are. Refresh, which UIMain calls again after counts change, drops the
 * selection once the count reaches zero.
 */
using UnityEngine;

public class UIPotionSlot : MonoBehaviour
{
	public int Id;
	GameObject m_SelectedState;
	GameObject m_UnselectedState;

	public UnityEngine.UI.Image Icon;
	public UnityEngine.UI.Text AmountText;
	public UnityEngine.UI.Text TypeText;

	GameManager.ShopItemInfo m_Info;
	int m_iAmount;

	public Transform SelectedParent;
	public Transform UnselectedParent;

	void Start()
	{
		// Every state child is hidden first, so only the two found below can become visible.
		GameUtils.DeactivateChildren (SelectedParent);
		GameUtils.DeactivateChildren (UnselectedParent);

		m_Info = GameManager.Instance.GetShopItemInfo ( Id );

		// These paths must exist under the slot, because Find returns null for a missing path and
		// .gameObject on null throws.
		m_SelectedState = transform.Find ("anim/selectedState/"+m_Info.ProductName).gameObject;
		m_UnselectedState = transform.Find ("anim/unselectedState/"+m_Info.ProductName).gameObject;

		Refresh ();
		Unselect ();
	}

	public void Refresh()
	{
		// m_Info is only set in Start, so calls made before Start do nothing.
		if ( m_Info == null )
			return;

		Icon.sprite = m_Info.Icon;
		
		// Other product names leave m_iAmount at its previous value.
		if(m_Info.ProductName == "PotXp")
			m_iAmount = GameManager.PlayerData.PotXp;
		else if(m_Info.ProductName == "PotHp")
			m_iAmount = GameManager.PlayerData.PotHp;
		else if(m_Info.ProductName == "PotPw")
			m_iAmount = GameManager.PlayerData.PotPw;

		AmountText.text = m_iAmount + "";
		
		TypeText.text = m_Info.name;
		
		// Drops the selection once the count reaches zero, so an empty potion cannot stay picked.
		if ( m_SelectedState != null && m_iAmount <= 0 )
		{
			Unselect ();
		}
	}

	private bool selected = false;

	public bool IsSelected()
	{
		return selected;
	}
	
	private void Select()
	{
		m_UnselectedState.SetActive (false);
		// Turning the object off before turning it on re-runs its enable logic even if it was
		// already active.
		m_SelectedState.SetActive (false);
		m_SelectedState.SetActive (true);
		selected = true;
	}
	
	private void Unselect()
	{
		m_SelectedState.SetActive (false);
		m_UnselectedState.SetActive (true);
		selected = false;
	}

	public void TogglePotionSelection()
	{
		// With no potions of this kind, the tap opens the shop instead of selecting.
		if ( m_iAmount <= 0 )
		{
			GameManager.Instance.ShowPanel<UIShop>();
			GameManager.Instance.ShopPanel.SnapToPotionsSection();
			return;
		}
		
		if(selected)
			Unselect ();
		else
			Select ();
	}
}
