/*
 * Main menu for choosing a class before a match. OnShow runs from OnEnable and fills in the
 * nickname, connection info, class buttons and gold. Through RefreshUserData it also fills level,
 * experience, potion counts and chest badges, which in turn calls UpdateCharStats for HP, power,
 * rating rank and lock state. Update keeps the online count and class label current and lets the
 * player spin the character model by dragging. Button handlers open panels through GameManager,
 * start class purchases and save the keybind choice to PlayerPrefs.
 */
using UnityEngine;
using System;

public class UIMain : MonoBehaviour {
	/// <summary>
	/// Stored as its int index under the "KeybindsType" PlayerPrefs key, so member order decides
	/// what saved values mean.
	/// </summary>
	public enum KeybindsTypes
    {
        Default,
        Moba,
        Numbers
    }

	public UIClassButton[] ClassButtons;

	[SerializeField] UnityEngine.UI.Text NicknameText;
	[SerializeField] UnityEngine.UI.Text UserIDText;
	[SerializeField] UnityEngine.UI.Text UsersOnlineText;
	[SerializeField] UnityEngine.UI.Text SelectedClassText;

	[SerializeField] UIBar	ExpBar;
	[SerializeField] UnityEngine.UI.Text LevelText;
	[SerializeField] UnityEngine.UI.Text ExpText;
	[SerializeField] UnityEngine.UI.Text GoldText;

	[SerializeField] UnityEngine.UI.Text ClassHpText;
	[SerializeField] UnityEngine.UI.Text ClassPowerText;

	[SerializeField] GameObject GameSelection;
	[SerializeField] GameObject LockedChar;

	[SerializeField] GameObject CurrencyPotions;

	[SerializeField] UnityEngine.UI.Text RatingText;
	[SerializeField] GameObject LevelStuff;
	[SerializeField] GameObject RatingStuff;


	[SerializeField] GameObject FreeChest;
	[SerializeField] GameObject SurpriseChest;

	[SerializeField] UnityEngine.UI.Text PotXpCounterText;
	[SerializeField] UnityEngine.UI.Text PotHpCounterText;
	[SerializeField] UnityEngine.UI.Text PotPwCounterText;

	public UIPotionSlot PotSelection_Xp = null;
	public UIPotionSlot PotSelection_Hp = null;
	public UIPotionSlot PotSelection_Pw = null;
	[NonSerialized] public bool SelectedPot1;
	[NonSerialized] public bool SelectedPot2;
	[NonSerialized] public bool SelectedPot3;

	[SerializeField] Transform CharsRotator;
	Vector3 prevMousePos;
	/// <summary>
	/// charRot is the target rotation that drags build up; CharsRotator eases toward it each frame.
	/// </summary>
	Quaternion charRot;
	/// <summary>
	/// Degrees turned per pixel of horizontal drag, scaled by Time.deltaTime: at 60 fps a 10-pixel
	/// drag turns 10 degrees.
	/// </summary>
	private float RotSpeed = 60.0f;
	/// <summary>
	/// Slerp factor per second; at 60 fps each frame closes 10 percent of the remaining angle.
	/// </summary>
	private float RotDamp = 6.0f;

	public GameObject BadgeNewShop;


	/// <summary>
	/// Remembers which class a purchase is for, because the OnSuccessPurchase callback receives no
	/// argument.
	/// </summary>
	Hero.HeroClasses	m_WantToUnlock;

	public UnityEngine.UI.Text GoldFeeText;
	public GameObject GoldFee;


    [SerializeField] Transform RatingIcon;

	void UpdateCharRotation()
	{
		// prevMousePos is refreshed every frame, pressed or not, so the first frame of a drag only
		// sees that frame's movement. The delta is previous minus current x.
		if ( Input.GetMouseButton(0) )
			charRot *= Quaternion.Euler( 0.0f, ( prevMousePos.x - Input.mousePosition.x ) * RotSpeed * Time.deltaTime, 0.0f );
		prevMousePos = Input.mousePosition;
		CharsRotator.localRotation = Quaternion.Slerp( CharsRotator.localRotation, charRot, Time.deltaTime * RotDamp );
	}

	void ResetCharRotation()
	{
		charRot = Quaternion.identity;
	}

	/// <summary>
	/// Passed as the callback to PurchaseProduct. It sets the unlock flag for the remembered class
	/// in PlayerData and re-evaluates the lock overlay.
	/// </summary>
	void OnSuccessPurchase()
	{
		Debug.Log("editor only -> class unlocked "+ m_WantToUnlock);
		if ( m_WantToUnlock == Hero.HeroClasses.WARLOCK )
		{
			GameManager.PlayerData.UnlockedWarlock = true;
		}
		else if ( m_WantToUnlock == Hero.HeroClasses.SORCERER )
		{
			GameManager.PlayerData.UnlockedSorcerer = true;
		}

        GameAudioManager.Instance.PlaySound("char_levelup", false);

        RefreshCharLocked();
	}

	/// <summary>
	/// Only WARLOCK and SORCERER are purchasable here; for any other class the click does nothing.
	/// </summary>
	public void OnUnlockClassClick()
	{
		if ( GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.WARLOCK )
		{
			m_WantToUnlock = Hero.HeroClasses.WARLOCK;

			WoW_InAppManager.Instance.PurchaseProduct("warlock_pack", OnSuccessPurchase);
		}
		else if ( GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.SORCERER )
		{
			m_WantToUnlock = Hero.HeroClasses.SORCERER;
			WoW_InAppManager.Instance.PurchaseProduct("sorcerer_pack", OnSuccessPurchase);
		}
	}

	/// <summary>
	/// Shows the play selection by default. It swaps in the locked panel only when the current
	/// class is WARLOCK or SORCERER and that class's unlock flag is false.
	/// </summary>
	void RefreshCharLocked()
	{
		GameSelection.SetActive( true );
		LockedChar.SetActive( false );

		if ( GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.WARLOCK && GameManager.PlayerData.UnlockedWarlock == false )
		{
			GameSelection.SetActive( false );
			LockedChar.SetActive( true );
		}

		if ( GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.SORCERER && GameManager.PlayerData.UnlockedSorcerer == false )
		{
			GameSelection.SetActive( false );
			LockedChar.SetActive( true );
		}
	}

	public void OnShow ()
	{
		// A player with no class gets the class name saved under "LastSelectedClass", or the name
		// of GameUtils.Random's pick when nothing is saved. Enum.Parse needs the saved string to
		// match a member name exactly.
		if ( GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.NO_CLASS )
		{
			Hero.HeroClasses defaultHeroClass = (Hero.HeroClasses) Enum.Parse(typeof(Hero.HeroClasses), PlayerPrefs.GetString("LastSelectedClass", GameUtils.Random<Hero.HeroClasses>(Hero.HeroClasses.ALL_CLASSES).ToString()));
			GameManager.Instance.ThePlayer.HeroClass = defaultHeroClass;
		}

		// Unwired instances stop here, after the default class has already been applied.
		if(NicknameText == null)
			return;

		GameManager.Instance.CharaSelection.gameObject.SetActive (true);

		CurrencyPotions.SetActive ( GameManager.PlayerData.UnlockedPotions );

		GameManager.Instance.HidePotionChoice ();

		GameManager.Instance.PlayButton.gameObject.SetActive (true);
		GameManager.Instance.PlayButton.ResetAll ();

		RefreshCharLocked ();

		// The fee badge shows only when GOLD_FEE is positive.
		GoldFeeText.text = "" + GameManager.GOLD_FEE;
		GoldFee.SetActive ( GameManager.GOLD_FEE > 0 );

		NicknameText.text = GameManager.Instance.Nickname;
		NicknameInput.text = GameManager.Instance.Nickname;

		UserIDText.text = "id : [ " + GameManager.UDID + " ] --- connected to : " + GameManager.CurrentHost;

		Debug.Log (GameManager.Instance.ThePlayer.HeroClass.ToString().ToUpper());

		// Buttons whose HeroClass matches the player's class are selected and the rest are
		// deselected.
		for ( int i = 0; i < ClassButtons.Length; ++i )
		{
			if ( ClassButtons[i].HeroClass == GameManager.Instance.ThePlayer.HeroClass )
			{
				ClassButtons[i].SelectButton();
			}
			else
			{
				ClassButtons[i].DeselectButton();
			}
		}

		Debug.Log("UIMain::OnShow "+GameManager.Instance.ThePlayer.HeroClass.ToString());
		SelectedClassText.text = GameManager.Instance.ThePlayer.HeroClass.ToString ();

		RefreshUserData ();

		// Passes false so that opening the menu does not replay the gold animation.
		UpdateGold(GameManager.PlayerData.Gold, false);
	}


	// Update is called once per frame
	void Update ()
	{
		// Refreshed every frame, so class changes made elsewhere show without another OnShow.
		UsersOnlineText.text = "Users online : " + GameManager.Instance.GetUsersOnlineCount();
		SelectedClassText.text = GameManager.Instance.ThePlayer.HeroClass.ToString ();

		UpdateCharRotation();
	}


	/// <summary>
	/// HP is base plus per-level times level, and power is per-level times level plus 18. For
	/// example, base 100, 10 HP per level and 3 power per level at level 5 give 150 HP and 33
	/// power.
	/// </summary>
	public void UpdateCharStats(int iBaseHp, int iHpPerLevel, int iPowerPerLevel )
	{
		// ALL_CLASSES and NO_CLASS are replaced with WIZARD before the level lookup, which changes
		// the player's actual class, not just the display.
		if ( GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.ALL_CLASSES || GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.NO_CLASS )
		{
			GameManager.Instance.ThePlayer.HeroClass = Hero.HeroClasses.WIZARD;
		}

		int iLevel = GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].Level;
		

		ClassHpText.text = "" + (iBaseHp + iHpPerLevel*iLevel);
		ClassPowerText.text = "" + (iPowerPerLevel*iLevel + 18);

		RefreshCharLocked ();

        RatingText.text = ""+GameManager.Instance.ThePlayer.PlayerRating;

		GameUtils.DeactivateChildren(RatingIcon);
        // Rating bands: 50 or less gives rk01, 51 to 150 rk02, 151 to 250 rk03, 251 to 350 rk04,
        // and above 350 rk05; a rating of 200 gives rk03. All icons are deactivated first, so only
        // the named child shows.
        string rank = "rk01";
        int rating = GameManager.Instance.ThePlayer.PlayerRating;
        if ( rating > 50 && rating <= 150 )
        {
            rank = "rk02";
        }
        else if (rating > 150 && rating <= 250)
        {
            rank = "rk03";
        }
        else if (rating > 250 && rating <= 350)
        {
            rank = "rk04";
        }
        else if (rating > 350)
        {
            rank = "rk05";
        }
        GameUtils.ActivateChild(RatingIcon, rank);

        // Below level 10 the panel shows level progress; from level 10 up it shows the rating
        // instead.
        if ( iLevel < 10 )
		{
			LevelStuff.SetActive( true );
			RatingStuff.SetActive( false );
		}
		else
		{
			LevelStuff.SetActive( false );
			RatingStuff.SetActive( true );
		}
	}


	public void UpdateGold( int iAmount, bool bPlayAnim = false )
	{
		GoldText.text = iAmount + "";

		if ( bPlayAnim )
		{
			// Rewinding before Play restarts the animation from its start even if it is still
			// playing.
			GoldText.GetComponent<Animation>().Rewind ();
			GoldText.GetComponent<Animation>().Play ();
		}

		// Reported on every call with 500 or more gold, including plain refreshes from OnShow.
		if ( iAmount >= 500 )
		{
			GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_got_my_mind_on_money");
		}
	}


	/// <summary>
	/// iIndex maps to KeybindsTypes by position: 0 is Default, 1 is Moba, 2 is Numbers.
	/// </summary>
	public void OnKeybindsSelected(int iIndex)
	{
		KeybindsType = (KeybindsTypes) iIndex;
		Debug.Log("KeybindsType changed to "+KeybindsType);
		PlayerPrefs.SetInt("KeybindsType", iIndex );
	}


	/// <summary>
	/// Returns early if the panel is already open, so a second click does not run ShowPanel again.
	/// </summary>
	public void OnItemsClick()
	{
		if ( GameManager.Instance.ItemsPanel.gameObject.activeSelf )
			return;

		GameManager.Instance.ShowPanel<UIItems>();

		GameManager.Instance.ItemsPanel.RefreshSelectedClass();
	}

	public void OnShopClick()
	{
		if ( GameManager.Instance.ShopPanel.gameObject.activeSelf )
			return;

		GameManager.Instance.ShowPanel<UIShop>();
		GameManager.Instance.ShopPanel.SnapToPotionsSection();
	}

	/// <summary>
	/// OnShopClick snaps to potions first, and the call below then moves to gold. If the shop is
	/// already open, OnShopClick returns early but the snap here still happens.
	/// </summary>
	public void OnShopClickGold()
	{
		OnShopClick ();

		GameManager.Instance.ShopPanel.SnapToGoldSection ();


	}
	public void OnShopClickPotions()
	{
		OnShopClick ();

		GameManager.Instance.ShopPanel.SnapToPotionsSection ();
	}

	public void OnShopClickOffers()
	{
		OnShopClick ();

		GameManager.Instance.ShopPanel.SnapToOffersSection ();
	}

	public GameObject ChestsCounterBadge;
	public UnityEngine.UI.Text ChestsOwnedText;

	public void OnFreeChestClick()
	{
		UIDisableParticlesOnPanelOpen.OnPanelOpen ();

		// Switching ChestUI off then on re-runs its enable logic even when it was already visible.
		GameManager.Instance.ChestUI.gameObject.SetActive (false);
		GameManager.Instance.ChestUI.gameObject.SetActive (true);
	}

	public void OnSurpriseChestClick()
	{
		// With surprise chests owned, a spin is requested; otherwise the chest panel opens the
		// same way as in OnFreeChestClick.
		if ( GameManager.PlayerData.SurpriseChests > 0 )
		{
			GameManager.Instance.SpinRequest (false);
		}
		else
		{
			UIDisableParticlesOnPanelOpen.OnPanelOpen ();

			GameManager.Instance.ChestUI.gameObject.SetActive (false);
			GameManager.Instance.ChestUI.gameObject.SetActive (true);
		}
	}

	public void OnSkillsClick()
	{
		if ( GameManager.Instance.SkillsPanel.gameObject.activeSelf )
			return;

		GameManager.Instance.ShowPanel<UISkills>();
	}

	public void OnOptionsClick()
	{
		if ( GameManager.Instance.OptionsPanel.gameObject.activeSelf )
			return;

		GameManager.Instance.ShowPanel<UIOptions>();
	}

	public void OnAchievementsClick()
	{
		// Players who are not logged in are sent to the forced login instead of the achievements
		// list.
		if ( WowGooglePlay.IsLogged )
		{
			GameManager.Instance.GooglePlayServices.ShowAchievements();
		}
		else
		{
			GameManager.Instance.GooglePlayServices.LogInForced();
		}
	}

	public void OnPotionsConfirm()
	{
		GameManager.Instance.PlayButton.gameObject.SetActive (true);
		GameManager.Instance.PlayButton.PotionSelected ();
	}

	/// <summary>
	/// Sends the input field's text to GameManager and reports the nickname achievement on every
	/// confirm, even when the name is unchanged.
	/// </summary>
	public void ConfirmNickname()
	{
		UIDebug.Log("nickname changed to "+NicknameInput.text);
		GameManager.Instance.SetNickname(NicknameInput.text);
		GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_call_me_bond");
	}

	public UnityEngine.UI.InputField NicknameInput;

	public void OnChangeNickClick()
	{
		NicknameInput.Select ();
	}

	/// <summary>
	/// Awake runs before OnEnable, so the keybind choice is loaded by the time OnShow runs; a
	/// missing key gives 0, which is Default.
	/// </summary>
	void Awake()
	{
		ResetCharRotation();
		KeybindsType = (KeybindsTypes) PlayerPrefs.GetInt( "KeybindsType", 0 );
	}

	/// <summary>
	/// OnShow runs on each enable only when the UI references are wired and there is at least one
	/// class button.
	/// </summary>
	void OnEnable()
	{
		if ( NicknameText == null )
			return;


		if(NicknameText != null && ClassButtons.Length > 0)
			OnShow();
	}

	/// <summary>
	/// Needs loaded UserData and a concrete class; otherwise every field keeps its previous
	/// contents.
	/// </summary>
	public void RefreshUserData()
	{
		if ( GameManager.Instance.UserData == null )
			return;

		if ( GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.ALL_CLASSES || GameManager.Instance.ThePlayer.HeroClass == Hero.HeroClasses.NO_CLASS )
			return;

		int iLevel = GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].Level;
		int iExp = GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].Exp;
		int iExpNext = GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].ExpNext;

		ExpBar.SetValue( iExp, iExpNext );
		ExpText.text = iExp + "/" + iExpNext;
		LevelText.text = "" + iLevel;

		// Also refreshes HP, power, rating icon and lock state through UpdateCharStats.
		UpdateCharStats( GameManager.BASE_HP, GameManager.HP_PER_LEVEL, GameManager.POWER_PER_LEVEL );

		CurrencyPotions.SetActive ( GameManager.PlayerData.UnlockedPotions );

		PotXpCounterText.text = "" + GameManager.PlayerData.PotXp;
		PotHpCounterText.text = "" + GameManager.PlayerData.PotHp;
		PotPwCounterText.text = "" + GameManager.PlayerData.PotPw;
		
		PotSelection_Xp.Refresh();
		PotSelection_Hp.Refresh();
		PotSelection_Pw.Refresh();

		// Both chest buttons are hidden here. ChestUI switches between its free and paid variants
		// according to DailyRewardAvailable.
		FreeChest.SetActive ( false );
		SurpriseChest.SetActive ( false );

		GameManager.Instance.ChestUI.ChestPay.SetActive ( GameManager.PlayerData.DailyRewardAvailable == false );
		GameManager.Instance.ChestUI.ChestFree.SetActive ( GameManager.PlayerData.DailyRewardAvailable == true );

		// The badge shows the surprise chest count only when at least one chest is owned.
		ChestsCounterBadge.SetActive ( false );
		if ( GameManager.PlayerData.SurpriseChests > 0 )
		{
			ChestsCounterBadge.SetActive ( true );
			ChestsOwnedText.text = "" + GameManager.PlayerData.SurpriseChests;
		}


		if ( GameManager.PlayerData.UnlockedPotions )
		{
			// Shows the unlocked-potions notice until "UnlockedPotionsShown" holds a positive
			// value; a missing key counts as 0.
			if ( PlayerPrefs.GetInt( "UnlockedPotionsShown", 0 ) <= 0 )
				GameManager.Instance.ShowUnlockedPotions();
		}
	}


	public void OnResetDataClick()
	{
		GameManager.Instance.ResetGameData();
	}

	/// <summary>
	/// NonSerialized, so Unity does not save this with the scene; Awake loads it from PlayerPrefs
	/// instead.
	/// </summary>
	[NonSerialized] public KeybindsTypes KeybindsType;
}
