/*
 * Fills the class overview panel when shown: it scrolls to the top, loads the class data for the
 * player's current hero class and sets up five skill rows.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISkills : MonoBehaviour
{
    public Image ClassIcon;

    public Text ClassNameText;
    public Text ClassDescText;

    public UISkillItem SkillItem_01;
    public UISkillItem SkillItem_02;
    public UISkillItem SkillItem_03;
    public UISkillItem SkillItem_04;
    public UISkillItem SkillItem_05;

    public ScrollRect SkillsScroller;

    private void Start ()
	{
	}

    private void Update ()
	{
    }

    public void OnShow ()
    {
        SkillsScroller.verticalNormalizedPosition = 1.0f;

        ClassData kData = GameManager.Instance.GetClassData(GameManager.Instance.ThePlayer.HeroClass);

        ClassIcon.sprite = kData.ClassIcon;

        ClassNameText.text = kData.ClassName;
        ClassDescText.text = kData.ClassDesc;


        // The first two skills get level 0, so they are never shown locked; skills 3 to 5 use the
        // same GameManager unlock levels that UISkillSlot derives from its slot names.
        SkillItem_01.Setup(kData.Skill_01, 0);
        SkillItem_02.Setup(kData.Skill_02, 0);
        SkillItem_03.Setup(kData.Skill_03, GameManager.LEVEL_TO_UNLOCK_SKILL_3);
        SkillItem_04.Setup(kData.Skill_04, GameManager.LEVEL_TO_UNLOCK_SKILL_4);
        SkillItem_05.Setup(kData.Skill_05, GameManager.LEVEL_TO_UNLOCK_SKILL_5);

        ClassDescText.color = kData.ClassDescColor;
    }

    public void OnCloseClick()
    {
        GameAudioManager.Instance.PlaySound( "click_close", 0.8f );
        GameManager.Instance.ClosePanel( gameObject );
    }
}
