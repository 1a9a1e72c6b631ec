/*
 * Drives one hero in a networked match, either the local player (PlayerType Player) or a remote
 * ally or enemy. It holds the hero's HP, MP, status flags, cast timer, target and movement
 * destination. Calls driven by the server, such as UpdateStatus, Move, StartCast, CastSkill and
 * OnSkillHit, write those fields and switch the matching effects, HUD elements and animator
 * states. The local player's clicks leave through the PlayerStartCastClick methods, and its
 * position leaves through UpdateSendMovement, both via GameManager. Update runs each frame only
 * while HP is above zero and steps targeted feedback, animation speed, movement, position sending
 * and the cast bar, in that order. SetupClass, reached from Initialize, InitializeThePlayer or
 * RefreshClass, creates the class model, Animator, renderers and cast particle anchors that most
 * other methods use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Class that handles all the actions and behaviours of an Hero (Players and Enemies)
/// </summary>
public class Hero : MonoBehaviour 
{
	/// <summary>
	/// Set by Initialize or InitializeThePlayer and reset to -1 by PlayerDisconnected; Chat sends
	/// it to the server as the sender of a chat message.
	/// </summary>
	[System.NonSerialized]
	public int HeroID;

	/// <summary>
	/// The Hero's Nickname.
	/// </summary>
	[System.NonSerialized]
	public string Nickname;

	/// <summary>
	/// The Player Type : Player (You), Enemy or FriendlyPlayer(for Team games).
	/// </summary>
	[System.NonSerialized]
	public PlayerTypes PlayerType;

	/// <summary>
	/// If Player is Currently Active and Playing
	/// </summary>
	[System.NonSerialized]
	public bool IsPlaying;

	/// <summary>
	/// The reference to the Bar we're using for this Hero.
	/// </summary>
	public UIHeroBar HeroBar;
	
	/// <summary>
	/// The Classes of Player/Enemies in GAME
	/// </summary>
	public enum HeroClasses
	{
		/// <summary>
		/// -1 is the value HeroClass keeps until SetupClass runs. InitializeThePlayer casts the
		/// server's integer straight to this enum, so these numeric values must match the ids the
		/// server sends.
		/// </summary>
		NO_CLASS = -1,
		SHAMAN = 0,   // DAMAGER
		WIZARD = 1,	  // CROWD CONTROL
		PRIEST = 2,	  // HEALER
		WARLOCK = 3,  // CONTROL + DAMAGER
		SORCERER = 4, // DAMAGER + TANK
		
		ALL_CLASSES = 99, // FOR TIPS
	}
	
	/// <summary>
	/// The HeroClass is the  type of the Player [Generally from ENUM HeroClasses]
	/// </summary>
	[System.NonSerialized]
	public HeroClasses HeroClass = HeroClasses.NO_CLASS;
	
	/// <summary>
	/// The Starting Position ID from the server.
	/// </summary>
	[System.NonSerialized]
	public int StartPositionID = -1;
	
	/// <summary>
	/// Seconds between position packets in UpdateSendMovement. It is also added to the clamped RTT
	/// when the sent position is projected ahead: at MoveSpeed 3 and 100 ms RTT, the estimate leads
	/// by 3 * (0.2 + 0.1) = 0.9 units.
	/// </summary>
	private float SEND_POSITION_RATE = 0.2f;
	
	/// <summary>
	/// Parent of the instantiated class model. Facing rotations are applied here rather than to the
	/// root, and it is hidden on death, polymorph and invisibility while the root keeps moving.
	/// </summary>
	public Transform HeroContainer;
	
	/// <summary>
	/// Taken from the class model in SetupClass, so it is null until a class has been set up;
	/// Revive, StopMoving and PlayCastEnd all dereference it.
	/// </summary>
	private Animator Anim;

	/// <summary>
	/// Plays Idle and Run alongside the main animator, and UpdateMovement copies HeroContainer's
	/// rotation onto it every frame so it faces the same way.
	/// </summary>
	public Animator SheepAnim;
	
	public Collider HeroCollider;
	
	/// <summary>
	/// Position is driven through the transform, so UpdateMovement zeroes this body's velocity and
	/// disables gravity every frame, and StopMoving pins its height to STATIC_Y.
	/// </summary>
	public Rigidbody HeroRigidBody;
	
	/// <summary>
	/// Active while the hero is dead. Die uses it to count a death and play the death sound only
	/// once per life, and Chat checks it for the local player.
	/// </summary>
	public GameObject Grave;
	
	/// <summary>
	/// If this Hero has been Initialized.
	/// </summary>
	private bool m_bInitialized;

	/// <summary>
	/// If the player is currently moving towards its Destination Point
	/// </summary>
	private bool moving;
	
	/// <summary>
	/// If the player is currently performing a Basic Attack.
	/// </summary>
	private bool attacking;
	
	/// <summary>
	/// The Destination Position the Hero is currently moving to.
	/// </summary>
	private Vector3 m_kDestination;
	
	/// <summary>
	/// The movement speed of the Hero.
	/// </summary>
	private float MoveSpeed;
	
	/// <summary>
	/// the roll speed (Unused)
	/// </summary>
	private float ROLL_SPEED;

	/// <summary>
	/// If roll behavior is allowed (Unused)
	/// </summary>
	private bool ROLL_ENABLED;
	
	/// <summary>
	/// The timer of the current position sent to the Server.
	/// </summary>
	private float m_fSendPosTimer = 0;

	/// <summary>
	/// The Round Trip Time of the hero.
	/// </summary>
	[System.NonSerialized]
	public float otherHeroRTT;

	/// <summary>
	/// The reference to the PropertyBlock Material, that allows us to draw the hero with the Outline shader.
	/// </summary>
	private MaterialPropertyBlock m_kMaterialBlock;
	
	/// <summary>
	/// The Renderers of the hero.
	/// </summary>
	[SerializeField]
	private SkinnedMeshRenderer[] m_Renderers;

	/// <summary>
	/// The Status of the hero
	/// </summary>
	private bool frozen;
	/// <summary>
	/// These flags mirror the server's status string in UpdateStatus and gate CanMove, CanCast and
	/// CanCastClick. Setting frozen, stunned, polymorph or silenced also stops any running cast
	/// through the matching Set method.
	/// </summary>
	private bool stunned;
	private bool polymorph;
	private bool silenced;
	private bool rooted;
	private bool feared;
	private bool invisible;
    /// <summary>
    /// Parsed from a single character of the status string, so it ranges from 0 to 9; OnSkillHit
    /// checks for 9 before the hit's status arrives, and ShowArcaneCharges shows the count only
    /// when it is above zero.
    /// </summary>
    private int arcane_charges;

	/// <summary>
	/// The Objects of the status, to show the state of the Hero.
	/// </summary>
	public GameObject FrozenBlock;
	public GameObject StunnedStatus;
	public GameObject SilencedStatus;
	public GameObject PolymorphStatus;
	public GameObject RootedStatus;
	public GameObject FearedStatus;
	/// <summary>
	/// Shown by ShowTargetFeedback and hidden by UpdateTargetedFeedback once 0.6 seconds pass
	/// without another call.
	/// </summary>
	public GameObject TargetedFeedback;
	/// <summary>
	/// Turned off while the hero is invisible and back on when it becomes visible; SetInvisible
	/// turns it on first, so a dead hero keeps it visible.
	/// </summary>
	public GameObject UIObjects;
	/// <summary>
	/// Hidden on every Revive.
	/// </summary>
	public GameObject AoeRange;
	/// <summary>
	/// Shown only for the local player while invisible, so remote clients show no indicator for an
	/// invisible hero.
	/// </summary>
	public GameObject InvisibleStatus;

	/// <summary>
	/// The Health Points and Max Health Points
	/// </summary>
	private int m_iHp;
	/// <summary>
	/// Set through HpMax or UpdateStatus. UpdateBars skips the HP fill while it is 0 to avoid
	/// dividing by zero, and Revive restores HP to this value.
	/// </summary>
	private int m_iHpMax;
	
	/// <summary>
	/// The Mana Points and Max Mana Points
	/// </summary>
	private int m_iMp;
	/// <summary>
	/// Only the mana bar reads this value, and nothing in this class changes it, so MP is always
	/// displayed as a fraction of 10.
	/// </summary>
	private int m_iMpMax = 10;
	
	/// <summary>
	/// Property getter of IsCasting returns if this Hero is Currently Casting a Spell.
	/// </summary>
	public bool IsCasting
	{
		// The start time is set to Time.time when a cast begins and to -1 by StopCasting, Revive
		// and instant casts, so a positive value means a cast is in progress.
		get { return m_fStartCastTime > 0; }
	}

	public int HpMax
	{
		get { return m_iHpMax; }
		set { m_iHpMax = value; }
	}

	public int Hp
	{
		get { return m_iHp; }
	}

	public int Mp
	{
		get { return m_iMp; }
	}

	/// <summary>
	/// The cast timer.
	/// </summary>
	private float m_fCastToReachValue;

	/// <summary>
	/// When the cast is started, used to determine how long the player has casted the spell.
	/// </summary>
	private float m_fStartCastTime;
	
	/// <summary>
	/// The current target of the player.
	/// </summary>
	private Hero m_pTarget;

	/// <summary>
	/// The magic barrier currently displayed on the Hero (or null if none)
	/// </summary>
	private GameObject m_pMagicBarrier;
	
	/// <summary>
	/// The ice barrier currently displayed on the Hero (or null if none)
	/// </summary>
	private GameObject m_pIceBarrier;
	
	/// <summary>
	/// The holy shield currently displayed on the Hero (or null if none)
	/// </summary>
	private GameObject m_pHolyShield;
	
	/// <summary>
	/// The radar entity, used to render the player on the radar.
	/// </summary>
	private UIRadarEntity m_pMyRadar;

	/// <summary>
	/// The Threshold for distance difference between the fake (server) target position, and the real moved one.
	/// </summary>
	private const float SNAP_DISTANCE = 3.0f;

	/// <summary>
	/// The height captured in Start. StopMoving writes it back into the rigidbody position so the
	/// hero stays on one horizontal plane.
	/// </summary>
	private float STATIC_Y;
	
	/// <summary>
	/// The current class model displayed on the Hero.
	/// </summary>
	[SerializeField]
	private GameObject m_pCurrentClassModel;

	/// <summary>
	/// The current team the player belongs to.
	/// </summary>
	private PlayerTeams m_ePlayerTeam = PlayerTeams.None;

    /// <summary>
    /// The different PlayerTypes in game
    /// </summary>
    public enum PlayerTypes
    {
        Player = 0, // YOU	
		Enemy = 1,	// ENEMY
		FriendlyPlayer = 2, // ALLY (only TEAM games)
    }

	/// <summary>
	/// Colors for teams
	/// </summary>
	public enum PlayerTeams    
	{
		/// <summary>
		/// None is never an ally of anyone, including another None, so heroes without a team always
		/// count as enemies in IsAlliedWith and IsEnemyOf.
		/// </summary>
		None =-1,
		Blue = 44,
		Red = 66,
	}

	/// <summary>
	/// Turned on only by InitializeThePlayer and turned off by Initialize, so only the local hero
	/// shows this light.
	/// </summary>
	public GameObject PlayerLight;

	/// <summary>
	/// The points of the player, calculated from other referenced values (such as level).
	/// </summary>
	[System.NonSerialized]
	public int PlayerRating;

	/// <summary>
	/// The current Rank of the player.
	/// </summary>
	[System.NonSerialized]
	public int Rank = 1;
	
	/// <summary>
	/// The current under-marker of the Hero
	/// </summary>
	public GameObject PlayerMarker;
	/// <summary>
	/// InitMarker shows the friendly marker for the local player and its allies and the enemy
	/// marker for everyone else; SetInvisible toggles PlayerMarker separately.
	/// </summary>
	public GameObject PlayerMarker_Friendly;
	public GameObject PlayerMarker_Enemy;
	
	/// <summary>
	/// Toggled by BlazingSpeedActivated and BlazingSpeedExpired.
	/// </summary>
	public GameObject BlazingSpeedFx;

	/// <summary>
	/// Static, so it is shared by every Hero. It rises when the local player's FREEZE lands and
	/// falls, floored at 0, when a frozen Enemy thaws; two freezes with no thaw between them bring
	/// it to 2, which reports the second freeze achievement.
	/// </summary>
	private static int numFrozenEnemiesAtOnceForAchi;
	/// <summary>
	/// Incremented on the hero that dealt a killing hit, and only when that hero is the local
	/// player; deaths is incremented in Die only when the grave was not already showing.
	/// </summary>
	private int kills;
	private int deaths;
	private bool casting_end;
	/// <summary>
	/// Ensures GameHUD.PlayerDied is reported only once per life, even though UpdateStatus calls
	/// Die again for every status that arrives with zero HP; Revive clears it.
	/// </summary>
	private bool pointsCounted;
	/// <summary>
	/// Stops SetInvisible(false) from spawning the invisibility effect again on each status update
	/// after the hero has reappeared; it is reset every time invisibility starts.
	/// </summary>
	private bool showInvisibleExpiredEfc;
	/// <summary>
	/// For remote heroes, the seconds spent standing at the destination; the run animation stops
	/// only after 0.2 seconds, so a short gap between position updates does not drop it.
	/// </summary>
	private float timeInPos;
	/// <summary>
	/// The position at the last send. It is compared against a 0.08-unit threshold to choose
	/// between sending the projected position and the current one.
	/// </summary>
	private Vector3 lastPosSent;
	/// <summary>
	/// The time of the last ShowTargetFeedback call, which starts the 0.6-second window.
	/// </summary>
	private float m_fStartShowFeedbackTime;
	private float oldSpeed = 1f;
	/// <summary>
	/// Time.time of the local player's last Firebolt cast, or -1. Update resets it after 1 second,
	/// and a Chat within that second reports an achievement.
	/// </summary>
	private float castingFireBoltForAchiTimer = -1f;
	/// <summary>
	/// Time of the last accepted chat; Chat ignores calls made less than 2 seconds later.
	/// </summary>
	private float chatTimer;

	/// <summary>
	/// Its children are named after skill elements, and StartCast activates the child whose name
	/// matches the cast skill's SkillElement.
	/// </summary>
	[SerializeField]
	private Transform CastLoopSounds;

	/// <summary>
	/// Replaced by SetupClass with a copy of the cast particles prefab placed on the class model's
	/// named right joint.
	/// </summary>
	[SerializeField]
	private Transform CastParticlesR;

	/// <summary>
	/// Replaced by SetupClass on the left joint named by the class data, in the same way as the
	/// right anchor.
	/// </summary>
	[SerializeField]
	private Transform CastParticlesL;
	
	/// <summary>
	/// Check IfAllie with.
	/// </summary>
	/// <returns><c>true</c>, if allie with, <c>false</c> otherwise.</returns>
	/// <param name="eTeam1">E team1.</param>
	/// <param name="eTeam2">E team2.</param>
	public static bool IsAlliedWith(PlayerTeams eTeam1, PlayerTeams eTeam2)
	{
		// Example: (Blue, Blue) gives true, (Blue, Red) gives false, and (None, None) gives false
		// because of these early returns.
		if(eTeam1 == PlayerTeams.None) return false;
		if(eTeam2 == PlayerTeams.None) return false;
		
		if(eTeam1 == eTeam2) return true;
		return false;
	}
	
	/// <summary>
	/// Determines if is alied with the specified Hero pHeroLeft pHeroRight.
	/// </summary>
	/// <returns><c>true</c> if is alied with the specified pHeroLeft pHeroRight; otherwise, <c>false</c>.</returns>
	/// <param name="pHeroLeft">P hero left.</param>
	/// <param name="pHeroRight">P hero right.</param>
	public static bool IsAlliedWith(Hero pHeroLeft, Hero pHeroRight)
	{
		return IsAlliedWith(pHeroLeft.GetTeam(), pHeroRight.GetTeam());
	}
	
	/// <summary>
	/// Determines if pHeroLeft is Enemy of pHeroRight
	/// </summary>
	/// <returns><c>true</c> if Enemy of the specified pHeroLeft pHeroRight; otherwise, <c>false</c>.</returns>
	/// <param name="pHeroLeft">P hero left.</param>
	/// <param name="pHeroRight">P hero right.</param>
	public static bool IsEnemyOf(Hero pHeroLeft, Hero pHeroRight)
	{
		// The exact negation of the team check, so any pair involving a None team, including a
		// teamless hero compared with itself, counts as enemies.
		return !IsAlliedWith(pHeroLeft.GetTeam(), pHeroRight.GetTeam());
	}
	
	private Queue<DamageData> m_kDamages = new Queue<DamageData>();
	private class DamageData
	{
		public int Damage;
		public int Hp;
	}
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		// The property block must exist before ShowOutline, because both outline methods return
		// early while it is null.
		m_kMaterialBlock = new MaterialPropertyBlock();
		// Records the spawn height that StopMoving later restores, and sets the destination to the
		// current position so UpdateMovement starts with nowhere to walk.
		STATIC_Y = transform.position.y;
		m_kDestination = transform.position;
		moving = false;
		// ShowOutline stores the glow colour, then Revive calls HideOutline, which zeroes the
		// width, so the hero starts without a visible outline. Revive dereferences Anim, so
		// SetupClass must already have run.
		ShowOutline();
		Revive();
	}
	
	/// <summary>
	/// Shows the outline on the Hero.
	/// </summary>
	public void ShowOutline()
	{
		if(null == m_kMaterialBlock) return;
		
		// Red by default, cyan when allied with the local player, and green for the local player
		// itself, which overrides the ally check. Because InitializeThePlayer sets the local team
		// to None, no one is cyan until a real team is assigned.
		var pClr = Color.red;
		if(Hero.IsAlliedWith(GameManager.Instance.ThePlayer, this))
		{
			pClr = Color.cyan;
		}
		
		if(PlayerType == PlayerTypes.Player)
		{
			pClr = Color.green;
		}
		
		// The shader property names must match the outline shader. One block is applied to every
		// skinned renderer of the current model, so SetupClass must have filled m_Renderers first.
		m_kMaterialBlock.SetFloat("_Outline", 0.18f);
		m_kMaterialBlock.SetColor("_GlowColor", pClr);
		
		for(int i = 0; i < m_Renderers.Length; i++)
		{
			m_Renderers[i].SetPropertyBlock(m_kMaterialBlock);
		}
	}

	/// <summary>
	/// Hides the outline on the Hero.
	/// </summary>
	public void HideOutline()
	{
		if(null == m_kMaterialBlock) return;
		
		// Only the width is zeroed; the glow colour stays in the block until the next ShowOutline
		// sets it again.
		m_kMaterialBlock.SetFloat("_Outline", 0.0f);
		
		for(int i = 0; i < m_Renderers.Length; i++)
		{
			m_Renderers[i].SetPropertyBlock(m_kMaterialBlock);
		}
	}

	/// <summary>
	/// Sets the hero team.
	/// </summary>
	/// <param name="eTeam">E team.</param>
	public void SetTeam(PlayerTeams eTeam)
	{
		// Only stores the team; PlayerType, markers and outline colour stay unchanged until
		// RefreshPlayerType or Initialize runs.
		m_ePlayerTeam = eTeam;
	}
	
	/// <summary>
	/// Gets the hero's team.
	/// </summary>
	/// <returns>The team.</returns>
	public PlayerTeams GetTeam()
	{
		return m_ePlayerTeam;
	}
	
	public bool IsInitialized()
	{
		return m_bInitialized;
	}

	public void RefreshPlayerType()
	{
		// The local hero keeps its type. Every other hero is recomputed as Enemy or FriendlyPlayer
		// against the local player's current team, and its nickname is passed back through SetName
		// so the bar is set up again for this hero.
		if(PlayerType == PlayerTypes.Player) return;
		
		PlayerType = PlayerTypes.Enemy;
		if(IsAlliedWith(GameManager.Instance.ThePlayer.GetTeam(), m_ePlayerTeam))
			PlayerType = PlayerTypes.FriendlyPlayer;
		
		SetName(Nickname);
	}

	public void RefreshClass()
	{
		// Rebuilds the model, animator and particle anchors for the class already stored.
		SetupClass(HeroClass);
	}
	
	private void SetupClass(HeroClasses eClass)
	{
		// Order matters: the old model is destroyed, the new one is instantiated at the
		// container's local origin, particle anchors are placed on its joints, and only then are
		// Anim and m_Renderers replaced. Code that relies on Anim or the renderers sees the new
		// model only after this method returns.
		HeroClass = eClass;
		if(null != m_pCurrentClassModel)
		{
			GameObject.Destroy(m_pCurrentClassModel);
		}
		ClassData pClassData = GameManager.Instance.GetClassData(HeroClass);
		m_pCurrentClassModel = Instantiate(pClassData.ClassModel, HeroContainer);
		m_pCurrentClassModel.transform.localPosition = Vector3.zero;
		m_pCurrentClassModel.transform.localRotation = Quaternion.Euler(Vector3.zero);

        // The existing anchors are destroyed whether or not the class names a joint; new ones are
        // created only when the class data gives a joint name.
        if (null != CastParticlesR)    GameObject.Destroy(CastParticlesR.gameObject);
        if (null != CastParticlesL)    GameObject.Destroy(CastParticlesL.gameObject);
        if (!string.IsNullOrEmpty(pClassData.RightParticlesJointName))
        {
            Transform boneTran = GameUtils.FindChildRecursive(m_pCurrentClassModel.transform, pClassData.RightParticlesJointName);
            CastParticlesR = Instantiate(GameManager.Instance.CastParticlesPrefab, boneTran).transform;
            CastParticlesR.transform.localPosition = Vector3.zero;
            CastParticlesR.transform.localRotation = Quaternion.Euler(Vector3.zero);
            // All element children start inactive, so no cast effect shows until StartCast
            // activates the matching element.
            GameUtils.DeactivateChildren(CastParticlesR);
        }
        if (!string.IsNullOrEmpty(pClassData.LeftParticlesJointName))
        {
            Transform boneTran = GameUtils.FindChildRecursive(m_pCurrentClassModel.transform, pClassData.LeftParticlesJointName);
            CastParticlesL = Instantiate(GameManager.Instance.CastParticlesPrefab, boneTran).transform;
            CastParticlesL.transform.localPosition = Vector3.zero;
            CastParticlesL.transform.localRotation = Quaternion.Euler(Vector3.zero);
            GameUtils.DeactivateChildren(CastParticlesL);
        }

        Anim = m_pCurrentClassModel.GetComponent<Animator>();
		Anim.runtimeAnimatorController = pClassData.ClassAnimatorController;
		
		// The renderer list is rebuilt from the new model. SkinQuality.Bone2 limits skinning to
		// two bone influences per vertex.
		m_Renderers = GameUtils.GetAllComponents<SkinnedMeshRenderer>(m_pCurrentClassModel.transform);
		for(int i = 0; i < m_Renderers.Length; i++)
		{
			m_Renderers[i].quality = SkinQuality.Bone2;
		}
	}
	
	/// <summary>
	/// Initialize the specified strNickname, id, eClass and eTeam.
	/// </summary>
	/// <param name="strNickname">String nickname.</param>
	/// <param name="id">Identifier.</param>
	/// <param name="eClass">E class.</param>
	/// <param name="eTeam">E team.</param>
	public void Initialize(string strNickname, int id, HeroClasses eClass, PlayerTeams eTeam, int iLevelOrRank)
	{
		// Sets up every hero other than the local one: PlayerType ends up Enemy or FriendlyPlayer
		// and never Player. It compares teams with GameManager.Instance.ThePlayer, so the local
		// hero must already exist.
		PlayerLight.SetActive(false);
		
		Rank = iLevelOrRank;
		UnityEngine.Debug.Log("rank from server -----------------------------> "+iLevelOrRank);
		
		m_ePlayerTeam = eTeam;
		PlayerType = PlayerTypes.Enemy;
		if(IsAlliedWith(GameManager.Instance.ThePlayer.GetTeam(), m_ePlayerTeam))
		{
			PlayerType = PlayerTypes.FriendlyPlayer;
		}
		
		UIDebug.Log("Initialize a player --> "+id + " team " + eTeam+" PlayerType "+PlayerType);
		
		SetupClass(eClass);
		
		// The GameObject is named from the id, for example id 7 gives "User_7", while the nickname
		// goes to the bar through SetName.
		name = "User_" + id;
		SetName(strNickname);
		
		HeroID = id;
		UIDebug.Log(PlayerType + " class is " + HeroClass);
		// The hero is marked initialized before HeroBar.Init, so the bar sees a fully set-up hero.
		m_bInitialized = true;
		
		HeroBar.Init(this);
		InitMarker();
	}
	
	/// <summary>
	/// Initialize the hero that is yours from the server data.
	/// </summary>
	/// <param name="kServerData">The server data holding id, nickname and class.</param>
	public void InitializeThePlayer(MsgPacket kServerData)
	{
		// The packet carries the id in field 0, the nickname in field 1 and the class integer in
		// field 2. The local hero starts with team None and type Player.
		PlayerLight.SetActive(true);
		
		m_ePlayerTeam = PlayerTeams.None;
		PlayerType = PlayerTypes.Player;
		HeroClasses eClass = (HeroClasses)kServerData.GetInt(2);
		SetupClass(eClass);
		
		int id = kServerData.GetInt(0);
		string strNickname = kServerData.GetField(1);
		
		UIDebug.Log("InitializePlayer ===> "+id + " nickname = "+ strNickname);
		
		name = "TheHero";
		HeroID = id;
		SetName(strNickname);
		// Activates the object that GameManager holds as the local player.
		GameManager.Instance.ThePlayer.gameObject.SetActive(true);
		
		UIDebug.Log(PlayerType + " class is " + HeroClass);
		m_bInitialized = true;
		// Skill slots are filled only here, because SetupClassSkillsSlots returns at once for any
		// hero that is not the local player.
		SetupClassSkillsSlots();
		
		HeroBar.Init(this);
		InitMarker();
	}
	
	private void InitMarker()
	{
		// The local player and its allies get the friendly marker, and everyone else gets the
		// enemy marker.
		if(PlayerType == PlayerTypes.FriendlyPlayer || PlayerType == PlayerTypes.Player)
		{
			PlayerMarker_Friendly.SetActive(true);
			PlayerMarker_Enemy.SetActive(false);
		}
		else
		{
			PlayerMarker_Friendly.SetActive(false);
			PlayerMarker_Enemy.SetActive(true);
		}
	}
    
    private void RefreshKeybinds()
    {
        // Sets the key labels of slots 1 to 5 for the chosen scheme; slot 6 is not touched, and
        // any other scheme leaves the labels as they were.
        if (GameManager.Instance.MainMenu.KeybindsType == UIMain.KeybindsTypes.Default)
        {
            GameManager.Instance.GameHUD.SkillSlot_1.SetupKeybind("w");
            GameManager.Instance.GameHUD.SkillSlot_2.SetupKeybind("a");
            GameManager.Instance.GameHUD.SkillSlot_3.SetupKeybind("s");
            GameManager.Instance.GameHUD.SkillSlot_4.SetupKeybind("d");
            GameManager.Instance.GameHUD.SkillSlot_5.SetupKeybind("q");
        }
        else if (GameManager.Instance.MainMenu.KeybindsType == UIMain.KeybindsTypes.Moba)
        {
            GameManager.Instance.GameHUD.SkillSlot_1.SetupKeybind("q");
            GameManager.Instance.GameHUD.SkillSlot_2.SetupKeybind("w");
            GameManager.Instance.GameHUD.SkillSlot_3.SetupKeybind("e");
            GameManager.Instance.GameHUD.SkillSlot_4.SetupKeybind("r");
            GameManager.Instance.GameHUD.SkillSlot_5.SetupKeybind("f");
        }
        else if (GameManager.Instance.MainMenu.KeybindsType == UIMain.KeybindsTypes.Numbers)
        {
            GameManager.Instance.GameHUD.SkillSlot_1.SetupKeybind("1");
            GameManager.Instance.GameHUD.SkillSlot_2.SetupKeybind("2");
            GameManager.Instance.GameHUD.SkillSlot_3.SetupKeybind("3");
            GameManager.Instance.GameHUD.SkillSlot_4.SetupKeybind("4");
            GameManager.Instance.GameHUD.SkillSlot_5.SetupKeybind("5");
        }
    }

	/// <summary>
	/// Maps a skill type to its HUD slot. It is rebuilt by SetupClassSkillsSlots and looked up by
	/// UpdateCooldowns.
	/// </summary>
	private Dictionary<Skill.SkillTypes, UISkillSlot> m_kSkillSlots = new Dictionary<Skill.SkillTypes, UISkillSlot>();
    public void SetupClassSkillsSlots()
	{
		if(PlayerType != PlayerTypes.Player) return;
		  
		RefreshKeybinds();

		// Each class puts its five skills into slots 1 to 5. NO_CLASS and ALL_CLASSES match no
		// branch and leave the slots unchanged.
		if (HeroClass == HeroClasses.SHAMAN)
		{
			GameManager.Instance.GameHUD.SkillSlot_1.Setup(Skill.GetSkill(Skill.SkillTypes.FIREBOLT));
			GameManager.Instance.GameHUD.SkillSlot_2.Setup(Skill.GetSkill(Skill.SkillTypes.FLAME_BLAST));
			GameManager.Instance.GameHUD.SkillSlot_3.Setup(Skill.GetSkill(Skill.SkillTypes.THUNDERBOLT));
			GameManager.Instance.GameHUD.SkillSlot_4.Setup(Skill.GetSkill(Skill.SkillTypes.BLAZING_SPEED));
			GameManager.Instance.GameHUD.SkillSlot_5.Setup(Skill.GetSkill(Skill.SkillTypes.ENTANGLING_ROOTS));
		}
		else if (HeroClass == HeroClasses.WIZARD)
		{
			GameManager.Instance.GameHUD.SkillSlot_1.Setup(Skill.GetSkill(Skill.SkillTypes.FROSTBOLT));
			GameManager.Instance.GameHUD.SkillSlot_2.Setup(Skill.GetSkill(Skill.SkillTypes.ICE_LANCE));
			GameManager.Instance.GameHUD.SkillSlot_3.Setup(Skill.GetSkill(Skill.SkillTypes.RING_OF_FROST));
			GameManager.Instance.GameHUD.SkillSlot_4.Setup(Skill.GetSkill(Skill.SkillTypes.POLYMORPH));
			GameManager.Instance.GameHUD.SkillSlot_5.Setup(Skill.GetSkill(Skill.SkillTypes.ICE_BARRIER));
		}
		else if (HeroClass == HeroClasses.PRIEST)
		{
			GameManager.Instance.GameHUD.SkillSlot_1.Setup(Skill.GetSkill(Skill.SkillTypes.BOLT_OF_LIGHT));
			GameManager.Instance.GameHUD.SkillSlot_2.Setup(Skill.GetSkill(Skill.SkillTypes.SHADOWBOLT));
			GameManager.Instance.GameHUD.SkillSlot_3.Setup(Skill.GetSkill(Skill.SkillTypes.MANA_DRAIN));
			GameManager.Instance.GameHUD.SkillSlot_4.Setup(Skill.GetSkill(Skill.SkillTypes.HEAL));
			GameManager.Instance.GameHUD.SkillSlot_5.Setup(Skill.GetSkill(Skill.SkillTypes.HOLY_SHIELD));
		}
		else if (HeroClass == HeroClasses.WARLOCK)
		{
			GameManager.Instance.GameHUD.SkillSlot_1.Setup(Skill.GetSkill(Skill.SkillTypes.CHAOS_BOLT));
			GameManager.Instance.GameHUD.SkillSlot_2.Setup(Skill.GetSkill(Skill.SkillTypes.IMMOLATE));
			GameManager.Instance.GameHUD.SkillSlot_3.Setup(Skill.GetSkill(Skill.SkillTypes.INCINERATE));
			GameManager.Instance.GameHUD.SkillSlot_4.Setup(Skill.GetSkill(Skill.SkillTypes.DRAIN_LIFE));
			GameManager.Instance.GameHUD.SkillSlot_5.Setup(Skill.GetSkill(Skill.SkillTypes.FEAR));
		}
		else if (HeroClass == HeroClasses.SORCERER)
		{
			GameManager.Instance.GameHUD.SkillSlot_1.Setup(Skill.GetSkill(Skill.SkillTypes.MAGIC_MISSILE));
			GameManager.Instance.GameHUD.SkillSlot_2.Setup(Skill.GetSkill(Skill.SkillTypes.ARCANE_BLAST));
			GameManager.Instance.GameHUD.SkillSlot_3.Setup(Skill.GetSkill(Skill.SkillTypes.UNSTABLE_CHARGE));
			GameManager.Instance.GameHUD.SkillSlot_4.Setup(Skill.GetSkill(Skill.SkillTypes.MAGIC_BARRIER));
			GameManager.Instance.GameHUD.SkillSlot_5.Setup(Skill.GetSkill(Skill.SkillTypes.INVISIBILITY));
		}

		// The map is cleared, then slots 1 to 6 are added in order. A type already present is
		// skipped so Dictionary.Add does not throw, which means the lowest-numbered slot holding a
		// skill type wins.
		m_kSkillSlots.Clear();
		if (!m_kSkillSlots.ContainsKey(GameManager.Instance.GameHUD.SkillSlot_1.SkillType))
		{
			m_kSkillSlots.Add(GameManager.Instance.GameHUD.SkillSlot_1.SkillType, GameManager.Instance.GameHUD.SkillSlot_1);
		}
		if (!m_kSkillSlots.ContainsKey(GameManager.Instance.GameHUD.SkillSlot_2.SkillType))
		{
			m_kSkillSlots.Add(GameManager.Instance.GameHUD.SkillSlot_2.SkillType, GameManager.Instance.GameHUD.SkillSlot_2);
		}
		if (!m_kSkillSlots.ContainsKey(GameManager.Instance.GameHUD.SkillSlot_3.SkillType))
		{
			m_kSkillSlots.Add(GameManager.Instance.GameHUD.SkillSlot_3.SkillType, GameManager.Instance.GameHUD.SkillSlot_3);
		}
		if (!m_kSkillSlots.ContainsKey(GameManager.Instance.GameHUD.SkillSlot_4.SkillType))
		{
			m_kSkillSlots.Add(GameManager.Instance.GameHUD.SkillSlot_4.SkillType, GameManager.Instance.GameHUD.SkillSlot_4);
		}
		if (!m_kSkillSlots.ContainsKey(GameManager.Instance.GameHUD.SkillSlot_5.SkillType))
		{
			m_kSkillSlots.Add(GameManager.Instance.GameHUD.SkillSlot_5.SkillType, GameManager.Instance.GameHUD.SkillSlot_5);
		}
		if (!m_kSkillSlots.ContainsKey(GameManager.Instance.GameHUD.SkillSlot_6.SkillType))
		{
			m_kSkillSlots.Add(GameManager.Instance.GameHUD.SkillSlot_6.SkillType, GameManager.Instance.GameHUD.SkillSlot_6);
		}
	}

    /// <summary>
    /// Callback for when a player get Disconnected.
    /// </summary>
    public void PlayerDisconnected()
	{
		// Only the flags and id are reset; the GameObject and visuals stay as they are.
		IsPlaying = false;
		m_bInitialized = false;
		HeroID = -1;
	}
    
	public string GetTeleportFuturePos()
	{
		// A point 8 units ahead of the container's facing, written as "x$y$z" with two decimals
		// and invariant culture so the separator is "." in every locale. For example, at (1,0,2)
		// facing +z the result is "1.00$0.00$10.00".
		Vector3 pos = HeroContainer.position + HeroContainer.forward * 8f;
		return pos.x.ToString("F2", CultureInfo.InvariantCulture) + "$" + pos.y.ToString("F2", CultureInfo.InvariantCulture) + "$" + pos.z.ToString("F2", CultureInfo.InvariantCulture);
	}
	
	public void Teleport(float x, float y, float z)
	{
	}
	
	public void OnBonusCollected(Bonus pBonus)
	{
		// SPEED sets MoveSpeed to 4 locally until the next UpdateStatus overwrites it with the
		// server's speed; POWER and LIFE only play a sound here.
		if (pBonus.BonusType == Bonus.BonusTypes.SPEED)
		{
			GameAudioManager.Instance.PlaySound("rush", false);
			MoveSpeed = 4f;
		}
		else if (pBonus.BonusType == Bonus.BonusTypes.POWER)
		{
			GameAudioManager.Instance.PlaySound("buff_01", false);
		}
		else if (pBonus.BonusType == Bonus.BonusTypes.LIFE)
		{
			GameAudioManager.Instance.PlaySound("heal_impact_02", false);
		}
	}

    public void BlazingSpeedActivated()
    {
		// Turns on the looping effect, then plays a one-shot sound and impact at the current
		// position.
		BlazingSpeedFx.SetActive(true);
		GameAudioManager.Instance.PlaySound("fire_impact_03", false);
		EffectsManager.Instance.AddEffect("FireBlastImpact", transform.position);
    }
	
    public void BlazingSpeedExpired()
    {
    	BlazingSpeedFx.SetActive(false);  
    }

    public void IncinerateActive()
    {
        // Only the local player's HUD reacts; FindSlotOfSkill returns null for a class without the
        // skill, and that case is skipped.
        if (PlayerType == PlayerTypes.Player)
        {
            UISkillSlot slot = GameManager.Instance.GameHUD.FindSlotOfSkill(Skill.SkillTypes.INCINERATE);
            if (null != slot) slot.SkillActivate();
        }
    }

    public void IncinerateExpired()
    {
        if (PlayerType == PlayerTypes.Player)
        {
            UISkillSlot slot = GameManager.Instance.GameHUD.FindSlotOfSkill(Skill.SkillTypes.INCINERATE);
            if (null != slot) slot.SkillActivateExpired();
        }
    }

    public void ThunderboltActive()
    {
        if (PlayerType == PlayerTypes.Player)
        {
            UISkillSlot slot = GameManager.Instance.GameHUD.FindSlotOfSkill(Skill.SkillTypes.THUNDERBOLT);
            if (null != slot) slot.SkillActivate();
        }
    }

    public void ThunderboltExpired()
    {
        if (PlayerType == PlayerTypes.Player)
        {
            UISkillSlot slot = GameManager.Instance.GameHUD.FindSlotOfSkill(Skill.SkillTypes.THUNDERBOLT);
            if (null != slot) slot.SkillActivateExpired();
        }
    }

    public void RejuvenationActive()
    {
    }
	
    public void RejuvenationExpired()
    {
    }
	
	public void AddMagicBarrier()
	{
		// An existing active barrier makes the call return, so repeated hits do not stack
		// barriers. The new barrier is spawned 0.4 units up and parented to the hero so it follows
		// movement.
		if(null != m_pMagicBarrier && m_pMagicBarrier.activeSelf) return;
		UIDebug.Log("++ adding magic barrier on " + name);
		
		m_pMagicBarrier = EffectsManager.Instance.AddEffect("MagicBarrier", transform.position + Vector3.up*0.4f);
		m_pMagicBarrier.transform.parent = transform;
	}
	
	public void RemoveMagicBarrier()
	{
		// The field keeps pointing at the destroyed object. Once destruction completes, Unity's
		// null comparison treats it as null, so a later AddMagicBarrier passes its guard.
		if(null != m_pMagicBarrier && m_pMagicBarrier.activeSelf)
		{
			UIDebug.Log("-- removing magic barrier from " + name);
			Destroy(m_pMagicBarrier.gameObject);
		}
	}
	
	public void AddIceBarrier()
	{
		if(null != m_pIceBarrier && m_pIceBarrier.activeSelf) return;
		UIDebug.Log("++ adding ICE barrier on " + name);
		
		m_pIceBarrier = EffectsManager.Instance.AddEffect("IceBarrier", transform.position + Vector3.up*0.4f);
		m_pIceBarrier.transform.parent = transform;
	}
	
	public void RemoveIceBarrier()
	{
		// When an active ice barrier ends, it also spawns a FrostNova area effect owned by this
		// hero before the barrier object is destroyed.
		if(null != m_pIceBarrier && m_pIceBarrier.activeSelf)
		{
			GameAudioManager.Instance.PlaySound("frost_nova", false);
			GameObject kImpactEffect = EffectsManager.Instance.AddEffect("FrostNova", transform.position);
			
			SpellAOE pAOE = kImpactEffect.GetComponent<SpellAOE>();
			pAOE.Init(Skill.SkillTypes.FROST_NOVA, this, true);
				
			UIDebug.Log("-- removing ICE barrier from " + name);
			Destroy(m_pIceBarrier.gameObject);
		}
	}
	
	public void AddHolyShield()
	{
		if(null != m_pHolyShield && m_pHolyShield.activeSelf) return;
		UIDebug.Log("++ adding HOLY SHIELD on " + name);
		
		m_pHolyShield = EffectsManager.Instance.AddEffect("HolyShield", transform.position);
		m_pHolyShield.transform.parent = transform;
	}
	
	public void RemoveHolyShield()
	{
		if(null != m_pHolyShield && m_pHolyShield.activeSelf)
		{
			UIDebug.Log("-- removing HOLY SHIELD from " + name);
			Destroy(m_pHolyShield.gameObject);
		}
	}
	
	/// <summary>
	/// Updates the mp.
	/// </summary>
	/// <param name="iRemaining">I remaining.</param>
	public void UpdateMp(int iRemaining)
	{
		// Stores the value the server reports rather than adding to it, then refreshes the bars.
		m_iMp = iRemaining;
		UpdateBars();
	}
	
	/// <summary>
	/// Sets the controlling hero's target
	/// </summary>
	/// <param name="pTargetHero">P target hero.</param>
	public void SetTarget(Hero pTargetHero)
	{
		// A null target is logged but still stored, so passing null clears the current target.
		if(null == pTargetHero)
		{
			UnityEngine.Debug.Log("SetTarget " + pTargetHero);
		}
		
		m_pTarget = pTargetHero;
	}
	
	public Hero GetTarget()
	{
		return m_pTarget;
	}

	/// <summary>
	/// Deals damage to the hero, decreasing it's hp value.
	/// </summary>
	/// <param name="iAmount">I amount.</param>
	public void Damage(int iAmount, bool bCritical)
	{
		// Zero or negative amounts are ignored. HP is floored at 0, but Die is not called here;
		// death follows when UpdateStatus reports zero HP. Example: 300 HP and a 350 hit leave 0.
		if(iAmount <= 0) return;

		m_iHp -= iAmount;

		GameAudioManager.Instance.PlaySoundRangeMinMax("suffer_", 6, 0.45f);
		  
		if(m_iHp <= 0)
		{
			m_iHp = 0;
		}
		
		// Camera shake strength depends on who is hit: 0.12 for a critical hit on the local
		// player, 0.09 for a normal hit on it, and 0.055 for any other hero.
		if(PlayerType == PlayerTypes.Player)
		{
			if (bCritical)
			{
				CameraManager.Instance.StartShake(CameraManager.ShakeTypes.Random, 0.12f, 0.1f, 0.1f, 0.1f, true, true);
			}
			else
			{
				CameraManager.Instance.StartShake(CameraManager.ShakeTypes.Random, 0.09f, 0.1f, 0.1f, 0.1f, true, true);
			}
			GameManager.Instance.GameHUD.ShowDamageEffect();
		}
		else
		{
			CameraManager.Instance.StartShake(CameraManager.ShakeTypes.Random, 0.055f, 0.1f, 0.1f, 0.1f, true, true);
		}
		
		ShowDamage(iAmount, bCritical);
		
		// Rewinding before Play restarts the bar flash from its first frame on every hit, even if
		// the previous flash is still running.
		Animation pHpAnim = HeroBar.Bars.GetComponent<Animation>();
		pHpAnim.Rewind();
		pHpAnim.Play();
		
		UpdateBars();
	}
	
	/// <summary>
	/// Restores the hero's HP
	/// </summary>
	/// <param name="iAmount">I amount.</param>
	public void RestoreHp(int iAmount)
	{
		// The text shows the requested amount, not the gain after clamping: at 900/1000 HP a 200
		// heal shows "+200" and HP ends at 1000.
		ShowHealing(iAmount);
		
		m_iHp += iAmount;
		if(m_iHp > m_iHpMax)
		{
			m_iHp = m_iHpMax;
		}
		
		UpdateBars();
	}

	/// <summary>
	/// Updates the casting status.
	/// </summary>
	private void UpdateCasting()
	{
		// With no cast running, the bar is emptied and hidden. While the bar object is hidden
		// nothing advances, so a locally started cast shows progress only after StartCast opens
		// the bar.
		if(!IsCasting)
		{
			HeroBar.CastBar.fillAmount = 0;
			HeroBar.CastBarObj.SetActive(false);
			return;
		}
		
		if(!HeroBar.CastBarObj.activeSelf) return;
		
		// A cast is dropped as soon as MP falls below the skill's mana cost, for example after a
		// mana drain.
		if(null != m_pCastSkill && Mp < m_pCastSkill.SkillManaCost)
		{
			StopCasting();
			HeroBar.CastBar.fillAmount = 0;
			HeroBar.CastBarObj.SetActive(false);
			return;
		}

		// The fill is the elapsed time clamped to the cast length, divided by that length: a
		// 2-second cast 0.5 seconds in fills 0.25 and stays at 1 once reached.
		float kElapsedTime = Time.time - m_fStartCastTime;
		kElapsedTime = Mathf.Clamp(kElapsedTime, 0, m_fCastToReachValue);
		
		HeroBar.CastBar.fillAmount = kElapsedTime/m_fCastToReachValue;
		
		if(null != m_pTarget)
		{
			Quaternion pNewRotation = HeroContainer.rotation;
			// Negating (container - target) gives the direction from the hero to its target.
			Vector3 pDir = (HeroContainer.position - m_pTarget.transform.position)* -1;
			
			if(pDir.magnitude > 0)
			{
				pNewRotation = Quaternion.LookRotation(pDir);
				// Keeps the current x and z components and takes only y and w from the look
				// rotation, which drops the tilt when the container is upright. The Lerp at 8 ×
				// deltaTime then turns the hero gradually toward the target.
				pNewRotation = new Quaternion(HeroContainer.rotation.x, pNewRotation.y , HeroContainer.rotation.z, pNewRotation.w);
			}
			
			HeroContainer.rotation = Quaternion.Lerp(HeroContainer.rotation, pNewRotation, Time.deltaTime*8.0f);
		}
	}
	
	/// <summary>
	/// Determines if the hero can cast.
	/// </summary>
	/// <returns><c>true</c> if this instance can cast click the specified bWhileInCC; otherwise, <c>false</c>.</returns>
	/// <param name="bWhileInCC">If set to <c>true</c> b while in CC.</param>
	public bool CanCastClick(bool bWhileInCC = false)
	{
		// Unlike CanCast, this ignores whether a cast is already running, and bWhileInCC alone
		// decides whether frozen, stunned, polymorph and fear block the cast. Silence and an MP of
		// zero or less block it in every case.
		if(IsDead()) return false;
		
		if(!bWhileInCC)
		{
			if(frozen) return false;
			if(stunned) return false;
			if(polymorph) return false;
			if(feared) return false;
		}
		
		if(silenced) return false;
		
		if(m_iMp <= 0) return false;
		
		return true;
	}
	
	/// <summary>
	/// Determines if the hero can cast.
	/// </summary>
	/// <returns><c>true</c> if this instance can cast the specified bWhileInCC; otherwise, <c>false</c>.</returns>
	/// <param name="bWhileInCC">If set to <c>true</c> b while in CC.</param>
	private bool CanCast(bool bWhileInCC, bool bWhileInFearOrPoly)
	{
		// bWhileInCC skips all four crowd-control checks, while bWhileInFearOrPoly relaxes only
		// polymorph and fear. Example: stunned with (false, true) returns false, and feared with
		// (false, true) returns true.
		if(IsDead()) return false;
		if(IsCasting) return false;
		
		if(!bWhileInCC)
		{
			if(frozen) return false;
			if(stunned) return false;
			if(!bWhileInFearOrPoly)
			{
				if(polymorph) return false;
				if(feared) return false;
			}
		}
		
		if(silenced) return false;
		
		if(m_iMp <= 0) return false;

		return true;
	}
	
	/// <summary>
	/// Handles the Player cast click.
	/// </summary>
	/// <returns><c>true</c>, if start cast click was playered, <c>false</c> otherwise.</returns>
	/// <param name="eCastSkill">E cast skill.</param>
	/// <param name="pTarget">P target.</param>
	public bool PlayerStartCastClick(Skill.SkillTypes eCastSkill, Hero pTarget)
	{
		// Checks run in order: target, CanCast, then local player. The local cast timer starts and
		// movement stops before the server confirms anything.
		if(pTarget == null)
		{
			UIDebug.Log("target is null");
			return false;
		}
		
		if(!CanCast(false, false))
		{
			return false;
		}
		
		if(PlayerType != PlayerTypes.Player)
		{
			return false;
		}
		
		// Start Locally Cast
		m_fStartCastTime = Time.time;
		StopMoving();
		
		Skill pSkill = Skill.GetSkill(eCastSkill);
		
		// The cast position is sent as "x$y$z" with two decimals in invariant culture, which
		// matches the parsing in CastSkill.
		string fireballPos = 	gameObject.transform.position.x.ToString("F2", CultureInfo.InvariantCulture) + "$" + 
			gameObject.transform.position.y.ToString("F2", CultureInfo.InvariantCulture) + "$" + 
				gameObject.transform.position.z.ToString("F2", CultureInfo.InvariantCulture);
		
		// "0" means no direction; CastSkill ignores direction strings of one character or less.
		// For DirectionalRadial skills, the vector points from the aimed skillshot position toward
		// the hero.
		string fireballDir = "0";
		if(pSkill.SkillshotType == Skill.SkillShotTypes.DirectionalRadial)
		{
			Vector3 dir = (gameObject.transform.position - GameManager.Instance.GetSkillShotPosition()).normalized;
			fireballDir = dir.x.ToString("F2", CultureInfo.InvariantCulture) + "$" + 
				dir.y.ToString("F2", CultureInfo.InvariantCulture) + "$" + 
					dir.z.ToString("F2", CultureInfo.InvariantCulture);
		}
		
		// Send To Server
		GameManager.Instance.SendStartCast(eCastSkill, pTarget, false, fireballPos, fireballDir);
		
		return true;
	}
	
	/// <summary>
	/// Handles the Player Start cast click, for Instant spells only.
	/// </summary>
	/// <returns><c>true</c>, if start cast click playered, <c>false</c> otherwise.</returns>
	/// <param name="eInstantSkill">E instant skill.</param>
	/// <param name="pTarget">P target.</param>
	public bool PlayerStartCastClick_Instant(Skill.SkillTypes eInstantSkill, Hero pTarget, bool bSkipTarget)
	{
		// With bSkipTarget a null target is accepted. The cast timer is cleared before the checks,
		// so any running local cast is ended even if the skill is then rejected.
		if(!bSkipTarget && pTarget == null)
		{
			UIDebug.Log("target is null");
			return false;
		}
		m_fStartCastTime = -1;
		
		UnityEngine.Debug.Log("PlayerStartCastClick_Instant");
		
		// Check if it have not mana or other control disabilities like stun, polymorph etc...
		Skill kSkill = Skill.GetSkill(eInstantSkill);
		// Uses the skill's own crowd-control flags, so some instant skills can be used while
		// stunned, frozen, feared or polymorphed.
		if(!CanCast(kSkill.CastableInCC, kSkill.CastableInCC_PolyAndFear))
		{
			UIDebug.LogError("NON POSSO CASTARE!");
			return false;
		}
		
		if(PlayerType != PlayerTypes.Player)
		{
			return false;
		}
		
		string fireballPos = 	gameObject.transform.position.x.ToString("F2", CultureInfo.InvariantCulture) + "$" + 
			gameObject.transform.position.y.ToString("F2", CultureInfo.InvariantCulture) + "$" + 
				gameObject.transform.position.z.ToString("F2", CultureInfo.InvariantCulture);
		
		string fireballDir = "0";
		if(kSkill.SkillshotType == Skill.SkillShotTypes.DirectionalRadial)
		{
			Vector3 dir = (gameObject.transform.position - GameManager.Instance.GetSkillShotPosition()).normalized;
			fireballDir = dir.x.ToString("F2", CultureInfo.InvariantCulture) + "$" + 
				dir.y.ToString("F2", CultureInfo.InvariantCulture) + "$" + 
					dir.z.ToString("F2", CultureInfo.InvariantCulture);
		}
		
		// Circle skillshots replace the hero position with the aimed ground position, so the area
		// appears where the player aimed.
		if(kSkill.SkillshotType == Skill.SkillShotTypes.Circle)
		{
			Vector3 pSkillShotPos = GameManager.Instance.GetSkillShotPosition();
			fireballPos =  pSkillShotPos.x.ToString("F2", CultureInfo.InvariantCulture) + "$" +  pSkillShotPos.y.ToString("F2", CultureInfo.InvariantCulture) + "$" + pSkillShotPos.z.ToString("F2", CultureInfo.InvariantCulture);
		}
		
		// Send To Server
		GameManager.Instance.SendStartCast(eInstantSkill, pTarget, !bSkipTarget, fireballPos, fireballDir);
		
		// The cast-end animation plays at once, using the stored m_pTarget rather than the pTarget
		// argument.
		PlayCastEnd(Skill.GetSkill(eInstantSkill).RotatesTowardsTargetImmediately, m_pTarget);
		
		return true;
	}
	
	/// <summary>
	/// Plays the cast end animation for Enemy.
	/// </summary>
	/// <param name="eSkill">E skill.</param>
	/// <param name="pTarget">P target.</param>
	public void PlayCastEndEnemy(Skill.SkillTypes eSkill, Hero pTarget)
	{
		PlayCastEnd(Skill.GetSkill(eSkill).RotatesTowardsTargetImmediately, pTarget);
	}
	
    /// <summary>
    /// Play the cast end animation.
    /// </summary>
    /// <param name="bRotateInstant">true if we need to rotate instantly towards the Target.</param>
    /// <param name="pTarget">The Target who will be looked at.</param>
    public void PlayCastEnd(bool bRotateInstant, Hero pTarget)
    {
		UnityEngine.Debug.Log("PlayCastEnd >>>>> bRotateInstant == "+bRotateInstant);
		
		// Layer 1 plays from normalized time 0. The running variant is used while moving unless
		// the skill turns the hero immediately; turning immediately also stops movement, and with
		// a null target only the animation plays.
		if(moving && !bRotateInstant)
		{
			Anim.Play("CastEnd_Run", 1, 0);
		}
		else
		{
			Anim.Play("CastEnd", 1, 0);
		}
		
		if(bRotateInstant)
		{
			if(null == pTarget) return;
			StopMoving();
			RotateImmediately(pTarget.transform.position);
		}
    }


    /// <summary>
    /// Handles the Message from server callback when a skill hit.
    /// </summary>
    /// <param name="kData">The virtual Message Packet.</param>
    /// <param name="pSkill">The Skill that was hit.</param>
    public void OnSkillHit(MsgPacket kData, Skill pSkill)
	{
		UIDebug.Log("OnSkillHit " + kData.Data);
		UnityEngine.Debug.Log("OnSkillHit " + kData.Data);
		
		// Packet layout: 1 is the source hero id, 2 the target id, 3 the damage, 4 the skill type,
		// and 5 an absorbed or healed amount that also feeds the healing text. Field 7 holds the
		// flag string.
		int from = kData.GetInt(1);
		int target = kData.GetInt(2);
		int damage = kData.GetInt(3);
		Skill.SkillTypes eAttackType = (Skill.SkillTypes)(kData.GetInt(4));
		int absorbeddamage = kData.GetInt(5);
		string strBools = kData.GetField(7);
		UnityEngine.Debug.Log("strBools = " + strBools);
		
		// The flag string needs at least four characters. Index 1 marks a critical hit, index 2
		// absorbed damage, and index 3 IsTufoAbsorbed; a shorter string throws
		// IndexOutOfRangeException.
		bool bConsiderCritical = strBools[0] == '1';
		bool isCritical = strBools[1] == '1';
		bool isDamageAbsorbed = strBools[2] == '1';
		bool IsTufoAbsorbed = strBools[3] == '1';
		
		Hero pHeroFrom =  GameManager.Instance.GetHero(from);
		Hero pHeroTarget = GameManager.Instance.GetHero(target);
		
		// Is alive BEFORE hit
		bool bPreHitAlive = pHeroTarget.Hp > 0;
		bool bPreHitFeared = IsFeared();
		bool bPreHitCC = pHeroTarget.feared || pHeroTarget.rooted || pHeroTarget.frozen || pHeroTarget.stunned;

		// Frozen and most other status effects are applied to this hero, the one receiving the
		// callback, while the achievement checks use the heroes looked up from the packet ids.
		if (eAttackType == Skill.SkillTypes.FREEZE)
		{
			GameAudioManager.Instance.PlaySound("freeze_impact", false);
			SetFrozen(true);

			if(pHeroFrom != null && pHeroFrom.PlayerType == PlayerTypes.Player)
			{
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_chillbrains");
			
				// Each landed freeze by the local player raises the shared counter; it falls again
				// when a frozen enemy thaws in SetFrozen.
				numFrozenEnemiesAtOnceForAchi++;
				if(numFrozenEnemiesAtOnceForAchi >= 2)
				{
					GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_its_cold_outside");
				}
			}
		}
		else if(eAttackType == Skill.SkillTypes.FLASH_OF_LIGHT)
		{
			// On an ally the amount in field 5 is shown as healing; on an enemy only an impact
			// sound plays.
			if(pHeroFrom != null && IsAlliedWith(pHeroFrom, pHeroTarget))
			{
				if(pHeroFrom.PlayerType == PlayerTypes.Player)
				{
					GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_support_healer");
				}
				
				ShowHealing(absorbeddamage);
				GameAudioManager.Instance.PlaySoundRangeMinMax("heal_impact_", 1, 3);
			}
			else
			{
				GameAudioManager.Instance.PlaySound("holy_impact", false);
			}
		}
		else if(eAttackType == Skill.SkillTypes.BOLT_OF_LIGHT)
		{
			if(pHeroFrom != null && IsAlliedWith(pHeroFrom, pHeroTarget))
			{
				if(pHeroFrom.PlayerType == PlayerTypes.Player)
				{
					GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_support_healer");
				}
				
				ShowHealing(absorbeddamage);
				GameAudioManager.Instance.PlaySoundRangeMinMax("heal_impact_", 1, 3);
			}
		}
		else if (eAttackType == Skill.SkillTypes.FLAME_BLAST)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("fire_impact_", 1, 3);
			GameAudioManager.Instance.PlaySoundRangeMinMax("fire_impact_", 4, 5);
			EffectsManager.Instance.AddEffect("FireBlastImpact", transform.position);
            SetStunned(true);
		}
		else if (eAttackType == Skill.SkillTypes.ARCANE_BLAST)
		{
            if (pHeroFrom != null && pHeroFrom.PlayerType == PlayerTypes.Player)
            {
                // Compared with the charge count held before this hit, since the updated count
                // arrives later through UpdateStatus.
                if (pHeroTarget.arcane_charges == 9)
                {
                    GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_blasted");
                }
            }
			GameAudioManager.Instance.PlaySoundRangeMinMax("arcane_impact_", 1, 6);
			EffectsManager.Instance.AddEffect("ArcaneBlast", transform.position);
		}
		else if (eAttackType == Skill.SkillTypes.MAGIC_BARRIER)
		{
			GameAudioManager.Instance.PlaySound("shield_01", false);
			AddMagicBarrier();				
		}
		else if (eAttackType == Skill.SkillTypes.ICE_BARRIER)
		{
			GameAudioManager.Instance.PlaySound("shield_02", false);
			AddIceBarrier();				
		}
		else if (eAttackType == Skill.SkillTypes.HOLY_SHIELD)
		{
			GameAudioManager.Instance.PlaySound("shield_03", false);
			AddHolyShield();				
		}
		else if (eAttackType == Skill.SkillTypes.BLAZING_SPEED)
		{
			BlazingSpeedActivated();
		}
		else if (eAttackType == Skill.SkillTypes.POLYMORPH)
		{
		    if (pHeroFrom != null && pHeroFrom.PlayerType == PlayerTypes.Player)
		    {
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_cute_is_better");
		    }
			SetPolymorph(true);	
		}
		else if (eAttackType == Skill.SkillTypes.ENTANGLING_ROOTS)
		{
			GameAudioManager.Instance.PlaySound("roots", false);
			SetRooted(true);	
		}
		else if (eAttackType == Skill.SkillTypes.FEAR)
		{
			SetFeared(true);	
		}
		else if (eAttackType == Skill.SkillTypes.INVISIBILITY)
		{
			GameAudioManager.Instance.PlaySound("invisibility", false);
			EffectsManager.Instance.AddEffect("Invisibility", transform.position + Vector3.up*0.65f);
			SetInvisible(true);
		}
		else if (eAttackType == Skill.SkillTypes.THUNDERBOLT)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("thunder_impact_", 1, 2);
			EffectsManager.Instance.AddEffect("ThunderboltImpact", this.transform.position);
			// The projectile is a visual that flies from the source hero toward this hero; the
			// damage itself comes from the packet.
			if(pHeroFrom != null)
			{
				GameObject pProj = EffectsManager.Instance.AddEffect("Thunderbolt", pHeroFrom.transform.position + Vector3.up*1.0f);
				Thunderbolt pThunderbolt = pProj.GetComponent<Thunderbolt>();
				pThunderbolt.SetTarget(transform);
			}
		}
		else if (eAttackType == Skill.SkillTypes.TELEPORT)
		{
			GameAudioManager.Instance.PlaySound("teleport", false);
		}
		else if (eAttackType == Skill.SkillTypes.HEAL)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("heal_impact_", 1, 3);
			GameObject pEffect = EffectsManager.Instance.AddEffect("Heal", transform.position + Vector3.down*0.25f);
			pEffect.transform.parent = transform;
			
			ShowHealing(absorbeddamage);
			
			if(pHeroFrom != null && pHeroFrom.PlayerType == PlayerTypes.Player)
			{
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_support_healer");
			}
		}
		else if (eAttackType == Skill.SkillTypes.MANA_DRAIN)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("haunt_", 1, 3);
			GameObject pEffect = EffectsManager.Instance.AddEffect("ManaDrain", transform.position + Vector3.up*0.5f);
			pEffect.transform.parent = transform;
		}
		else if (eAttackType == Skill.SkillTypes.DRAIN_LIFE)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("haunt_", 1, 3);
			GameObject pEffect = EffectsManager.Instance.AddEffect("DrainLife", transform.position + Vector3.up*0.5f);
			pEffect.transform.parent = transform;

			// The drained damage is shown as healing on the source hero.
			if(pHeroFrom != null) pHeroFrom.ShowHealing(damage);
		}
		else if (eAttackType == Skill.SkillTypes.MIND_ROT)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("haunt_", 1, 3);
			GameObject pEffect = EffectsManager.Instance.AddEffect("MindRot", transform.position + Vector3.up*0.5f);
			pEffect.transform.parent = transform;
		}
		else if (eAttackType == Skill.SkillTypes.IMMOLATE)
		{
			GameAudioManager.Instance.PlaySound("immolate", false);
			GameObject pEffect = EffectsManager.Instance.AddEffect("Immolate", transform.position + Vector3.up*0.5f);
			pEffect.transform.parent = transform;
		}
		else if (eAttackType == Skill.SkillTypes.INCINERATE)
		{
			GameAudioManager.Instance.PlaySound("fire_cast", false);
			if(pHeroFrom != null)
			{
				GameObject pProj = EffectsManager.Instance.AddEffect("Incinerate", pHeroFrom.transform.position + Vector3.up*1.0f);
				Incinerate pCh = pProj.GetComponent<Incinerate>();
				
				pCh.SetTarget(this.transform);
			}
		}
		else if (eAttackType == Skill.SkillTypes.SILENCE)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("silence_", 1, 2);
		}
		
		// Comes out of poly on damage, or hp change less than zero.
		if(damage > 0)
		{
			SetPolymorph(false);
		}

		// Play Feedback in Hud
		if(damage > 0)
		{
            if (pHeroFrom != null && pHeroFrom.PlayerType == PlayerTypes.Player)
            {
                 // A single hit above 400 damage by the local player reports an achievement.
                 if (damage > 400)
                {
                    GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_wrecking_ball");
                }
            }
			
			Damage(damage, isCritical);
		}
		
		// Check Skill Achievements
		
		if(bPreHitAlive && pHeroTarget.IsDead())
		{
			if (pHeroFrom != null && pHeroFrom.PlayerType == PlayerTypes.Player)
			{
				// Kills
				pHeroFrom.kills++; 
				if(pHeroFrom.kills >= 2 && pHeroFrom.deaths <= 0)
				{
					GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_killing_spree");
				}
		
				// First blood
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_first_blood");
				
				// FireHit
				if(pSkill.SkillElement == Skill.SkillElements.Fire)
				{
					GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_fire_and_brimstone");
				}
				
				// Scary hit!
				if(bPreHitFeared)
				{
					GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_fearsome");
				}
				
				// Shock Hit
				if(eAttackType == Skill.SkillTypes.THUNDERBOLT)
				{
					GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_shocking");
				}
				
				// Dead with Status
				if(bPreHitCC)
				{
					GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_no_escape");
				}
			}
		}
		
		// Absorbed AFTER received the damage.		
		if(absorbeddamage < 0 && !IsTufoAbsorbed && isDamageAbsorbed)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("absorb_", 1, 3);
			EffectsManager.Instance.AddEffect("AbsorbText", transform.position);
		}
	}

	public int GetKills()
	{
		return kills;
	}
	
	public int GetDeaths()
	{
		return deaths;
	}
	
	/// <summary>
	/// Clears both counters without touching HP or any other state.
	/// </summary>
	public void ResetKillsAndDeaths()
	{
		kills = 0;
		deaths = 0;
	}
	
	/// <summary>
	/// Casts the skill.
	/// </summary>
	/// <param name="eSkill">E skill.</param>
	/// <param name="pTarget">P target.</param>
	public void CastSkill(Skill.SkillTypes eSkill, Hero pTarget, bool bRequireTarget, string skill_pos, string skill_dir)
	{
		// skill_pos must be "x$y$z" parsed with invariant culture; null keeps the hero's position,
		// and fewer than three parts throws.
		Vector3 castPos = transform.position;
		if(skill_pos != null)
		{
			string[] pos = skill_pos.Split('$');
			
			float x = float.Parse(pos[0], CultureInfo.InvariantCulture);
			float y = float.Parse(pos[1], CultureInfo.InvariantCulture);
			float z = float.Parse(pos[2], CultureInfo.InvariantCulture);
			
			castPos = new Vector3(x,y,z);
		}
		
		// castDir defaults to the hero's position rather than a direction when skill_dir is null
		// or "0"; only BOLT_OF_LIGHT passes castDir on to its projectile.
		Vector3 castDir = transform.position;
		if(skill_dir != null && skill_dir.Length > 1)
		{
			string[] dir = skill_dir.Split('$');
			
			float x = float.Parse(dir[0], CultureInfo.InvariantCulture);
			float y = float.Parse(dir[1], CultureInfo.InvariantCulture);
			float z = float.Parse(dir[2], CultureInfo.InvariantCulture);
			
			castDir = new Vector3(x,y,z);
			
			UnityEngine.Debug.Log("SKILL DIR = "+castDir);
		}
		
		// When a target is required, a missing or dead target returns early, so no effect, sound
		// or cast-end animation plays.
		if(bRequireTarget)
		{
			if (null == pTarget)
			{
				UIDebug.Log("no target ");
				return;
			}
			
			if(pTarget.IsDead())
			{
				UIDebug.Log("target is dead ");
				return;
			}
			
			UIDebug.Log(PlayerType + " cast " + eSkill + " aginst " + pTarget.name + " pos " + castPos);
			SetTarget(pTarget);
		}
		
		if(eSkill == Skill.SkillTypes.FIREBOLT)
		{
			GameAudioManager.Instance.PlaySound("fire_cast", false);
			
			GameObject pProj = EffectsManager.Instance.AddEffect("Firebolt", castPos + Vector3.up*1.0f);
			SpellProjectile pFire = pProj.GetComponent<SpellProjectile>();
			pFire.Init(eSkill, pTarget, this, Vector3.zero);
			// Starts the one-second window in which a chat from the local player reports an
			// achievement.
			if(PlayerType == PlayerTypes.Player)
			{
				castingFireBoltForAchiTimer = Time.time;
			}
		}
		else if(eSkill == Skill.SkillTypes.FROSTBOLT)
		{
			GameAudioManager.Instance.PlaySound("frost_cast", false);
			
			GameObject pProj = EffectsManager.Instance.AddEffect("Frostbolt", castPos + Vector3.up*1.0f);
			SpellProjectile pFire = pProj.GetComponent<SpellProjectile>();
			pFire.Init(eSkill, pTarget, this, Vector3.zero);
		}
		else if(eSkill == Skill.SkillTypes.ICE_LANCE)
		{
			GameAudioManager.Instance.PlaySound("frost_cast", false);
			
			GameObject pProj = EffectsManager.Instance.AddEffect("IceLance", castPos + Vector3.up*1.0f);
			SpellProjectile pFire = pProj.GetComponent<SpellProjectile>();
			pFire.Init(eSkill, pTarget, this, Vector3.zero);
		}
		else if(eSkill == Skill.SkillTypes.FROST_NOVA)
		{
			GameAudioManager.Instance.PlaySound("frost_nova", false);
			
			GameObject pProj = EffectsManager.Instance.AddEffect("FrostNova", castPos);
			SpellAOE pAOE = pProj.GetComponent<SpellAOE>();
			pAOE.Init(eSkill, this, false);
		}
		else if(eSkill == Skill.SkillTypes.RING_OF_FROST)
		{
			GameAudioManager.Instance.PlaySound("frost_cast", false);
			
			GameObject pProj = EffectsManager.Instance.AddEffect("RingOfFrost", castPos);
			SpellAOE pAOE = pProj.GetComponent<SpellAOE>();
			// Spawns a permanent area. Its EnemyFire child is shown only when the caster is an
			// Enemy, so the local player sees hostile rings marked differently.
			pAOE.InitPermanent(1, eSkill, this, true);
			pAOE.transform.Find("anim/EnemyFire").gameObject.SetActive(PlayerType == PlayerTypes.Enemy);
		}
        else if (eSkill == Skill.SkillTypes.UNSTABLE_CHARGE)
        {
            GameAudioManager.Instance.PlaySound("unstable_charge", false);
            GameAudioManager.Instance.PlaySoundRangeMinMax("arcane_impact_", 1, 6);

            GameObject pProj = EffectsManager.Instance.AddEffect("UnstableCharge", castPos);
            SpellAOE pAOE = pProj.GetComponent<SpellAOE>();
            pAOE.Init(eSkill, this, false);
        }
		else if(eSkill == Skill.SkillTypes.POLYMORPH)
		{
			GameAudioManager.Instance.PlaySound("poly_sheep", false);
			
			// Only the client whose own hero cast the spell reports the hit to the server, so each
			// hit is sent once and not by every client.
			if(PlayerType == PlayerTypes.Player)
			{
				GameManager.Instance.SendSkillHit(Skill.SkillTypes.POLYMORPH, m_pTarget);
			}
		}
		else if(eSkill == Skill.SkillTypes.FEAR)
		{   
			GameAudioManager.Instance.PlaySound("fear", false);
			
			if(PlayerType == PlayerTypes.Player)
			{
				GameManager.Instance.SendSkillHit(Skill.SkillTypes.FEAR, m_pTarget);
			}
		}
		else if(eSkill == Skill.SkillTypes.FLASH_OF_LIGHT)
		{
			if(PlayerType == PlayerTypes.Player)
			{
				GameManager.Instance.SendSkillHit(Skill.SkillTypes.FLASH_OF_LIGHT, m_pTarget);
			}
			
			EffectsManager.Instance.AddEffect("FlashOfLight", m_pTarget.transform.position);
		}
		else if(eSkill == Skill.SkillTypes.BOLT_OF_LIGHT)
		{
			GameAudioManager.Instance.PlaySound("holy_cast", false);
			
			GameObject pProj = EffectsManager.Instance.AddEffect("BoltOfLight", castPos + Vector3.up*1.0f);
			SpellProjectile pFire = pProj.GetComponent<SpellProjectile>();
			pFire.Init(eSkill, pTarget, this, castDir);
		}
		else if(eSkill == Skill.SkillTypes.SHADOWBOLT)
		{
			GameAudioManager.Instance.PlaySound("shadow_cast", false);
			GameObject pProj = EffectsManager.Instance.AddEffect("Shadowbolt", castPos + Vector3.up*1.0f);
			SpellProjectile pFire = pProj.GetComponent<SpellProjectile>();
			pFire.Init(eSkill, pTarget, this, Vector3.zero);
		}
        else if (eSkill == Skill.SkillTypes.CHAOS_BOLT)
        {
            GameAudioManager.Instance.PlaySound("shadow_cast", false);
            GameObject pProj = EffectsManager.Instance.AddEffect("ChaosBolt", castPos + Vector3.up * 1.0f);
            SpellProjectile pFire = pProj.GetComponent<SpellProjectile>();
            pFire.Init(eSkill, pTarget, this, Vector3.zero);
        }
		else if (eSkill == Skill.SkillTypes.INCINERATE)
		{
			GameAudioManager.Instance.PlaySound("fire_cast", false);
		}
		else if (eSkill == Skill.SkillTypes.IMMOLATE)
		{
			GameAudioManager.Instance.PlaySound("fire_cast", false);	
		}
		else if (eSkill == Skill.SkillTypes.MAGIC_MISSILE)
		{
			GameAudioManager.Instance.PlaySound("shadow_cast", false);
			
			// Two identical missiles are spawned at the same point toward the same target.
			GameObject pProj = EffectsManager.Instance.AddEffect("MagicMissile", castPos + Vector3.up*1.0f);
			SpellProjectile pMagicMissile1 = pProj.GetComponent<SpellProjectile>();
			pMagicMissile1.Init(eSkill, pTarget, this, Vector3.zero);
			
			
			pProj = EffectsManager.Instance.AddEffect("MagicMissile", castPos + Vector3.up*1.0f);
			SpellProjectile pMagicMissile2 = pProj.GetComponent<SpellProjectile>();
			pMagicMissile2.Init(eSkill, pTarget, this, Vector3.zero);
		}
		else if(eSkill == Skill.SkillTypes.TOTEM)
		{
			// Spawns a FrostNova area, initialized as FROST_NOVA, at the cast position.
			GameAudioManager.Instance.PlaySound("frost_nova", false);
			
			GameObject pProj = EffectsManager.Instance.AddEffect("FrostNova", castPos);
			SpellAOE pAOE = pProj.GetComponent<SpellAOE>();
			pAOE.Init(Skill.SkillTypes.FROST_NOVA, this, false);
		}
		
		// Every call that passes the target checks ends here, including skills with no branch
		// above, so the cast-end animation still plays for them.
		PlayCastEnd(Skill.GetSkill(eSkill).RotatesTowardsTargetImmediately, m_pTarget);
	}
	
	private Skill m_pCastSkill;
	
	/// <summary>
	/// Start the casting of a skill
	/// </summary>
	/// <param name="eSkill">E skill.</param>
	/// <param name="pTarget">P target.</param>
	/// <param name="fCastTime">F cast time.</param>
	public void StartCast(Skill.SkillTypes eSkill, Hero pTarget, float fCastTime)
	{
		// For SPLIT screen (new menu, first blocks all inpt until a click)
		if(PlayerType == PlayerTypes.Player)
		{
			GameManager.WaitForMouseDown = true;
		}
		
		// Only Cast and CastNoEndCast start a timed cast; any other cast type just logs an error.
		// pTarget must not be null, because its name is logged.
		casting_end = false;
		m_pCastSkill = Skill.GetSkill(eSkill);
		
		StopMoving();
		SetTarget(pTarget);
		
		if(m_pCastSkill.SkillCastType == Skill.SkillCastTypes.Cast || m_pCastSkill.SkillCastType == Skill.SkillCastTypes.CastNoEndCast)
		{
			// fCastTime is in seconds, since UpdateCasting compares it with the difference of
			// Time.time values.
			m_fStartCastTime = Time.time;
			m_fCastToReachValue = fCastTime;
			
			if(m_pCastSkill.SkillElement != Skill.SkillElements.None)
			{
				// Each element effect is turned on only when the sound container or particle
				// anchor has a child with the element's name.
				if(CastLoopSounds.Find(m_pCastSkill.SkillElement.ToString()) != null)
				{
					GameUtils.ActivateChild(CastLoopSounds, m_pCastSkill.SkillElement.ToString());
				}
				
				if(CastParticlesR.Find(m_pCastSkill.SkillElement.ToString()) != null)
				{
					GameUtils.ActivateChild(CastParticlesR, m_pCastSkill.SkillElement.ToString());
				}
				
				if(CastParticlesL.Find(m_pCastSkill.SkillElement.ToString()) != null)
				{
					GameUtils.ActivateChild(CastParticlesL, m_pCastSkill.SkillElement.ToString());
				}
			}

			// Opening the bar is what lets UpdateCasting advance the fill on later frames.
			HeroBar.CastBarObj.SetActive(true);
			HeroBar.CastBar.fillAmount = 0;
			Anim.SetBool("casting", true);
			UIDebug.Log("StartCast " + eSkill + " against " + pTarget.name + " fCastTime " + fCastTime);
			UnityEngine.Debug.Log("StartCast " + eSkill + " against " + pTarget.name + " fCastTime " + fCastTime);
		}
		else
		{
			UIDebug.Log("Error ! skill should be cast " + eSkill);
		}
	}
	
	public void Chat(int iChatID)
	{
		// Example: a chat at t=10 is accepted, one at t=11.5 is ignored, and one at t=12.1 is
		// accepted.
		if(Time.time - chatTimer < 2.0f)
		{
			return;
		}
		chatTimer = Time.time;
		
		// The balloon is spawned above and to the left of the hero and parented to it so it
		// follows movement.
		GameObject pChatBaloonsUI = EffectsManager.Instance.AddEffect("ChatBaloon",
		transform.position + Vector3.up*2.9f + Vector3.left*1.1f);
		
		pChatBaloonsUI.transform.parent = transform;
		
		Transform pChatContainer = pChatBaloonsUI.transform.Find("ChatBaloons");
		// Every balloon is hidden, then the one named "ChatBaloon_" plus the id is shown; an id
		// with no matching child makes Find return null.
		for(int i = 0; i < pChatContainer.childCount; i++)
		{
			pChatContainer.GetChild(i).gameObject.SetActive(false);
		}
		
		pChatContainer.Find("ChatBaloon_" + iChatID).gameObject.SetActive(true);
		
		// Only the local player sends the chat to the server and reports chat achievements; remote
		// heroes only show the balloon.
		if(PlayerType == PlayerTypes.Player)
		{
			if(castingFireBoltForAchiTimer > 0)
			{
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_terrific");
			}
			
			GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_lolwut");
			
			if(Grave.activeSelf)
			{
				GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_the_talking_dead");
			}

			GameManager.Instance.SendChat(HeroID, iChatID);
		}
		
		// The class chain below is nested under this condition, so laugh sounds play only for chat
		// id 1, and the warlock uses its own sound set.
		if(iChatID == 1)
		if(HeroClass == Hero.HeroClasses.WIZARD)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("laugh_", 1, 2);
		}
		else if(HeroClass == Hero.HeroClasses.SHAMAN)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("laugh_", 1, 2);
		}
		else if(HeroClass == Hero.HeroClasses.PRIEST)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("laugh_", 1, 2);
		}
		else if(HeroClass == Hero.HeroClasses.WARLOCK)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("warlock_laugh_", 1, 3);
		}
		else if(HeroClass == Hero.HeroClasses.SORCERER)
		{
			GameAudioManager.Instance.PlaySoundRangeMinMax("laugh_", 1, 2);
		}
		
		// The HUD chat group is closed on every accepted chat, including chats from remote heroes.
		GameManager.Instance.GameHUD.ChatsGroup.SetActive(false);
	}
	
	/// <summary>
	/// Sets the start position.
	/// </summary>
	/// <param name="iPos">I position.</param>
	/// <param name="kPos">K position.</param>
	public void SetStartPosition(int iPos, Vector3 kPos)
	{
		// The destination is moved to the same point so UpdateMovement does not walk back, and
		// StopMoving also pins the height to STATIC_Y.
		StartPositionID = iPos;
		transform.position = kPos;
		
		m_kDestination = kPos;
		StopMoving();
	}
	
	/// <summary>
	/// Determines if the hero cast bar is active.
	/// </summary>
	/// <returns><c>true</c> if this instance is cast bar active; otherwise, <c>false</c>.</returns>
	public bool IsCastBarActive()
	{
		return HeroBar.CastBarObj.activeInHierarchy;
	}
	
	public void Revive()
	{
		// The animator is re-enabled because freezing turns it off. The HUD status icons are
		// cleared whichever hero revives.
		Anim.enabled = true;
		
		pointsCounted = false;
		
		GameUtils.DeactivateChildren(GameManager.Instance.GameHUD.statusEffects);
		
		HeroBar.CastBar.fillAmount = 0;
		HeroBar.CastBarObj.SetActive(false);

		GameUtils.DeactivateChildren(CastParticlesL);
		GameUtils.DeactivateChildren(CastParticlesR);
		GameUtils.DeactivateChildren(CastLoopSounds);
		
		// time to give controls to the player
		if(PlayerType == PlayerTypes.Player)
		{
			// The local player's input is blocked for 0.6 seconds, and its movement, global
			// cooldown and HUD cooldowns are reset.
			GameManager.Instance.AvoidInputFor(0.6f);
			
			m_kDestination = transform.position;
			StopMoving();
			UISkillSlot.HideGlobalCd();
			GameManager.Instance.GameHUD.ResetCooldowns();
		}
		
		AoeRange.SetActive(false);

		HideOutline();
		
		SheepAnim.Play("Idle");
		Anim.SetBool("casting", false);
		
		m_fStartCastTime = -1;
		
		
		// Each status is turned off through its setter, so indicators hide and the thaw and
		// roots-end sounds play only when those effects were showing.
		SetStunned(false);
		SetFrozen(false);
		SetSilenced(false);
		SetPolymorph(false);
		SetRooted(false);
		SetFeared(false);
		SetInvisible(false);
		
		arcane_charges = 0;
		ShowArcaneCharges();

		TargetedFeedback.SetActive(false);
		Grave.SetActive(false);
		HeroContainer.gameObject.SetActive(true);
		
		HeroBar.Bars.SetActive(true);
		HeroBar.Bars.GetComponent<Animation>().Rewind();
		// The HP bar flash overlay is reset to fully transparent.
		HeroBar.Bars.transform.Find("HpBar/bar/hpbar_efc").GetComponent<ImageColor>().ImgColor = new Color(0, 0, 0, 0);
		
		// HP is refilled to the last known maximum; if that maximum is still 0, the hero counts as
		// dead.
		m_iHp = m_iHpMax;
		
		UpdateBars();
		
		if(PlayerType != PlayerTypes.Player)
		{
			if(null != m_pMyRadar)
			{
				m_pMyRadar.gameObject.SetActive(true);
			}
		}
		
		RefreshKeybinds();
		
		HeroBar.Init(this);

		// GetRandomOpponent may give null, and then the current facing is kept.
		Hero enemy = GameManager.Instance.GetRandomOpponent();
		if (null != enemy)
			RotateImmediately(enemy.transform.position);
	}
	
	private void UpdateBars()
	{
		// Example: 250/1000 fills 0.25. The MP bar exists only on the local HUD, so other heroes
		// skip it.
		if(m_iHpMax > 0)
		{
			HeroBar.HpBar.fillAmount = (float)m_iHp / (float)m_iHpMax;
		}
		
		if (PlayerType == PlayerTypes.Player)
		{
			GameManager.Instance.GameHUD.UpdateManaBar(m_iMp, m_iMpMax);
		}
	}
	
	/// <summary>
	/// Sets the hero name.
	/// </summary>
	/// <param name="strName">String name.</param>
	public void SetName(string strName)
	{
		// Stores the nickname, then hands the whole hero to the bar to display it.
		Nickname = strName;
		HeroBar.SetName(this);
	}
	
	/// <summary>
	/// Shows the damage text
	/// </summary>
	/// <param name="iDamage">I damage.</param>
	public void ShowDamage(int iDamage, bool bCritical)
	{
		// Critical text rises 0.5 to 0.8 units. Random.Range(0, 3) gives 0, 1 or 2, shifting the
		// text right, left, or leaving it centred.
		GameObject pEffect = null;
		if(bCritical)
		{
			Vector3 pPos = Vector3.up*UnityEngine.Random.Range(0.5f, 0.8f);
			int i = UnityEngine.Random.Range(0, 3);
			if(i == 0)
			{
				pPos += Vector3.right*UnityEngine.Random.Range(0.01f, 0.3f);
			}
			else if(i == 1)
			{
				pPos += Vector3.left*UnityEngine.Random.Range(0.01f, 0.3f);
			}
			
			pEffect = EffectsManager.Instance.AddEffect("CriticalText", transform.position + pPos);
		}
		else
		{
			pEffect = EffectsManager.Instance.AddEffect("DamageText", transform.position  + Vector3.up*0.3f);
		}
		
		// The prefab must contain at least two TextMesh children; both get the same number.
		TextMesh[] texts = pEffect.GetComponentsInChildren<TextMesh>();
		
		texts[0].text = "" + iDamage;
		texts[1].text = "" + iDamage;
	}
	
	/// <summary>
	/// Shows the healing text
	/// </summary>
	/// <param name="iAmount">I amount.</param>
	public void ShowHealing(int iAmount)
	{
		// Shows a "+" prefix, for example 150 becomes "+150", using the same two-TextMesh layout
		// as the damage text.
		GameObject pEffect = EffectsManager.Instance.AddEffect("HealText", transform.position + Vector3.up*0.25f);
		TextMesh[] texts = pEffect.GetComponentsInChildren<TextMesh>();
			
		texts[0].text = "+" + iAmount;
		texts[1].text = "+" + iAmount;
	}
	
	/// <summary>
	/// If hero is dead
	/// </summary>
	/// <returns><c>true</c>, if dead was ised, <c>false</c> otherwise.</returns>
	public bool IsDead()
	{
		// HP of zero or less counts as dead, including before the first status update when HP is
		// still 0.
		return m_iHp <= 0;
	}
	
	/// <summary>
	/// If this hero is respawning.
	/// </summary>
	public void Respawn()
	{
		// A Revive followed by the invisibility puff at the hero's position.
		UIDebug.Log(name + " respawned !");
		Revive();
		
		EffectsManager.Instance.AddEffect("Invisibility", transform.position + Vector3.up*0.65f);
	}
	
	/// <summary>
	/// If this hero just Dead
	/// </summary>
	public void Die()
	{
		// Cast visuals are turned off first. Target UI is hidden when the local player dies or
		// when the dead hero is the local player's target.
		GameUtils.DeactivateChildren(CastParticlesL);
		GameUtils.DeactivateChildren(CastParticlesR);
		GameUtils.DeactivateChildren(CastLoopSounds);
		
		UIDebug.Log(PlayerType + " is dead");
		
		if(PlayerType == PlayerTypes.Player || (PlayerType != PlayerTypes.Player && this == GameManager.Instance.ThePlayer.GetTarget()))
		{
			GameManager.Instance.GameHUD.HideTargetClick();
		}
		
		if(PlayerType == PlayerTypes.Player)
		{	
			GameManager.Instance.ShowRespawnMenu();
		}
		
		// UpdateStatus calls Die again for every zero-HP status, so the grave check plays the
		// sound and adds a death once; for example, three such updates add one death. Other heroes
		// use the volume overload at 0.5.
		if(!Grave.activeSelf)
		{
			if(PlayerType == PlayerTypes.Player)
			{
				GameAudioManager.Instance.PlaySound("death", false);
			}
			else
			{
				GameAudioManager.Instance.PlaySound("death", 0.5f);
			}
			deaths++;
		}
		
		SetStunned(false);
		SetFrozen(false);
		SetSilenced(false);
		SetPolymorph(false);
		SetRooted(false);
		SetFeared(false);
		SetInvisible(false);
		
		// The cast is stopped and HP forced to 0 before the grave replaces the model, so Update
		// skips this hero from now on.
		StopCasting();
		m_iHp = 0;
		
		arcane_charges = 0;
		ShowArcaneCharges();
		
		HeroBar.Bars.SetActive(false);   		
		Grave.SetActive(true);
		HeroContainer.gameObject.SetActive(false);
		
		UpdateBars();
		
		// Reports the death to the HUD with the hero's team once per life, until Revive clears the
		// flag.
		if(!pointsCounted)
		{
			GameManager.Instance.GameHUD.PlayerDied(m_ePlayerTeam);
			pointsCounted = true;
		}
	}
	
	/// <summary>
	/// Updates the status.
	/// </summary>
	/// <param name="iHp">I hp.</param>
	/// <param name="iHpMax">I hp max.</param>
	/// <param name="iMp">I mp.</param>
	/// <param name="fSpeed">F speed.</param>
	/// <param name="strStatusString">String status string.</param>
	public void UpdateStatus(int iHp, int iHpMax, int iMp, float fSpeed, string strStatusString)
	{
		// The server values replace local ones, including MoveSpeed, which overrides any local
		// speed bonus.
		m_iHp = iHp;
		m_iMp = iMp;
		m_iHpMax = iHpMax;
		MoveSpeed = fSpeed;
		
		// The status string needs at least eight digits, in the order frozen, stunned, polymorph,
		// silenced, rooted, feared, invisible, arcane charges. Example: "01000003" means stunned
		// with 3 charges; a non-digit throws FormatException.
		frozen = 		int.Parse(""+strStatusString[0]) > 0;
		stunned =       int.Parse(""+strStatusString[1]) > 0;
		polymorph = 	int.Parse(""+strStatusString[2]) > 0;
		silenced = 		int.Parse(""+strStatusString[3]) > 0;
		rooted =        int.Parse(""+strStatusString[4]) > 0;
		feared =  		int.Parse(""+strStatusString[5]) > 0;
		invisible =		int.Parse(""+strStatusString[6]) > 0;
	    arcane_charges =  int.Parse("" + strStatusString[7]);

        // The local HUD icons are rebuilt from scratch on every update, so an effect the server
        // drops disappears on the next status.
        if (PlayerType == PlayerTypes.Player)
        {
            GameUtils.DeactivateChildren(GameManager.Instance.GameHUD.statusEffects);

            if (silenced)
            {
                GameUtils.ActivateChild(GameManager.Instance.GameHUD.statusEffects, "silenced");
            }

            if (rooted)
            {
                GameUtils.ActivateChild(GameManager.Instance.GameHUD.statusEffects, "rooted");
            }
            
            if (polymorph)
            {
                GameUtils.ActivateChild(GameManager.Instance.GameHUD.statusEffects, "polymorph");
            }

            if (feared)
            {
                GameUtils.ActivateChild(GameManager.Instance.GameHUD.statusEffects, "feared");
            }

            if (stunned)
            {
                GameUtils.ActivateChild(GameManager.Instance.GameHUD.statusEffects, "stunned");
            }

            if (frozen)
            {
                GameUtils.ActivateChild(GameManager.Instance.GameHUD.statusEffects, "frozen");
            }
        }
		
		// The setters run on every update even when nothing changed, so a frozen or stunned hero
		// has its cast and movement stopped again each time.
		SetFrozen(frozen);
		SetStunned(stunned);
		SetSilenced(silenced);
		SetPolymorph(polymorph);
		SetRooted(rooted);
		SetFeared(feared);
		SetInvisible(invisible);
		ShowArcaneCharges();
		
		// Zero or negative HP triggers Die on every such update; the grave and points flags keep
		// the repeated calls from counting twice.
		if(m_iHp <= 0)
		{
			m_iHp = 0;
			Die();
		}
		
		if(m_iHp > 0)
		{
			Grave.SetActive(false);
			// The model is shown only when the hero is neither polymorphed nor invisible, which is
			// how those states end visually.
			HeroContainer.gameObject.SetActive(!polymorph && !invisible);
			HeroBar.Bars.SetActive(true);
		}
		
		UpdateBars();
	}
	
	private void ShowArcaneCharges()
	{
	    // Charges of zero or less hide the counter; any positive count shows it as text, for
	    // example 3 shows "3".
	    if (arcane_charges <= 0)
	    {
            HeroBar.ArcaneCharges.SetActive(false);
            return;
	    }

        HeroBar.ArcaneCharges.SetActive(true);
        HeroBar.ArcaneChargesText.text = "" + arcane_charges;
	}
	
	private void UpdateCooldowns(string strCooldowns)
	{
		// Expected format is "skillId=seconds" pairs joined by "$", such as "3=1.5$7=0"; a pair
		// without exactly one "=" is skipped, and a non-numeric id or time throws.
		if(string.IsNullOrEmpty(strCooldowns))
		{
			return;
		}
		
		string[] cooldowns = strCooldowns.Split('$');
		for (int i = 0; i < cooldowns.Length; ++i)
		{
			string[] cooldown = cooldowns[i].Split('=');
			if (cooldown.Length != 2)
			{
				continue;
			}
			
			Skill.SkillTypes eSkill = (Skill.SkillTypes)int.Parse(cooldown[0]);
			float fCooldown = float.Parse(cooldown[1], CultureInfo.InvariantCulture);
			
			UISkillSlot kSlot = null;
			m_kSkillSlots.TryGetValue(eSkill, out kSlot);
		}
	}
	
	/// <summary>
	/// Sets the frozen status
	/// </summary>
	/// <param name="bFrozen">If set to <c>true</c> b frozen.</param>
	public void SetFrozen(bool bFrozen)
	{
		// Freezing stops the cast and movement, shows the ice block and disables the animator so
		// the pose holds. Thawing re-enables the animator, plays the end sound and lowers the
		// shared counter only if the block was showing.
		frozen = bFrozen;
		if(bFrozen)
		{
			StopCasting();
			StopMoving();
			FrozenBlock.SetActive(true);
			Anim.enabled = false;
		}
		else
		{
			if(FrozenBlock.activeSelf)
			{
				Anim.enabled = true;
				GameAudioManager.Instance.PlaySound("frost_nova_end", false);
			}
			
			if(PlayerType == PlayerTypes.Enemy && FrozenBlock.activeSelf)
			{
				numFrozenEnemiesAtOnceForAchi--;
				if(numFrozenEnemiesAtOnceForAchi < 0) numFrozenEnemiesAtOnceForAchi = 0;
			}
			
			FrozenBlock.SetActive(false);
		}
	}
	
	/// <summary>
	/// Sets the stunned status
	/// </summary>
	/// <param name="bValue">If set to <c>true</c> b value.</param>
	public void SetStunned(bool bValue)
	{
		// Stunning stops both casting and movement; clearing it only hides the indicator.
		stunned = bValue;
		if(bValue)
		{
			StopCasting();
			StopMoving();
			
			StunnedStatus.SetActive(true);
		}
		else
		{
			StunnedStatus.SetActive(false);
		}
	}
	
	/// <summary>
	/// Sets the silenced status
	/// </summary>
	/// <param name="bValue">If set to <c>true</c> b value.</param>
	public void SetSilenced(bool bValue)
	{
		// Silence stops the cast but leaves movement alone, matching CanMove, which ignores
		// silence.
		silenced = bValue;
		if(bValue)
		{
			StopCasting();
			SilencedStatus.SetActive(true);
		}
		else
		{
			SilencedStatus.SetActive(false);
		}
	}

	public bool IsPolymorph()
	{
		return polymorph;
	}

	/// <summary>
	/// Sets the polymorph status
	/// </summary>
	/// <param name="bValue">If set to <c>true</c> b value.</param>
	public void SetPolymorph(bool bValue)
	{
		// Polymorph hides the model, but clearing it does not show the model again; UpdateStatus
		// or Revive do that.
		polymorph = bValue;
		if(bValue)
		{
			StopCasting();
			PolymorphStatus.SetActive(true);
			HeroContainer.gameObject.SetActive(false);
		}
		else
		{
			PolymorphStatus.SetActive(false);
		}
	}
	
	/// <summary>
	/// Sets the rooted status
	/// </summary>
	/// <param name="bValue">If set to <c>true</c> b value.</param>
	public void SetRooted(bool bValue)
	{
		// The roots-end sound plays only when the indicator was showing, so repeated false updates
		// stay silent.
		rooted = bValue;
		if(bValue)
		{
			StopMoving();
			RootedStatus.SetActive(true);
		}
		else
		{
			if(RootedStatus.activeSelf)
			{
				GameAudioManager.Instance.PlaySound("roots_end", false);
			}
			RootedStatus.SetActive(false);
		}
	}
	
	public bool IsFeared()
	{
		return feared;
	}
	
	public void SetFeared(bool bValue)
	{
		// Fear only toggles its indicator; CanCast, CanCastClick and Move read the flag elsewhere.
		feared = bValue;
		if(bValue)
		{
			FearedStatus.SetActive(true);
		}
		else
		{
			FearedStatus.SetActive(false);
		}
	}

	public bool IsInvisible()
	{
		return invisible;
	}

	/// <summary>
	/// Sets the invisible status
	/// </summary>
	/// <param name="bValue">If set to <c>true</c> b value.</param>
	public void SetInvisible(bool bValue)
	{
		// UIObjects is turned on before the dead check, so a dead hero keeps its UI visible and
		// none of the steps below run.
		invisible = bValue;
		
		UIObjects.SetActive(true);
        
		if (IsDead())
		{
			return;
		}

		if(bValue)
		{
			// A hero that goes invisible is dropped as the local player's target and its target UI
			// is hidden.
			if(PlayerType != PlayerTypes.Player && this == GameManager.Instance.ThePlayer.GetTarget())
			{
				GameManager.Instance.ThePlayer.SetTarget(null);
				GameManager.Instance.GameHUD.HideTarget();
			}			
			
			UIObjects.SetActive(false);
			HeroContainer.gameObject.SetActive(false);
            InvisibleStatus.SetActive(PlayerType == PlayerTypes.Player);

			showInvisibleExpiredEfc = false;
			
			// The under-marker stays visible for the local player and allies, but is hidden for
			// enemies.
			if(PlayerType != PlayerTypes.Enemy)
			{
				PlayerMarker.SetActive(true);
			}
			else
			{
				PlayerMarker.SetActive(false);
			}
		}
		else
		{
			// The reveal effect plays once, and only while the model is hidden; this method does
			// not show the model again itself.
			if(!showInvisibleExpiredEfc && !HeroContainer.gameObject.activeSelf)
			{
				showInvisibleExpiredEfc = true;
				EffectsManager.Instance.AddEffect("Invisibility", transform.position + Vector3.up*0.65f);
			}
			
			UIObjects.SetActive(true);
			
			PlayerMarker.SetActive(true);
			InvisibleStatus.SetActive(false);
		}
	}
	
	/// <summary>
	/// Move the Player towards a Destination Position.
	/// </summary>
	/// <param name="kDestination">The Destination Position in 3D Space.</param>
	public void Move(Vector3 kDestination, float rtt = -1.0f)
	{
		// Position not adjusted, snap immedaitely
		if(PlayerType != PlayerTypes.Player)
		{
			// A remote hero more than SNAP_DISTANCE from the reported point jumps there, even when
			// not playing or frozen. Example: at (0,0,0) with an update at (4,0,0) the distance is
			// 4, so it snaps.
			float d = Vector3.Distance(kDestination, transform.position);
			if(d >= SNAP_DISTANCE)
			{
				UIDebug.Log("snapping pos because of lag of " + name);
				transform.position = kDestination;
				m_kDestination = new Vector3(kDestination.x, transform.position.y, kDestination.z);
			}
		}

		if(!IsPlaying) return;
		if(frozen) return;
		// A feared local player ignores move requests while input waits for a mouse press.
		if(feared && PlayerType == PlayerTypes.Player && GameManager.WaitForMouseDown)
			return;

		if(PlayerType == PlayerTypes.Player)
		{
			// Moving asks the server to stop the local cast and turns off the local cast effects.
			SendStopCastForMovement();
			
			GameUtils.DeactivateChildren(CastParticlesL);
			GameUtils.DeactivateChildren(CastParticlesR);
			GameUtils.DeactivateChildren(CastLoopSounds);
		}

		float distance = Vector3.Distance(kDestination, transform.position);

		// Whenever the hero moves, 
		// if the destination is far enough
		// stop casting
		float stopCastDistance = (PlayerType == PlayerTypes.Player) ? 0.3f : 1.5f;
		// The local player's cast ends on moves longer than 0.3 units; remote heroes tolerate 1.5
		// units of jitter before their cast ends.
		if(distance > stopCastDistance)
		{
			StopCasting();
		}
		
		// The destination keeps the hero's current height, so movement stays on its plane. The RTT
		// is stored for UpdateMovement's speed compensation.
		m_kDestination = new Vector3(kDestination.x, transform.position.y, kDestination.z);
		otherHeroRTT = rtt;
	}
	
	/// <summary>
	/// Stops the Hero from moving
	/// </summary>
	public void StopMoving(bool bStopAnim = true)
	{
		// Clears velocity and the destination and pins the rigidbody to STATIC_Y. With bStopAnim
		// false, the running flag is left for UpdateMovement to turn off.
		HeroRigidBody.velocity = Vector3.zero;
		if(bStopAnim)
		{
			Anim.SetBool("running", false);
		}
		SheepAnim.CrossFade("Idle", 0.2f);
		
		m_kDestination = transform.position;
		HeroRigidBody.position = new Vector3(transform.position.x, STATIC_Y, transform.position.z);
		
		moving = false;
	}
	
	private void SendStopCastForMovement()
	{
		// Sent only while a local cast is running, the hero is alive and input is not waiting for
		// a mouse press.
		if(PlayerType == PlayerTypes.Player && 
		   !IsDead() && 
		   m_fStartCastTime > 0 && 
		   !GameManager.WaitForMouseDown)
		{
			GameManager.Instance.SendStopCast();
		}
	}
	
	public void StopCasting()
	{
		// Clears both cast timers and the animator flag. The cast bar is left as it is, and
		// UpdateCasting hides it on the next frame.
		GameUtils.DeactivateChildren(CastParticlesL);
		GameUtils.DeactivateChildren(CastParticlesR);
		GameUtils.DeactivateChildren(CastLoopSounds);
		
		GameUtils.DeactivateChildren(CastLoopSounds);
		
		m_fCastToReachValue = -1;
		m_fStartCastTime = -1;
		
		Anim.SetBool("casting", false);
	}
	
    /// <summary>
    /// If Player Can Move
    /// </summary>
    /// <returns></returns>
	public bool CanMove()
	{
		// Polymorph, fear and silence do not block movement here; only not playing, frozen,
		// stunned and rooted do.
		if(!IsPlaying) return false;
		if(frozen) return false;
		if(stunned) return false;
		if(rooted) return false;
		
		return true;
	}
	
	/// <summary>
	/// Updates the Hero Movement.
	/// </summary>
	private void UpdateMovement()
	{
		// Velocity is zeroed and gravity disabled every frame because the transform alone drives
		// position.
		HeroRigidBody.velocity = Vector3.zero;
		HeroRigidBody.useGravity = false;
		
		SheepAnim.transform.rotation = HeroContainer.transform.rotation;
		
		if(!CanMove())
		{
			StopMoving(false);
			return;		
		}
		
		if(IsCasting)
		{
			StopMoving();
			return;
		}
		
		// The distance is measured before this frame's step and is reused below for both the speed
		// compensation and the facing check.
		float distance = Vector3.Distance(transform.position,  m_kDestination);
		
		float arriveDistance = 0.08f;
		if(PlayerType != PlayerTypes.Player)
		{
			arriveDistance = 0.18f;
		}
		// Inside the arrive distance StopMoving sets the destination to the current position, so
		// the step below takes the idle branch.
		if(distance < arriveDistance)
		{
			StopMoving(false);
		}
		
		float speed = MoveSpeed;
		
		float rttInSecs = (PlayerType == PlayerTypes.Player) ? GameManager.Instance.GetRTT() / 1000f : otherHeroRTT/1000f;
		
		// Remote heroes are sped up to cover the lag: above 60 ms RTT, speed = distance / (time -
		// RTT), clamped between MoveSpeed and 1.25 × MoveSpeed. Example: speed 4, distance 2 and
		// RTT 100 ms give 2 / (0.5 - 0.1) = 5.
		if(PlayerType != PlayerTypes.Player)
		{
			float time_to_dest = distance / MoveSpeed;
	
			// only compensated if more than 60ms of ping
			if(otherHeroRTT > 60f && time_to_dest > rttInSecs)
			{
				float time_to_dest_after_rtt = time_to_dest - rttInSecs;
				speed = distance / time_to_dest_after_rtt;
				speed = Mathf.Clamp(speed, MoveSpeed, MoveSpeed * 1.25f);
			}
		}
		else
		{
			float time_to_dest = distance / MoveSpeed;
		
			// The local hero is slowed as ping rises: intensity = (ping - 20) / 130, speed =
			// MoveSpeed × (1 - 0.25 × intensity). Example: 85 ms gives 0.5, so speed is 0.875 ×
			// MoveSpeed; from 150 ms speed is 0.75 × MoveSpeed.
			if(GameManager.Instance.GetRTT() > 30f)
			{
				float ping = GameManager.Instance.GetRTT();

				float perc = 0.25f;
				
				float minPing = 20f;
				float maxPing = 150f;
				float currentPing = ping;
				
				// "varies from 0 to 1, incrementing from 0 when currentPing is 20 to 1 when currentPing is 150 or greater".
				float intensity = (currentPing - minPing) / (maxPing-minPing);
				
				if(ping > minPing && ping < maxPing)
				{
					speed = MoveSpeed - MoveSpeed * ((perc * intensity));
				}

				// Max if ping higher
				if(ping >= maxPing)
				{
					speed = MoveSpeed - MoveSpeed * perc;
				}
			}
		}
			
		if(speed < 0) speed = MoveSpeed;
		// MoveTowards never overshoots the destination. The run animation starts only beyond 0.1
		// units for the local player and 0.06 units for others.
		if(m_kDestination != transform.position)
		{
			float runDistance = (PlayerType == PlayerTypes.Player) ? 0.1f : 0.06f;
			if(Vector3.Distance(m_kDestination, transform.position) > runDistance)
			{
				Anim.SetBool("running", true);
				SheepAnim.Play("Run");
			}
			
			moving = true;
			transform.position = Vector3.MoveTowards(transform.position, m_kDestination, speed * Time.deltaTime);
			timeInPos = 0f;
		}
		else
		{
			if(PlayerType != PlayerTypes.Player)
			{
				timeInPos += Time.deltaTime;
				if(timeInPos > 0.2f)
				{
					Anim.SetBool("running", false);
				}
			}
			else
			{
				Anim.SetBool("running", false);
			}
		}
		
		// Facing follows movement only while the directional skillshot indicator is hidden, and
		// only when more than 0.1 units remain, turning at 4 × deltaTime.
		if(!GameManager.Instance.Skillshot_Directional.activeSelf)
		{
			Vector3 dir = (HeroContainer.transform.position - m_kDestination) * -1;
			Quaternion newRotation = HeroContainer.transform.rotation;
			if(distance > 0.1f && dir.magnitude > 0)
			{
				newRotation = Quaternion.LookRotation(dir);
				newRotation = new Quaternion(HeroContainer.transform.rotation.x, newRotation.y , HeroContainer.transform.rotation.z, newRotation.w);
			}
			
			HeroContainer.transform.rotation = Quaternion.Slerp(HeroContainer.transform.rotation, newRotation, Time.deltaTime*4.0f);	
		}
	}

	/// <summary>
	/// Updates the sending of the Position To Server.
	/// </summary>
	private void UpdateSendMovement()
	{
		// Only the local, living, playing hero sends, at most every SEND_POSITION_RATE seconds,
		// with RTT clamped to 0.5 seconds.
		if(!IsPlaying) return;
		if(IsDead()) return;
		if(PlayerType == PlayerTypes.Player)
		{
			if(Time.time - m_fSendPosTimer > SEND_POSITION_RATE)
			{
				// Enabled Simulation, only for this hero.
				float rttInSecs = (PlayerType == PlayerTypes.Player) ? GameManager.Instance.GetRTT() / 1000f : otherHeroRTT/1000f;
				
				m_fSendPosTimer = Time.time;
				float finalrtt = Mathf.Clamp((rttInSecs), 0, 0.5f);
				// The estimate projects ahead along the path. Example: position (0,0,0),
				// destination (10,0,0), speed 3 and 100 ms RTT give (0.9,0,0). At the destination
				// the zero vector normalizes to zero, so the estimate equals the position.
				Vector3 posEstimation = transform.position + (m_kDestination - transform.position).normalized * MoveSpeed * (SEND_POSITION_RATE + finalrtt);
				
				// if the position changed enough, send the estimated position, otherwise the current one
				if(Vector3.Distance(transform.position, lastPosSent) >= 0.08f)
				{
					GameManager.Instance.SendPosition(posEstimation, m_kDestination);
					lastPosSent = transform.position;
				}
				else
				{
					GameManager.Instance.SendPosition(transform.position, m_kDestination);
					lastPosSent = transform.position;
				}
			}
		}
	}
	
	private void UpdateAnimSpeed()
	{
		// Animation speed scales with movement speed: MoveSpeed 4 gives 0.6 + 0.6 = 1.2.
		Anim.speed = 0.6f + MoveSpeed * 0.15f;
	}
	
	public void SetTargeted(bool bValue)
	{
		if(PlayerType == PlayerTypes.Player)
			return;
	}

	private void UpdateCheats()
	{
	}

	/// <summary>
	/// Shows the target feedback.
	/// </summary>
	public void ShowTargetFeedback()
	{
		// Each call restarts the 0.6-second window; the outline is turned on only when the
		// feedback was hidden.
		m_fStartShowFeedbackTime = Time.time;
		if(!TargetedFeedback.activeSelf)
		{
			TargetedFeedback.SetActive(true);
			ShowOutline();
		}
	}
	
	/// <summary>
	/// Updates the targeted feedback.
	/// </summary>
	private void UpdateTargetedFeedback()
	{
		// Once the window passes, the feedback and outline are hidden again on every later frame
		// until the next ShowTargetFeedback.
		if(Time.time - m_fStartShowFeedbackTime > 0.6f)
		{
			TargetedFeedback.SetActive(false);
			HideOutline();
			return;
		}
	}
	
	public void RotateImmediately(Vector3 kPos)
	{
		// Snaps instantly using the same tilt-dropping rotation as the casting turn; a zero-length
		// direction leaves the rotation unchanged.
		Vector3 dir = (HeroContainer.transform.position - kPos) * -1;
		Quaternion newRotation = HeroContainer.transform.rotation;
		if(dir.magnitude > 0)
		{
			newRotation = Quaternion.LookRotation(dir);
			newRotation = new Quaternion(HeroContainer.transform.rotation.x, newRotation.y , HeroContainer.transform.rotation.z, newRotation.w);
		}
		
		HeroContainer.transform.rotation = newRotation;
	}
	
	/// <summary>
	/// Update the Hero.
	/// </summary>
	void Update()
	{
		// A dead hero gets no per-frame work, so its movement, position sending and cast bar all
		// stop until HP is above zero again.
		if(IsDead())
		{
			return;
		}
		
		if(PlayerType == PlayerTypes.Player)
		{
			if(castingFireBoltForAchiTimer > 0 && (Time.time - castingFireBoltForAchiTimer > 1))
			{
				castingFireBoltForAchiTimer = -1;
			}
		}

		// Movement runs before sending, so the packet reflects this frame's step, and the cast bar
		// updates last.
		UpdateTargetedFeedback();
		UpdateAnimSpeed();		
		UpdateMovement();
		UpdateSendMovement();
		UpdateCasting();
	}
}
