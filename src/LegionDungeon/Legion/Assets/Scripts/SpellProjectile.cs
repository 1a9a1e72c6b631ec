/*
 * Moves a skill projectile in one of four flight modes and, when it touches an obstacle or a valid
 * hero, plays the skill's impact sound and effect and destroys itself. Init copies the skill type,
 * target and caster, takes the speed from the Skill table, and prepares per-mode state. Without a
 * target, Update does nothing beyond directional movement. Only the client whose player cast the
 * skill sends SendSkillHit, but every client plays the impact. The projectile is also destroyed 10
 * seconds after Start, or when its target dies or turns invisible.
 */
using UnityEngine;

public class SpellProjectile : MonoBehaviour
{
    public enum ProjectileTypes
    {
        FollowTarget = 0,           // Follow the target and hit it
        FollowTargetAccelerate = 1, // Fly to a point near the caster and then home on target
        SkillshotDirectional = 2,   // Fly in direction and explode after time/travel distance
        /// <summary>
        /// Fly along the caster-to-target direction fixed at Init, with speed adjusted by network
        /// round-trip time.
        /// </summary>
        StraightPath = 3,
    }

    private Skill.SkillTypes SkillType;

    private Hero m_pTarget;
    private Hero m_pCaster;

    [SerializeField]
    private ProjectileTypes ProjectileType = ProjectileTypes.FollowTarget;

    /// <summary>
    /// Overwritten by Init from SkillProjectileSpeed; FollowTargetAccelerate also raises it each
    /// frame, up to 15.
    /// </summary>
    private float SpellSpeed = 4;
    /// <summary>
    /// Accumulator that grows by deltaTime each frame during the homing phase of
    /// FollowTargetAccelerate and feeds the speed increase.
    /// </summary>
    private float m_fAddSpeed = 1;
    //For the ProjectileTypes.FollowTargetAccelerate
    private Vector3 m_kNextPos;
    private bool reachedDest = false;

    //For ProjectileTypes.SkillshotDirectional
    private Vector3 m_kDirNormalized;
    /// <summary>
    /// For StraightPath this holds a unit direction, not a point.
    /// </summary>
    private Vector3 m_kDestination;

    public void Init(Skill.SkillTypes eSpellType, Hero pTarget, Hero pCaster, Vector3 kDir)
    {
        SkillType = eSpellType;
        // The null checks only guard the log; the FollowTargetAccelerate and StraightPath setups
        // below dereference the caster, and StraightPath also the target, so those modes need
        // them.
        if (pTarget != null && pCaster != null)
        {
            UIDebug.Log(SkillType + " -- pTarget=" + pTarget.name + " pCaster=" + pCaster.name);
        }
        m_pTarget = pTarget;
        m_pCaster = pCaster;
        SpellSpeed = Skill.GetSkill(eSpellType).SkillProjectileSpeed;
        if (ProjectileType == ProjectileTypes.FollowTargetAccelerate)
        {
            m_fAddSpeed = 1;
            // Picks a waypoint within ±1.5 of the caster on x and z and 0 to 1.5 above it; the
            // projectile first eases to this point, then homes on the target.
            m_kNextPos = new Vector3(pCaster.transform.position.x + Random.Range(-1.5f, 1.5f), pCaster.transform.position.y + Random.Range(0f, 1.5f), pCaster.transform.position.z + Random.Range(-1.5f, 1.5f));
            reachedDest = false;
        }
        if (ProjectileType == ProjectileTypes.StraightPath)
        {
            // The direction is fixed here, so a StraightPath projectile does not follow a target
            // that moves.
            m_kDestination = (pTarget.transform.position - pCaster.transform.position).normalized;
        }
        if (ProjectileType == ProjectileTypes.SkillshotDirectional)
        {
            // kDir is used as given; Update moves along its negative, and its length scales the
            // speed.
            m_kDirNormalized = kDir;
        }
    }

    void OnTriggerEnter(Collider kCollider)
    {
        // An obstacle stops the projectile without sending any network hit.
        Obstacle pObstacle = kCollider.GetComponent<Obstacle>();
        if (pObstacle != null)
        {
            OnImpact();
            return;
        }

        Hero pOtherHero = kCollider.GetComponent<Hero>();
        bool castOnFriendly = GameManager.Instance.GetSkill(SkillType).CastOnFriendlyTargets;
        if (pOtherHero != null && pOtherHero != m_pCaster && !pOtherHero.IsDead())
        {
            // BOLT_OF_LIGHT skips the enemy check, so it can hit friendly heroes; every other
            // skill ignores non-enemies and keeps flying.
            if (SkillType != Skill.SkillTypes.BOLT_OF_LIGHT)
            {
                if (!Hero.IsEnemyOf(m_pCaster, pOtherHero)) return;
            }

            Debug.Log("OnTriggerEnter : " + pOtherHero.name);
            Debug.Log("caster is : " + m_pCaster.name);
            // Only the caster's client reports the hit; the other clients just play the impact.
            if (GameManager.Instance.ThePlayer == m_pCaster)
            {
                UIDebug.Log("sending i have hitted " + kCollider.name);
                GameManager.Instance.SendSkillHit(SkillType, pOtherHero);
            }
            OnImpact();
        }
    }

    void OnImpact()
    {
        Debug.Log(name + "OnImpact");
        // Each listed skill plays its own sound and effect at the impact point; any other skill
        // type plays nothing but is still destroyed.
        if (SkillType == Skill.SkillTypes.FIREBOLT)
        {
            GameAudioManager.Instance.PlaySoundRangeMinMax("fire_impact_", 1, 3);
            EffectsManager.Instance.AddEffect("FireboltImpact", transform.position);
        }

        else if (SkillType == Skill.SkillTypes.FROSTBOLT)
        {
            GameAudioManager.Instance.PlaySoundRangeMinMax("frost_impact_", 1, 6);
            EffectsManager.Instance.AddEffect("FrostboltImpact", transform.position);
        }
        else if (SkillType == Skill.SkillTypes.ICE_LANCE)
        {
            GameAudioManager.Instance.PlaySound("ice_lance");
            EffectsManager.Instance.AddEffect("IceLanceImpact", transform.position);
        }
        else if (SkillType == Skill.SkillTypes.SHADOWBOLT)
        {
            GameAudioManager.Instance.PlaySound("shadow_impact");
            EffectsManager.Instance.AddEffect("ShadowboltImpact", transform.position);
        }
        else if (SkillType == Skill.SkillTypes.CHAOS_BOLT)
        {
            GameAudioManager.Instance.PlaySound("shadow_impact");
            EffectsManager.Instance.AddEffect("ChaosBoltImpact", transform.position);
        }
        else if (SkillType == Skill.SkillTypes.MAGIC_MISSILE)
        {
            GameAudioManager.Instance.PlaySoundRangeMinMax("arcane_impact_", 1, 6, 0.6f);
            EffectsManager.Instance.AddEffect("MagicMissileImpact", transform.position);
        }
        else if (SkillType == Skill.SkillTypes.BOLT_OF_LIGHT)
        {
            GameAudioManager.Instance.PlaySound("holy_impact");
            EffectsManager.Instance.AddEffect("FlashOfLight", transform.position);
        }
        Destroy(gameObject);
    }

    private void Start()
    {
        // Lifetime cap: a projectile still alive 10 seconds after Start is destroyed, e.g. a
        // skillshot that never touches anything.
        Destroy(gameObject, 10);
    }

    private void Update()
    {
        if (ProjectileType == ProjectileTypes.SkillshotDirectional)
        {
            // Directional shots move every frame whether or not there is a target, and are removed
            // only by an impact or the 10-second timer.
            transform.position += -1.0f * m_kDirNormalized * SpellSpeed * Time.deltaTime;
        }
        if (m_pTarget == null)
        {
            return;
        }
        // A dead or invisible target removes the projectile with no impact effect and no hit.
        if (m_pTarget.IsDead() || m_pTarget.IsInvisible())
        {
            Destroy(this.gameObject);
            return;
        }
        if (ProjectileType == ProjectileTypes.FollowTarget)
        {
            // Aims one unit above the target's origin and moves at most SpellSpeed × deltaTime per
            // frame, so it never overshoots.
            Vector3 kTargetPos = m_pTarget.transform.position + Vector3.up * 1.0f;
            transform.position = Vector3.MoveTowards(transform.position, kTargetPos, SpellSpeed * Time.deltaTime);
        }
        else if (ProjectileType == ProjectileTypes.StraightPath)
        {
            float fCheckSpeed = SpellSpeed;
            float dist = Vector3.Distance(transform.position, m_pTarget.transform.position);

            float speed = SpellSpeed;

            // GetRTT is divided by 1000 so it can be compared with the flight time dist / speed.
            float fRTT = GameManager.Instance.GetRTT()/1000f;

            // Caster is not the local player: if the target's otherHeroRTT exceeds 200 and the
            // flight would outlast fRTT, speed is raised so the flight ends fRTT sooner, capped at
            // 15% above base. E.g. dist 10, speed 10, fRTT 0.3: time 1, new_time 0.7, speed 14.3,
            // clamped to 11.5.
            if (m_pCaster.PlayerType != Hero.PlayerTypes.Player)
            {
                float time = dist / speed;
                if (m_pTarget.otherHeroRTT > 200 && time > fRTT)
                {
                    float new_time = time - fRTT;
                    speed = dist / new_time;
                    speed = Mathf.Clamp(speed, SpellSpeed, SpellSpeed * 1.15f);
                }
            }
            else
            {
                // The local player's own projectile slows by up to 15% as RTT rises. The factor
                // maps RTT 20..150 to 0..1; e.g. RTT 85 gives factor 0.5, so speed is 0.925 ×
                // base, and RTT 150 or more gives 0.85 × base. At RTT 30 or below the speed is
                // unchanged.
                float time = dist / speed;
                {
                    if (GameManager.Instance.GetRTT() > 30)
                    {
                        float rtt = GameManager.Instance.GetRTT();
                        float min_rtt = 20;
                        float max_rtt = 150;
                        float max_slowdown = 0.15f;

                        float factor = (rtt - min_rtt) / (max_rtt - min_rtt);
                        if (rtt > min_rtt && rtt < max_rtt)
                        {
                            speed = SpellSpeed - SpellSpeed * max_slowdown * factor;
                        }
                        if (rtt >= max_rtt)
                        {
                            speed = SpellSpeed - SpellSpeed * max_slowdown;
                        }
                    }
                }
            }

            // The speed is recomputed every frame, so the adjustment follows the current distance
            // and RTT.
            transform.position += m_kDestination * Time.deltaTime * speed;
        }
        else if (ProjectileType == ProjectileTypes.FollowTargetAccelerate)
        {
            //Update to new target position
            Vector3 kTargetPos = m_pTarget.transform.position + Vector3.up * 1.0f;

            //Distance to target
            float fDist = Vector3.Distance(m_kNextPos, transform.position);
            // The flag latches once the projectile is within 0.1 of the waypoint, so the homing
            // phase never returns to the waypoint.
            if (fDist <= 0.1f)
            {
                reachedDest = true;
            }
            //Check if there is a target destination
            if (!reachedDest && transform.position != m_kNextPos)
            {
                // Lerp by 10 × deltaTime closes a fraction of the remaining gap each frame, easing
                // in; at 60 fps that is about 17% per frame.
                transform.position = Vector3.Lerp(transform.position, m_kNextPos, 10 * Time.deltaTime);
            }
            else
            {
                //Once target is reached speed up :D
                m_fAddSpeed += Time.deltaTime * 1; //Increase flight speed over time
                // Each frame adds a third of the growing accumulator, so from speed 4 at 60 fps
                // the cap of 15 is reached after about 27 frames.
                SpellSpeed += m_fAddSpeed / 3;
                if (SpellSpeed >= 15)
                {
                    SpellSpeed = 15;
                }
                transform.position = Vector3.MoveTowards(transform.position, kTargetPos, SpellSpeed * Time.deltaTime);
            }
        }
    }
}
