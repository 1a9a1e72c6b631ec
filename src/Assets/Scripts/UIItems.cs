/*
 * Inventory panel that collects its item slots from two parent transforms at Start and answers
 * fullness queries over the unequipped slots. It also shows a class portrait that the arrow
 * buttons step through. OnShow starts from the player's current class, and the portrait sprite
 * comes from GameManager's class data.
 */
using UnityEngine;

public class UIItems : MonoBehaviour
{
	public Transform EquippedSlots;
	public Transform Slots;
	public UnityEngine.UI.Image ClassPortrait;

	private UIItemSlot[] m_kSlots;
	private UIItemSlot[] m_kEquippedSlots;

	private Hero.HeroClasses m_eClass;

	void Start ()
	{
		InitSlots ();
	}

	public void OnShow ()
	{
		Debug.Log ("UIItems::OnShow");

		m_eClass = GameManager.Instance.ThePlayer.HeroClass;
		RefreshSelectedClass ();
	}

	void InitSlots ()
	{
		// GetComponentsInChildren skips inactive objects by default, so only slots that are active
		// at Start are tracked.
		m_kSlots = Slots.GetComponentsInChildren<UIItemSlot> ();
		m_kEquippedSlots = EquippedSlots.GetComponentsInChildren<UIItemSlot> ();
	}

	public void OnLeftArrowClick ()
	{
		m_eClass--;
		RefreshSelectedClass ();
	}

	public void OnRightArrowClick ()
	{
		m_eClass++;
		RefreshSelectedClass ();
	}

	/// <summary>
	/// Returns true once four non-empty slots are counted, whatever the total slot count; null
	/// entries are skipped.
	/// </summary>
	public bool IsInventoryAlmostFull()
	{
		int iNumFull = 0;

		for(int i = 0; i < m_kSlots.Length; ++i)
		{
			if(m_kSlots[i] != null && !m_kSlots[i].IsEmpty())
			{
				iNumFull++;

				if(iNumFull >= 4)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Full means no non-null slot is empty; an empty slot array therefore counts as full.
	/// </summary>
	public bool IsInventoryFull()
	{
		bool bFull = true;

		for( int i = 0; i < m_kSlots.Length; ++i )
		{
			if( m_kSlots[i] != null && m_kSlots[i].IsEmpty() )
			{
				return false;
			}
		}
		
		return bFull;
	}

	void Update ()
	{
	
	}

	public void RefreshSelectedClass ()
	{
		ClassData kData = GameManager.Instance.GetClassData( m_eClass );

		ClassPortrait.sprite = kData.ClassIcon;
	}

	public void OnCloseClick()
	{
		GameAudioManager.Instance.PlaySound ("click_close", 0.8f);
		GameManager.Instance.ClosePanel( gameObject );
	}
}
