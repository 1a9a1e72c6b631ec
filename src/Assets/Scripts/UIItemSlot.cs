/*
 * One inventory slot. Setup stores an ItemInfo and shows its icon and ID, and ClearSlot drops the
 * item and hides the icon; a null item means the slot is empty.
 */
using UnityEngine;

public class UIItemSlot : MonoBehaviour
{
	public UnityEngine.UI.Image Icon;
	public UnityEngine.UI.Text DebugText;

	ItemInfo m_pItemInfo;

	public bool IsEmpty()
	{
		return m_pItemInfo == null;
	}

	public void ClearSlot()
	{
		m_pItemInfo = null;
		Icon.gameObject.SetActive(false);
	}

	public void Setup( ItemInfo kInfo )
	{
		m_pItemInfo = kInfo;

		DebugText.text = kInfo.ID;
		Icon.sprite = kInfo.Icon;

		Icon.gameObject.SetActive(true);
	}
}
