/*
 * Plain serializable data: enums for how a skill is cast, aimed, typed and framed on its slot,
 * plus the per-skill values set in the inspector. GetSkill only forwards to GameManager.
 */
using UnityEngine;

/// <summary>
/// A skill's data, filled in the scene (GameManager.SkillsList). The wire sends (int)SkillType.
/// </summary>
[System.Serializable]
public class Skill
{
    /// <summary>
    /// Values follow declaration order: FIREBOLT is 0, FROSTBOLT 5, TOTEM 31 and BONUS_LIFE 34. The
    /// wire and Unity's serialized fields both store the integer, so inserting or reordering
    /// members changes the meaning of every later value.
    /// </summary>
    public enum SkillTypes
    {
        // SHAMAN
        FIREBOLT,
        FLAME_BLAST,
        THUNDERBOLT,
        BLAZING_SPEED,
        ENTANGLING_ROOTS,
        // WIZARD
        FROSTBOLT,
        ICE_LANCE,
        RING_OF_FROST,
        POLYMORPH,
        ICE_BARRIER,
        // PRIEST
        BOLT_OF_LIGHT,
        SHADOWBOLT,
        MANA_DRAIN,
        HEAL,
        HOLY_SHIELD,
        // WARLOCK
        CHAOS_BOLT,
        IMMOLATE,
        INCINERATE,
        DRAIN_LIFE,
        FEAR,
        // SORCERER
        MAGIC_MISSILE,
        ARCANE_BLAST,
        UNSTABLE_CHARGE,
        MAGIC_BARRIER,
        INVISIBILITY,
        // effects of other skills
        FREEZE,
        FROST_NOVA,
        FLASH_OF_LIGHT,
        MIND_ROT,
        SILENCE,
        TELEPORT,
        TOTEM,
        // bonuses (BONUS_SPAWNED)
        BONUS_SPEED,
        BONUS_POWER,
        BONUS_LIFE,
    }

    public enum SkillCastTypes
    {
        Cast,
        CastNoEndCast,
        InstantRequireEndCast,
        INSTANT,
    }

    public enum SkillShotTypes
    {
        NONE,
        Circle,
        DirectionalRadial,
        CastOrigin,
    }

    public enum SkillElements
    {
        None,
        Fire,
        Frost,
        Nature,
        Holy,
        Shadow,
        Arcane,
    }

    public enum SkillSlotBorderTypes
    {
        Damage,
        Control,
        Support,
    }

    /// <summary>
    /// Unity stores each enum field below as its integer value.
    /// </summary>
    public SkillTypes SkillType;
    public SkillCastTypes SkillCastType;
    public SkillShotTypes SkillshotType;
    public SkillElements SkillElement;
    public SkillSlotBorderTypes SkillSlotBorderType;

    public int SkillManaCost;
    public float SkillRange;
    public float SkillRangeAOE;
    public float SkillRangeForSkillshot;
    public float SkillProjectileSpeed;

    public bool HasCooldown;
    public bool CastableInCC;
    public bool CastableInCC_PolyAndFear;
    public bool RotatesTowardsTargetImmediately;
    public bool CastOnFriendlyTargets;
    public bool CastOnSelf;
    public bool AutoTargetEnemyTargets;
    public bool IsAOE;
    public bool NeedActivation;

    public Sprite SkillIcon;
    public string SkillName;
    public string SkillDesc;
    public string SkillDescBottom;
    public Color SkillNameColor = Color.white;

    public static Skill GetSkill(SkillTypes eSkill)
    {
        // Needs GameManager.Instance to be set, or it throws NullReferenceException.
        return GameManager.Instance.GetSkill(eSkill);
    }
}
