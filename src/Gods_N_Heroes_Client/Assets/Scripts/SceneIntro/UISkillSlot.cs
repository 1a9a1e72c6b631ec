/*
 * Drives one skill slot button. Setup binds a Skill and locks the slot when the class level is
 * below the level implied by the GameObject's name. Update then, every frame, refreshes the
 * cannot-cast overlay, polls the bound key and counts down both cooldowns. The global cooldown
 * lives in static fields shared by every slot: TriggerGlobalCD starts it after any successful cast
 * and HideGlobalCd clears it, while a slot's own cooldown runs only after TriggerCooldown.
 * OnSkillSlotClick passes a chain of gates, resolves a target (auto-targeting through
 * CheckEnemyTarget), checks range and asks the player to start the cast; Update does nothing until
 * Setup has bound a skill.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISkillSlot : MonoBehaviour
{
    [SerializeField]
    private GameObject CooldownFinishedFeedback;

    [SerializeField]
    private Image Cooldown;

    [SerializeField]
    private Image GlobalCooldown;
    [SerializeField]
    private Image SkillIcon;
    [SerializeField]
    private GameObject CannotCastObject;

    [SerializeField]
    private GameObject CannotCastObjectNeedActivation;

    [SerializeField]
    private GameObject SkillActivationFeedback;

    [SerializeField]
    private GameObject TooFarFeedback;

    [SerializeField]
    private GameObject CantCastOnTargetFeedback;


    [SerializeField]
    private Text ManaCostText;

    [SerializeField]
    private Transform SkillSlotBorderTypes;

    [SerializeField]
    private Text KeybindText;

    [SerializeField]
    private Animation Anim;


    [SerializeField]
    private GameObject LockedState;

    private float m_fNextCDValue;

    /// <summary>
    /// Skill bound by Setup; while it is null, Update does nothing and SkillType reports TOTEM.
    /// </summary>
    private Skill m_pSkill;

    /// <summary>
    /// Set by Setup; while true, the slot cannot cast, be clicked or be activated.
    /// </summary>
    private bool isLockedByLevel = false;


    /// <summary>
    /// Seconds left on this slot's cooldown; Update counts it down and fills Cooldown with it
    /// divided by m_fTriggeredCooldown.
    /// </summary>
    private float m_fCurrentCooldown;

    /// <summary>
    /// Makes the cooldown-finished feedback fire once per cooldown; TriggerCooldown clears it.
    /// </summary>
    private bool feedbackShown;

    /// <summary>
    /// Radius, in world units, of the sphere CheckEnemyTarget searches for enemies around the
    /// player.
    /// </summary>
    static private float AUTO_TARGET_RANGE = 10f;

    /// <summary>
    /// Static, so it is shared by all slots; this class only ever sets it to true, after a cast
    /// request succeeds.
    /// </summary>
    static public bool WaitingForServer = false;

    /// <summary>
    /// Full length of the last global cooldown and the denominator of every slot's GlobalCooldown
    /// fill; TriggerGlobalCD overwrites it each time.
    /// </summary>
    static private float GLOBAL_CD = 5f;

    /// <summary>
    /// Seconds left on the global cooldown shared by all slots; any value at or below 0, such as
    /// the initial -1, means none is running.
    /// </summary>
    static private float m_fGlobalCDTimer = -1.0f;

    // the frame the shared global cooldown timer was last counted down in: once a frame, not once a slot
    static private int m_iGlobalCDFrame = -1;


    /// <summary>
    /// Full length of the running slot cooldown; while it is not positive, Update leaves the slot
    /// cooldown alone.
    /// </summary>
    private float m_fTriggeredCooldown = -1.0f;


    /// <summary>
    /// Key name polled with Input.GetKeyDown in Update, which throws for names Unity does not know;
    /// it is not serialized, so the default changes only through code such as SetupKeybind.
    /// </summary>
    [System.NonSerialized]
    public string Keybind = "w";

    /// <summary>
    /// Whether a NeedActivation skill is currently activated; it makes SkillActivate and
    /// SkillActivateExpired ignore repeated calls.
    /// </summary>
    private bool activated = false;

    /// <summary>
    /// Stores the raw key for polling and shows it upper-cased, so "q" is polled as "q" and
    /// labelled "Q".
    /// </summary>
    public void SetupKeybind(string strKey)
    {
        Keybind = strKey;
        KeybindText.text = strKey.ToUpper();
    }


    /// <summary>
    /// Falls back to TOTEM while no skill is bound.
    /// </summary>
    public Skill.SkillTypes SkillType
    {
        get
        {

            if ( m_pSkill == null )
            {
                return Skill.SkillTypes.TOTEM;
            }

            return m_pSkill.SkillType;
        }
    }

    public Skill GetSkill()
    {
        return m_pSkill;
    }


    /// <summary>
    /// Binds a skill and resets the slot's visuals; pSkill must not be null, since its fields are
    /// read below. Running it again clears earlier lock and feedback states before recomputing
    /// them.
    /// </summary>
    public void Setup(Skill pSkill)
    {
        m_pSkill = pSkill;

        // reset state
        LockedState.SetActive(false);
        bool bLockedByLevel = false;
        isLockedByLevel = false;

        GlobalCooldown.gameObject.SetActive(true);


        int iRequiredLevel = 0;

        // The required level comes from the GameObject's name: a slot named like "Skill_4" needs
        // LEVEL_TO_UNLOCK_SKILL_4. Suffixes are tested in the order _3, _4, _5, and a name with
        // none of them needs level 0.
        if (name.Contains("_3"))
        {
            iRequiredLevel = GameManager.LEVEL_TO_UNLOCK_SKILL_3;
        }
        else if (name.Contains("_4"))
        {
            iRequiredLevel = GameManager.LEVEL_TO_UNLOCK_SKILL_4;
        }
        else if (name.Contains("_5"))
        {
            iRequiredLevel = GameManager.LEVEL_TO_UNLOCK_SKILL_5;
        }


        // Uses the level of the player's current hero class; a required level of 0 locks only if
        // that stored level is negative.
        if (GameManager.Instance.UserData.ClassesDatas[GameManager.Instance.ThePlayer.HeroClass].Level < iRequiredLevel)
        {
            bLockedByLevel = true;
        }

        // override for debug
        if (GameManager.UNLOCK_ALL)
        {
            bLockedByLevel = false;
        }


        // A locked slot also hides the global cooldown overlay.
        if (bLockedByLevel)
        {
            isLockedByLevel = true;
            LockedState.SetActive(true);
            GlobalCooldown.gameObject.SetActive(false);
        }

        // A cost of 25 shows "25"; a cost of 0 or less leaves the label empty.
        ManaCostText.text = string.Empty + m_pSkill.SkillManaCost;
        if (m_pSkill.SkillManaCost <= 0)
        {
            ManaCostText.text = string.Empty;
        }

        // show the right state
        Cooldown.gameObject.SetActive(m_pSkill.HasCooldown);
        CannotCastObject.SetActive(false);
        TooFarFeedback.SetActive(false);
        CantCastOnTargetFeedback.SetActive(false);

        GlobalCooldown.fillAmount = 0.0f;

        Cooldown.fillAmount = 0.0f;

        SkillActivationFeedback.SetActive(false);
        // Skills that need activation start behind this overlay, which OnSkillSlotClick checks
        // before casting.
        CannotCastObjectNeedActivation.SetActive(m_pSkill.NeedActivation);

        SkillIcon.sprite = m_pSkill.SkillIcon;
        GameUtils.ActivateChild(SkillSlotBorderTypes, m_pSkill.SkillSlotBorderType.ToString());

        CooldownFinishedFeedback.SetActive(false);
    }


    /// <summary>
    /// Clears this slot's cooldown at once: the -1 stops the countdown in Update, and the zero fill
    /// takes the slot cooldown out of IsInCooldown.
    /// </summary>
    public void ResetCooldown()
    {
        CooldownFinishedFeedback.SetActive(false);



        Cooldown.fillAmount = 0.0f;
        m_fTriggeredCooldown = -1.0f;

        m_fCurrentCooldown = 0.0f;
    }

    /// <summary>
    /// Starts this slot's cooldown, padded by the RTT adjustment plus one second. For example, 8
    /// seconds with an RTT of 100 gives 8 + 0.4 + 1 = 9.4 seconds, while the fill falls from 1 to
    /// 0.
    /// </summary>
    public void TriggerCooldown(float fCooldownTime)
    {
        CooldownFinishedFeedback.SetActive(false);

        feedbackShown = false;
        
        m_fTriggeredCooldown = fCooldownTime + GetRttAdjust()+1;

        m_fCurrentCooldown = m_fTriggeredCooldown;
        Cooldown.fillAmount = 1.0f;
    }

    /// <summary>
    /// Divides GetRTT by 1000 and multiplies by 4, so an RTT of 150 adds 0.6 seconds.
    /// </summary>
    private static float GetRttAdjust()
    {
        return (GameManager.Instance.GetRTT()/1000f) * 4;
    }

    /// <summary>
    /// Sets the timer and the fill denominator to the same value, so every slot's GlobalCooldown
    /// fill restarts at 1; a GLOBAL_COOLDOWN of 1 with an RTT of 50 gives 1.2 seconds.
    /// </summary>
    public static void TriggerGlobalCD()
    {
        float calculatedGlobalCd = GameManager.GLOBAL_COOLDOWN + GetRttAdjust();

        GLOBAL_CD = calculatedGlobalCd;
        m_fGlobalCDTimer = calculatedGlobalCd;
    }

    public static bool IsInGlobalCD()
    {
        return (m_fGlobalCDTimer > 0);
    }

    /// <summary>
    /// Rules behind the cannot-cast overlay, checked in order: a bound skill, no level lock, inputs
    /// enabled, enough mana, then the player's CanCastClick. For CastableInCC skills,
    /// CanCastClick(true) is the final answer; other skills fail only when CanCastClick(false) is
    /// false. Cooldowns are checked separately, in IsInCooldown.
    /// </summary>
    private bool CanCastSkillSlot()
    {
        if ( m_pSkill == null )
            return false;

        if (isLockedByLevel)
            return false;

        if (!GameManager.InputsEnabled)
        {
            return false;
        }

        if (GameManager.Instance.ThePlayer.Mp < m_pSkill.SkillManaCost)
        {
            return false;
        }



        if (m_pSkill.CastableInCC)
        {
            return GameManager.Instance.ThePlayer.CanCastClick(true);
        }
        else if (GameManager.Instance.ThePlayer.CanCastClick(false) == false)
        {
            return false;
        }


        return true;
    }

    
    private void Update()
    {
        if (m_pSkill == null)
            return;


        // Refreshed before the key poll, so a press in this frame is judged by this frame's state;
        // OnSkillSlotClick reads this overlay rather than calling CanCastSkillSlot.
        CannotCastObject.SetActive(!CanCastSkillSlot());
        if (Input.GetKeyDown(Keybind))
            OnSkillSlotClick();


        // Keeps the division below from using a zero denominator.
        if (GLOBAL_CD > 0)
        {
            // Every slot runs this Update, but only the first one each frame reduces the shared
            // timer; without the frame check, five slots would run it five times as fast.
            if (m_fGlobalCDTimer > 0 && m_iGlobalCDFrame != Time.frameCount)
            {
                m_iGlobalCDFrame = Time.frameCount;
                m_fGlobalCDTimer -= Time.deltaTime;
            }

            // Once the timer is at or below 0, the ratio is 0 or negative, which Unity clamps to
            // an empty fill.
            GlobalCooldown.fillAmount = m_fGlobalCDTimer / GLOBAL_CD;
        }


        // Counts down only while a cooldown is triggered; after the frame it drops below 0, the
        // first condition stops further updates.
        if (m_fCurrentCooldown >= 0 && m_fTriggeredCooldown > 0)
        {
            float fLastCdTime = m_fCurrentCooldown;

            m_fCurrentCooldown -= Time.deltaTime;
            Cooldown.fillAmount = m_fCurrentCooldown / m_fTriggeredCooldown;

            // Fires on the frame the countdown crosses 0; turning the object off and then on
            // re-enables it even if it is still active from a previous cooldown.
            if ( !feedbackShown && fLastCdTime > 0 && m_fCurrentCooldown <= 0 )
            {
                feedbackShown = true;
                CooldownFinishedFeedback.SetActive( false );
                CooldownFinishedFeedback.SetActive( true );
            }
        }
    }

    /// <summary>
    /// Ends the shared global cooldown for every slot; their fills empty on their next Update.
    /// </summary>
    static public void HideGlobalCd()
    {
        m_fGlobalCDTimer = 0.0f;
    }


    /// <summary>
    /// The global cooldown blocks every skill, whether it shows in the fill or is still running in
    /// the timer. After that, a skill without HasCooldown is free, and one with it is blocked while
    /// its own fill is above 0.
    /// </summary>
    public bool IsInCooldown()
    {
        // GLOBAL CD
        if (GlobalCooldown.fillAmount > 0.0f)
        {
            return true;
        }
        if (m_fGlobalCDTimer > 0.0f)
        {
            return true;
        }

        if ( !m_pSkill.HasCooldown )
        {
            return false;
        }
        return (Cooldown.fillAmount > 0.0f);
    }



    /// <summary>
    /// Turns on a NeedActivation skill once: it hides the overlay that blocks clicks, replays the
    /// activation feedback and plays a sound. It does nothing when the slot is locked, the skill
    /// needs no activation or it is already active.
    /// </summary>
    public void SkillActivate()
    {
        if (isLockedByLevel)
            return;

        if (!m_pSkill.NeedActivation)
            return;

        if ( activated )
            return;

        activated = true;

        CannotCastObjectNeedActivation.SetActive(false);
        SkillActivationFeedback.SetActive(false);
        SkillActivationFeedback.SetActive(true);


        GameAudioManager.Instance.PlaySound("unflap", false);
    }

    /// <summary>
    /// Reverses SkillActivate only while the skill is active, putting the blocking overlay back.
    /// </summary>
    public void SkillActivateExpired()
    {
        if (!m_pSkill.NeedActivation)
            return;

        if (!activated)
            return;

        activated = false;

        CannotCastObjectNeedActivation.SetActive(true);
        SkillActivationFeedback.SetActive(false);

    }

    /// <summary>
    /// Gates run in this order, each returning quietly or with a log: level lock, cannot-cast
    /// overlay, activation overlay, cooldowns, skillshot placement, active cast bar. Only after all
    /// of them is a target resolved and the cast requested.
    /// </summary>
    public void OnSkillSlotClick()
    {
        if (isLockedByLevel)
            return;

        if (CannotCastObject.activeSelf)
        {
            return;
        }

        if (m_pSkill.NeedActivation && CannotCastObjectNeedActivation.activeSelf)
        {
            UIDebug.Log("the skill needs activation");
            return;
        }


        if (IsInCooldown())
        {
            Debug.Log( "is in cd" );
            return;
        }


        // A skillshot skill whose shot is not yet placed hands this slot to WaitForSkillshot
        // instead of casting; while that input is awaited, other skills are refused by the next
        // check.
        if (GameManager.SkillshotReady == false && m_pSkill.SkillshotType != Skill.SkillShotTypes.NONE )
        {
            Debug.Log("place skillshot now!");
            GameManager.Instance.WaitForSkillshot( this );
            return;
        }

        if (GameManager.SkillshotReady == false && GameManager.WaitForSkillshotInput == true )
        {
            Debug.Log("waiting for skillshot!");
            return;
        }


        if (GameManager.Instance.ThePlayer.IsCastBarActive())
        {
            // can't cast
            Debug.Log("cast bar active");
            return;
        }

        Debug.Log("skill slot click");
        bool bSucced = false;

        bool bAOE = m_pSkill.IsAOE;
        Hero pTargetHero = null;


        // is aoe skill?
        if ( !bAOE )
        {
            // can we cast on targets?
            pTargetHero = GameManager.Instance.ThePlayer.GetTarget();


            // Target choice for single-target skills: a friendly current target if the skill
            // allows friendlies, else the player for self-cast skills, else the nearest valid
            // enemy when auto-targeting. Otherwise the current target stays as it is, possibly
            // null.
            if (m_pSkill.CastOnFriendlyTargets && pTargetHero != null && pTargetHero.PlayerType == Hero.PlayerTypes.FriendlyPlayer)
            {
                UIDebug.Log("using target friendly player");
            }
            else if (m_pSkill.CastOnSelf)
            {
                pTargetHero = GameManager.Instance.ThePlayer;
            }
            else if (m_pSkill.AutoTargetEnemyTargets)
            {


                CheckEnemyTarget();
                pTargetHero = GameManager.Instance.ThePlayer.GetTarget();
            }
            

            // check if the target is reachable
            if (pTargetHero != null && pTargetHero != GameManager.Instance.ThePlayer)
            {
                // Reached only for a target other than the player; a null target or the player
                // skips these checks and goes straight to the cast request.
                float fDist = Vector3.Distance(GameManager.Instance.ThePlayer.transform.position, pTargetHero.transform.position);

                bool bShowTooFarFeedback = false;

                bool bIsValid = true;

                // cast friendly skill on friendly target
                if (pTargetHero.PlayerType == Hero.PlayerTypes.FriendlyPlayer && m_pSkill.CastOnFriendlyTargets)
                {
                    bIsValid = true; // yeah we're good!
                }
                else if (pTargetHero.PlayerType == Hero.PlayerTypes.FriendlyPlayer && !m_pSkill.CastOnFriendlyTargets)
                {
                    bIsValid = false;
                }

                // Range wins over faction: a friendly target that is also out of range shows the
                // too-far feedback and stops.
                if (fDist > m_pSkill.SkillRange)
                {
                    bIsValid = false;
                    bShowTooFarFeedback = true;
                }

                if ( !bIsValid )
                {
                    UIDebug.Log("target is too far away! ");
                    GameAudioManager.Instance.PlaySoundRangeMinMax( "fizzle_", 1, 2 );

                    if ( bShowTooFarFeedback )
                    {
                        TooFarFeedback.SetActive(false);
                        TooFarFeedback.SetActive(true);
                        return;
                    }
                    else
                    {
                        // A friendly target for a skill that cannot target friendlies is dropped
                        // and replaced by auto-targeting; the cast fails if nothing is found or
                        // the result is still friendly.
                        GameManager.Instance.ThePlayer.SetTarget( null );
                        CheckEnemyTarget();


                        pTargetHero = GameManager.Instance.ThePlayer.GetTarget();


                        // we can't cast this on ourself or there are no reachable monsters
                        if ( pTargetHero == null || pTargetHero.PlayerType == Hero.PlayerTypes.FriendlyPlayer )
                        {
                            CantCastOnTargetFeedback.SetActive(false);
                            CantCastOnTargetFeedback.SetActive(true);
                            return;
                        }
                    }
                }
            }
        }


        // Instant skills go through PlayerStartCastClick_Instant, the only path that receives the
        // AOE flag; all other skills use PlayerStartCastClick.
        if (m_pSkill.SkillCastType == Skill.SkillCastTypes.INSTANT)
        {
            bSucced = GameManager.Instance.ThePlayer.PlayerStartCastClick_Instant(m_pSkill.SkillType, pTargetHero, bAOE);
        }
        else
        {
            bSucced = GameManager.Instance.ThePlayer.PlayerStartCastClick(m_pSkill.SkillType, pTargetHero);
        }

        // A successful cast stops this slot's running countdown; the slot cooldown itself starts
        // only through TriggerCooldown.
        if ( m_pSkill.HasCooldown )
        {
            if (bSucced)
            {
                m_fTriggeredCooldown = -1.0f;
            }
        }


        if (bSucced)
        {
            // For skills that are neither self-cast nor AOE, an INSTANT skill with
            // CastOnFriendlyTargets skips this flag and every other one sets it.
            if (!m_pSkill.CastOnSelf && !m_pSkill.IsAOE)
            {
                if ( !m_pSkill.CastOnFriendlyTargets || m_pSkill.SkillCastType != Skill.SkillCastTypes.INSTANT )
                {
                    GameManager.WaitForMouseDown = true;
                }
            }

            // Starts the shared global cooldown on every slot and marks a server reply as pending.
            TriggerGlobalCD();

            WaitingForServer = true;
            // Rewinds first so the click animation restarts from the beginning even if it is still
            // playing.
            Anim.Rewind();
            Anim.Play();


            // Puts the activation overlay back, which blocks further clicks at the activation
            // check until it is hidden again.
            if (m_pSkill.NeedActivation)
            {
                CannotCastObjectNeedActivation.SetActive(true);
                SkillActivationFeedback.SetActive(false);
            }
        }
    }


    private void CheckFriendlyTarget()
    {
    }


    /// <summary>
    /// Keeps the current target when it is another living hero the skill may hit; otherwise it
    /// searches AUTO_TARGET_RANGE around the player for living non-friendly heroes and picks the
    /// nearest. The player counts as no target, and so does a friendly target for skills that
    /// cannot target friendlies.
    /// </summary>
    private void CheckEnemyTarget()
    {

        Hero pCurrentTargethero = GameManager.Instance.ThePlayer.GetTarget();

        // see if the skill still needs a valid target
        // cast friendly skill on enemy target
        // reset your target if it's an invalid one for the skill

        if ( pCurrentTargethero == GameManager.Instance.ThePlayer )
        {
            pCurrentTargethero = null;
        }

        if (pCurrentTargethero != null && pCurrentTargethero.PlayerType == Hero.PlayerTypes.FriendlyPlayer && !m_pSkill.CastOnFriendlyTargets)
        {
            Debug.LogWarning( "CheckEnemyTarget   trick 1" );
            pCurrentTargethero = null;
        }

        // When a usable target already exists, no search runs and SetTarget is not called.
        bool bUsingPreviousTarget = pCurrentTargethero != null && !pCurrentTargethero.IsDead();

        // check if we need to auto target
        if (pCurrentTargethero == null || pCurrentTargethero.IsDead())
        {
            // auto target a monster
            Collider[] colliders = Physics.OverlapSphere(GameManager.Instance.ThePlayer.transform.position, AUTO_TARGET_RANGE);



            List<Hero> pHeroList = new List<Hero>();
            for (int i = 0; i < colliders.Length; i++)
            {
                // A hero with several colliders in range may be added more than once, which does
                // not change the nearest pick.
                Hero hero = colliders[i].GetComponent<Hero>();

                if (hero != null && hero != GameManager.Instance.ThePlayer && !hero.IsDead())
                {
                    if (hero.PlayerType != Hero.PlayerTypes.FriendlyPlayer)
                    {
                        pHeroList.Add(hero);
                    }
                }
            }


            Hero pClosestHero = null;

            if (pHeroList.Count > 0)
            {
                pClosestHero = pHeroList[0];
            }

            for (int i = 0; i < pHeroList.Count; i++)
            {
                Hero pHero = pHeroList[i];

                // pClosestHero starts as the first entry and only strictly closer heroes replace
                // it, so among equally distant heroes the earliest found wins.
                if (Vector3.Distance(pHero.transform.position, GameManager.Instance.ThePlayer.transform.position) < Vector3.Distance(pClosestHero.transform.position, GameManager.Instance.ThePlayer.transform.position))
                {
                    pClosestHero = pHero;
                }
            }

            if ( pClosestHero != null )
            {
                UIDebug.Log("auto targeting " + pClosestHero.name);
                pCurrentTargethero = pClosestHero;
            }
        }

        // set the new target
        if ( !bUsingPreviousTarget )
        {
            // Invisible heroes are never set as the new target.
            if (pCurrentTargethero != null && !pCurrentTargethero.IsInvisible())
            {
                GameManager.Instance.ThePlayer.SetTarget( pCurrentTargethero );
                GameManager.Instance.GameHUD.ShowTarget( pCurrentTargethero);
            }
        }
    }
}
