/*
 * Plain serializable record for one hero class: its model, hand joint names, animator, menu texts
 * and five skills.
 */
using UnityEngine;

/// <summary>
/// A hero class's data, filled in the scene (GameManager.ClassDataList).
/// </summary>
[System.Serializable]
public class ClassData
{
    public Hero.HeroClasses Class;
    public GameObject ClassModel;
    public string RightParticlesJointName;
    public string LeftParticlesJointName;
    public RuntimeAnimatorController ClassAnimatorController;

    public Sprite ClassIcon;
    public string ClassName;
    public string ClassDesc;
    public Color ClassDescColor = Color.white;

    /// <summary>
    /// Five skill fields, matching the five HUD slots that BotTest picks from.
    /// </summary>
    public Skill.SkillTypes Skill_01;
    public Skill.SkillTypes Skill_02;
    public Skill.SkillTypes Skill_03;
    public Skill.SkillTypes Skill_04;
    public Skill.SkillTypes Skill_05;
}
