/*
 * Fills one skill row in the skills panel from GameManager's skill data and switches it to a
 * locked view when the player's class level is below the level passed in.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISkillItem : MonoBehaviour
{
    public Image SkillIcon;

    public Text SkillNameText;
    public Text SkillDescText;

    public Text SkillDescBottomText;

    public Text LockedText;

    public GameObject UnlockedState;
    public GameObject LockedState;

    private void Start ()
	{
    }

    private void Update ()
	{

    }

    public void Setup( Skill.SkillTypes eSkill, int irequiredLevel = 0 )
    {
        Skill pSkill = GameManager.Instance.GetSkill( eSkill );

        // Resets to the unlocked view first, so reusing the row for another skill clears an
        // earlier lock.
        UnlockedState.SetActive( true );
        LockedState.SetActive( false );

        SkillIcon.sprite = pSkill.SkillIcon;
        SkillNameText.text = pSkill.SkillName;
        SkillDescText.text = pSkill.SkillDesc;
        SkillDescBottomText.text = pSkill.SkillDescBottom;

        SkillNameText.color = pSkill.SkillNameColor;


        bool bIsLocked = false;
        if ( GameManager.Instance.UserData.ClassesDatas[ GameManager.Instance.ThePlayer.HeroClass ].Level < irequiredLevel )
            bIsLocked = true;


        // A required level of 0 never locks; with level 5 required and class level 3, the row
        // shows "Locked - Requires LV 5" and hides the name as "???".
        if ( irequiredLevel > 0 && bIsLocked )
        {
            UnlockedState.SetActive( false );
            LockedState.SetActive( true );

            LockedText.text = "Locked - Requires LV " + irequiredLevel;

            SkillNameText.text = "???";
        }
    }
}
