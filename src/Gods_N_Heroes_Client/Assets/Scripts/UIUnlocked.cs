/*
 * Shows what was unlocked, either a skill's icon, name, description and title colour or the
 * potions view, and closes by deactivating itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIUnlocked : MonoBehaviour
{
    public Image Icon;
    public Text TitleText;
    public Text DescText;

    public GameObject UnlockedPotions;
    public GameObject UnlockedSkills;

    public void SetupUnlockedSkill(Skill pSkill)
    {
        SetupGeneric(pSkill.SkillIcon, pSkill.SkillName, pSkill.SkillDesc, pSkill.SkillNameColor);
    }

    /// <summary>
    /// Only turns the potions view on; UnlockedSkills keeps whatever state it had.
    /// </summary>
    public void SetupUnlockedPotions()
    {
        UnlockedPotions.SetActive( true );
    
    }


    public void SetupGeneric(Sprite pIconSprite, string strTitle, string strDesc, Color kTitleColor )
    {
        UnlockedPotions.SetActive(false);
        UnlockedSkills.SetActive(true);

        Icon.sprite = pIconSprite;
        TitleText.text = strTitle;
        DescText.text = strDesc;

        TitleText.color = kTitleColor;
    }

    public void OnCloseClick()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Same as OnCloseClick, but plays the close sound first.
    /// </summary>
    public void OnDismissClick()
    {
        GameAudioManager.Instance.PlaySound( "click_close", 0.8f );
        gameObject.SetActive( false );
    }
}
