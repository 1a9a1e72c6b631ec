/*
 * Drives a hero's overhead bar. Init picks the health sprite from the player type, shows a
 * cleaned-up nickname and fills both health images. Update then slides HpBarActive toward whatever
 * fill HpBar holds, so a change in health shows as a trailing bar.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class UIHeroBar : MonoBehaviour
{
	public UnityEngine.UI.Image HpBar;
	public UnityEngine.UI.Image HpBarActive;
    public GameObject CastBarObj;
	public UnityEngine.UI.Image CastBar;
	public UnityEngine.UI.Text NameText;

	public UnityEngine.UI.Text ArcaneChargesText;

	public GameObject Bars;

	public GameObject ArcaneCharges;

	public void Init(Hero pHero)
	{
		// Anything other than Player or FriendlyPlayer gets the enemy sprite.
		if (pHero.PlayerType == Hero.PlayerTypes.Player)
		{
			HpBar.sprite = GameManager.Instance.PlayerBarImageSprite;
		}
		else if(pHero.PlayerType == Hero.PlayerTypes.FriendlyPlayer)
		{
			HpBar.sprite = GameManager.Instance.FriendlyBarImageSprite;
		}
		else
        {
			HpBar.sprite = GameManager.Instance.EnemyBarImageSprite;
		}

		SetName(pHero);

		// Both fills start full, so the trailing bar has nothing to catch up on at spawn.
		HpBar.fillAmount = 1.0f;
		HpBarActive.fillAmount = 1.0f;
	}

	public void SetName(Hero pHero)
	{
		// Strips every digit and hyphen, then lowercases the rest and capitalises the first
		// letter: "ROGUE-42" becomes "Rogue".
		var strName = System.Text.RegularExpressions.Regex.Replace(pHero.Nickname, @"[\d-]", string.Empty);
		strName = strName.ToLower();
		// Guards the empty result, such as a nickname made only of digits, where strName[0] would
		// throw.
		if (strName.Length > 0)
			strName = (strName[0] + string.Empty).ToUpper() + strName.Substring(1, strName.Length - 1);
		NameText.text = strName.Trim();

	}




	void Update()
	{
		// Moves at most 0.1 of a full bar per second, so draining a full bar to empty takes ten
		// seconds.
		HpBarActive.fillAmount = Mathf.MoveTowards( HpBarActive.fillAmount, HpBar.fillAmount, Time.deltaTime * 0.1f );
	}
}
