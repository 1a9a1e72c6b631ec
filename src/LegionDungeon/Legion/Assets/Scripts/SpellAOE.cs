/*
 * Applies an area skill's hits to enemy heroes in one of two modes. Init runs a single
 * sphere-overlap check, centered on the caster or on the skill-shot position, and handles each
 * living enemy found. InitPermanent instead arms a trigger zone that, after an activation delay,
 * handles each enemy once, the first time it stays inside. In both modes only the client whose
 * player cast the skill sends the hit through GameManager, while every client runs OnImpact.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpellAOE : MonoBehaviour
{
    private Skill.SkillTypes m_eSkillType;
    private Hero m_pCaster;
    bool m_forceLocalPositionsForCheck = false;

    /// <summary>
    /// Hero IDs already hit by a permanent zone, so each enemy is reported once per zone; it is
    /// only created by InitPermanent, and OnTriggerStay returns before touching it unless
    /// is_permanent is set.
    /// </summary>
    private Dictionary<int, bool> m_kHits;
    private float m_fActivationDelay;
    private float m_fActiveStart = 0;
    bool is_permanent = false;
    bool use_trigger = false;
    public void InitPermanent(float fActiveDelay, Skill.SkillTypes eSkill, Hero pCaster,bool useTrigger)
    {
        use_trigger = useTrigger;
        is_permanent = true;
        m_kHits = new Dictionary<int, bool>();
        m_fActivationDelay = fActiveDelay;
        m_eSkillType = eSkill;
        m_pCaster = pCaster;
        m_forceLocalPositionsForCheck = false;
        m_fActiveStart = Time.time;
    }

    public void Init(Skill.SkillTypes eSkill, Hero pCaster, bool forceLocalPositionsForCheck = false)
    {
        m_forceLocalPositionsForCheck = forceLocalPositionsForCheck;
        m_pCaster = pCaster;
        m_eSkillType = eSkill;

        UIDebug.Log("SpellAOE " + name + " skill = " + eSkill + " caster = " + pCaster.name);

        // The radius is the skill's SkillRangeAOE, and the check is centered on the caster or the
        // skill-shot point, not on this object's position.
        float fRadius = Skill.GetSkill(eSkill).SkillRangeAOE;
        CheckHits(pCaster, fRadius);
    }

    private void OnTriggerStay(Collider kCollider)
    {
        // Contacts are ignored until the delay has passed; e.g. with a start of 10.0 and a delay
        // of 0.5, nothing counts before Time.time 10.5.
        if (Time.time - m_fActiveStart < m_fActivationDelay) return;
        if (m_pCaster == null)
        {
            return;
        }
        if (!use_trigger) return;
        if (!is_permanent) return;
        Hero pOtherHero = kCollider.GetComponent<Hero>();
        if (pOtherHero != null && pOtherHero != m_pCaster && !pOtherHero.IsDead() && Hero.IsEnemyOf(pOtherHero, m_pCaster))
        {

            if (is_permanent && m_kHits.ContainsKey(pOtherHero.HeroID))
            {
                return;
            }
            // Recording the hero before sending means that staying in the zone on later physics
            // steps does not report the same hero again.
            m_kHits.Add(pOtherHero.HeroID, true);
            Debug.Log("entered area with " + m_eSkillType + " user " + pOtherHero.name + " caster was " + m_pCaster.name);
            // Only the caster's own client sends the hit; the other clients only run the local
            // impact.
            if (GameManager.Instance.ThePlayer == m_pCaster)
            {
                UIDebug.Log("sending i have hitted " + pOtherHero.name);
                GameManager.Instance.SendSkillHit(m_eSkillType, pOtherHero);
            }
            OnImpact();
        }
    }
    private void CheckHits(Hero pCaster, float fRadius)
    {
        Vector3 kOrigin = pCaster.transform.position;
        // Unless forced to use the caster's position, any skill whose shot type is not CastOrigin
        // is centered on the current skill-shot position from GameManager.
        if (!m_forceLocalPositionsForCheck)
        {
            if (GameManager.Instance.GetSkill(m_eSkillType).SkillshotType != Skill.SkillShotTypes.CastOrigin)
            {
                kOrigin = GameManager.Instance.GetSkillShotPosition();
            }
        }
        // There is no hit list in this mode, because the check runs once, at Init.
        Collider[] aCollider = Physics.OverlapSphere(kOrigin, fRadius);
        for (int d = 0; d < aCollider.Length; d++)
        {
            Hero pOtherHero = aCollider[d].GetComponent<Hero>();
            if (pOtherHero != null && pOtherHero != pCaster && !pOtherHero.IsDead() && Hero.IsEnemyOf(pOtherHero, m_pCaster))
            {
                Debug.Log("hitted with " + m_eSkillType + " user " + pOtherHero.name + " caster was " + pCaster.name);
                if (GameManager.Instance.ThePlayer == pCaster)
                {
                    UIDebug.Log("sending i have hitted " + pOtherHero.name);
                    GameManager.Instance.SendSkillHit(m_eSkillType, pOtherHero);
                }
                OnImpact();
            }
        }
    }

    /// <summary>
    /// Only logs; no local effect is played here.
    /// </summary>
    private void OnImpact()
    {
        UIDebug.Log(name + " OnImpact");
    }
}
