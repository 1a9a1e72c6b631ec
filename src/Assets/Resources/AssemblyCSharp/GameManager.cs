/*
 * Central Unity controller for a networked team battle client. It switches menus and panels, owns
 * the server connection through a GameClient component, and keeps the roster of heroes in a match.
 * Awake builds lookup tables for skills, class data, items, shop entries and UI by type, and loads
 * or creates the device id. Start registers one handler per server message type, then either waits
 * on the login menu or logs in again with the last class. Server packets then drive profile data,
 * map loading, hero spawning, casts, hits, moves, status and match end. Local clicks, skillshot
 * aiming and the shop, ad and spin flows send packets back, with fields joined by '_'.
 */
using System;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;
using System.Text;
using UnityEngine.Advertisements;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;

/// <summary>
/// Other code reaches this object through Instance, which Awake sets, so reads of
/// GameManager.Instance before Awake has run see null.
/// </summary>
public class GameManager : MonoBehaviour {

    public static GameManager Instance = null;

    /// <summary>
    /// When true, Awake adds a BotTest component and uses a random 'Test' plus number id that is
    /// never written to PlayerPrefs, and OnPlayerInitialize also skips saving the id.
    /// </summary>
    public static bool ENABLE_BOT_SESSION = false;
    /// <summary>
    /// Device id sent in CLASS_SELECT; read from or stored under the PlayerPrefs key "UDID" in
    /// Awake, replaced by ResetGame, and shown on the ban screen.
    /// </summary>
    public static string UDID = string.Empty;

    /// <summary>
    /// Filled from UPDATE_PLAYER_DATA fields 4 to 6 and passed to MainMenu.UpdateCharStats; they
    /// stay 0 until that packet arrives.
    /// </summary>
    public static int BASE_HP;
    public static int HP_PER_LEVEL;
    public static int POWER_PER_LEVEL;

    /// <summary>
    /// When true, OnUpdatePlayerData replaces the three server unlock levels below with 0.
    /// </summary>
    public static bool UNLOCK_ALL = false;
    /// <summary>
    /// The 99 defaults hold only until UPDATE_PLAYER_DATA fields 9 to 11 overwrite them.
    /// </summary>
    public static int LEVEL_TO_UNLOCK_SKILL_3 = 99;
    public static int LEVEL_TO_UNLOCK_SKILL_4 = 99;
    public static int LEVEL_TO_UNLOCK_SKILL_5 = 99;
    /// <summary>
    /// Both are overwritten by CLASS_CONFIRM fields 7 and 8.
    /// </summary>
    public static int FREE_GOLD_AMOUNT = 0;
    public static int GOLD_FEE = 99;

    /// <summary>
    /// Compared with GameClient.RTT in Update, which disconnects while connected once RTT exceeds
    /// it; SpawnBonusSafe divides RTT by 1000 to get seconds, so this limit is 3.5 s.
    /// </summary>
    static float MAX_LAG_AMOUNT = 3500.0f;

    /// <summary>
    /// While true, UpdateInput ignores the mouse until the next left press; that press clears the
    /// flag and is then handled in the same frame.
    /// </summary>
    public static bool WaitForMouseDown = false;
    /// <summary>
    /// WaitForSkillshotInput is raised by WaitForSkillshot and lowered when the aim is confirmed or
    /// another slot replaces it; SkillshotReady is raised only around the OnSkillSlotClick call in
    /// SkillshotInputDone.
    /// </summary>
    public static bool WaitForSkillshotInput = false;
    public static bool SkillshotReady = false;


    public Hero ThePlayer;

    public Camera mainCam;
    public Camera uiCamera;
    public WowGooglePlay GooglePlayServices;

    public GameCamera GameCam;
	public UIGameHUD GameHUD;
    public UIRespawnMenu RespawnUI;
    public UIInappFeedback InappFeedbackUI;
    public UIUnlocked UnlockedUI;
    public UISurpriseChest ChestUI;

    public UILoginMenu LoginMenu;
    public UIGameResults GameResultsMenu;
    public UIMain MainMenu;
    public UIChestOpen ChestOpenMenu;
    public UIShop ShopPanel;
    public UISkills SkillsPanel;
    public UIOptions OptionsPanel;
    public UIItems ItemsPanel;

    public Sprite PlayerBarImageSprite;
    public Sprite FriendlyBarImageSprite;
    public Sprite EnemyBarImageSprite;

    [SerializeField]GameObject Stage;

    [SerializeField]GameObject HeroPrefab;

    [SerializeField]GameObject Marker;
    [SerializeField]GameObject MarkerCross;
    [SerializeField] GameObject TargetMarker;
    [SerializeField] GameObject Enviroment;

    public GameObject CastParticlesPrefab;

    public LayerMask ObjectsLayer;
    public LayerMask HeroLayer;
    public LayerMask GroundLayer;
    public LayerMask InputsMask;
    public LayerMask InputsMask2;


    GameClient m_pClient;
    bool gameplayStarted;
    /// <summary>
    /// Live bonus pickups keyed by server bonus id; an entry appears only after the SpawnBonusSafe
    /// delay and leaves through OnBonusCollected or ClearBonuses.
    /// </summary>
    Dictionary<int, Bonus> m_kBonuses = new Dictionary<int, Bonus>();
    /// <summary>
    /// Other players in the match only; the local hero is ThePlayer, is never added here, and
    /// GetHero returns it by id instead.
    /// </summary>
    List<Hero> m_kHeroes = new List<Hero>();
    /// <summary>
    /// The inspector lists are copied into the dictionaries beside them by the Load methods in
    /// Awake, where a duplicate key makes Dictionary.Add throw.
    /// </summary>
    public List<Skill> SkillsList = new List<Skill>();
    Dictionary<Skill.SkillTypes, Skill> m_kSkills = new Dictionary<Skill.SkillTypes, Skill>();

    public List<ClassData> ClassDataList = new List<ClassData>();
    Dictionary<Hero.HeroClasses, ClassData> m_kClassDatas = new Dictionary<Hero.HeroClasses, ClassData>();

    public List<ItemInfo> ItemsList = new List<ItemInfo>();
    Dictionary<string, ItemInfo> m_kItems = new Dictionary<string, ItemInfo>();

    /// <summary>
    /// Children of the active map, replaced by ChangeEnvironment; spawn and bonus points are looked
    /// up under them by child name.
    /// </summary>
    Transform m_pSpawnPositions;
    Transform m_pBonusPositions;

    /// <summary>
    /// Starts as Invalid so the first ChangeEnvironment call in Awake does not return early.
    /// </summary>
    GameplayTypes m_eCurrentGameplay = GameplayTypes.Invalid;
    /// <summary>
    /// Letter pool for GenerateUDID.
    /// </summary>
    string[] ltrs = new string[] { "a", "b", "c", "d", "e", "f", "g", "h", "i", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "z" };
    /// <summary>
    /// Pool for random nicknames, used while none is saved and after ResetGame.
    /// </summary>
    static string[] DefaultNicknames = new string[] { "Cippo", "Teddy", "Momba", "Sorcer", "Humba", "Frosty", "Spark", "Silver", "Dood", "Hoobi", "Puppez", "Lolwut", "Granny", "Cipol", "Gordon", "Durax", "Fastum", "Trevor", "Giusy", "Elsea", "Poop", "Vincent", "Goku", "Hammer", "Mimmo", "Burns", "Pork", "Wooda", "Mommah", "Tuco", "Walter", "James" };

    const float DOWNSCALE_RATIO = 3.0f;

    /// <summary>
    /// State for hiding part of the current menu behind an opening panel: m_pLastHiddenMenu is that
    /// part, hideMenuTimer the Time.time the panel opened or -1 when idle, panelAnimDuration the
    /// length of the panel's animation clip.
    /// </summary>
    GameObject m_pCurrentMenu;
    GameObject m_pLastHiddenMenu = null;
    float hideMenuTimer = -1.0f;
    float panelAnimDuration = -1.0f;

    /// <summary>
    /// Cleared by GameEnded and set again by OnMatchStart; UpdateInput does nothing while it is
    /// false.
    /// </summary>
    public static bool InputsEnabled = true;

    /// <summary>
    /// Host name from CLASS_CONFIRM field 3, and the global cooldown from field 4 of the same
    /// packet.
    /// </summary>
    public static string CurrentHost = string.Empty;
    public static float GLOBAL_COOLDOWN = 99.0f;

    /// <summary>
    /// Accumulates frame time for the one-second free gold countdown; starting at 99 makes the
    /// first connected frame tick at once.
    /// </summary>
    float m_fSecondsTimer = 99.0f;

    /// <summary>
    /// Cache written by SetNickname and again by every read of Nickname.
    /// </summary>
    string m_strCurrentNickname = string.Empty;

    /// <summary>
    /// Returns the T component of the UIObject registered for T in Awake; a type that was never
    /// registered throws KeyNotFoundException.
    /// </summary>
    private T GetUI<T>() where T : MonoBehaviour
    {
        return m_kInterfaces[typeof(T)].GetComponent<T>();
    }

    private UIObject GetUIObject<T>() where T : MonoBehaviour
    {
        return m_kInterfaces[typeof(T)];
    }


    /// <summary>
    /// Hides every registered interface and overlay, then shows T as the one current menu and
    /// returns it. A panel type passed here is only logged, then shown as a menu anyway.
    /// </summary>
    public T ShowMenu<T>() where T : MonoBehaviour
    {
        HideAll(); 

        T ui = GetUI<T>();
        if (ui.GetComponent<UIObject>().IsPanel)
            Debug.LogError("is not a MENU!");
        // Turning the object off and on makes OnDisable and OnEnable run again even if it was
        // already active; OnShow then goes to any receiver on it, with no error if none exists.
        ui.gameObject.SetActive(false);
        ui.gameObject.SetActive(true);
        ui.SendMessage("OnShow", SendMessageOptions.DontRequireReceiver);

        // Remembered so a later ShowPanel can hide this menu's PartToBeDisabledOnPanelShown.
        m_pCurrentMenu = ui.gameObject;

        // Brings back a part an earlier panel may have hidden, so a newly shown menu starts whole.
        if(m_pCurrentMenu.GetComponent<UIObject>().PartToBeDisabledOnPanelShown != null)
        {
            m_pCurrentMenu.GetComponent<UIObject>().PartToBeDisabledOnPanelShown.SetActive(true);
        }

        return ui;
    }

 
    /// <summary>
    /// Deactivates every registered menu and panel plus the overlays not kept in m_kInterfaces. The
    /// registry must be filled first, which Awake does before calling this.
    /// </summary>
    void HideAll()
    {
        foreach (var i in m_kInterfaces)
            i.Value.gameObject.SetActive(false);
        WaitingPopup.SetActive(false);
        RespawnUI.gameObject.SetActive(false);
        InappFeedbackUI.gameObject.SetActive(false);
        UnlockedUI.gameObject.SetActive(false);
        ChestUI.gameObject.SetActive(false); 
    }

    /// <summary>
    /// Deactivates only the entries that are not panels; open panels stay as they are.
    /// </summary>
    void HideAllMenus()
    {
        foreach (var i in m_kInterfaces)
        {
            if (i.Value.IsPanel)
                continue;
            i.Value.gameObject.SetActive(false);
        } 
    }

    /// <summary>
    /// UI roots keyed by their script type, registered once in Awake; registering a type twice
    /// makes Add throw.
    /// </summary>
    Dictionary<System.Type, UIObject> m_kInterfaces = new Dictionary<System.Type, UIObject>();

    /// <summary>
    /// Opens T over the current menu after closing any other panel. Once the panel's animation has
    /// run, UpdatePanels hides the current menu's PartToBeDisabledOnPanelShown, and ClosePanel
    /// brings that part back.
    /// </summary>
    public void ShowPanel<T>() where T : MonoBehaviour
    {
        UIObject ui = GetUIObject<T>();

        if (!ui.IsPanel)
            Debug.LogError("is not a panel!");

         
        HideAllPanels();

        ui.gameObject.SetActive(false);
        ui.gameObject.SetActive(true);
        ui.SendMessage("OnShow", SendMessageOptions.DontRequireReceiver);

        UIDisableParticlesOnPanelOpen.OnPanelOpen();

        // The panel needs an Animation with a clip among its children; that clip's length sets how
        // long the menu part stays visible behind the opening panel.
        var animation = ui.GetComponentInChildren<Animation>();
        panelAnimDuration = animation[animation.clip.name].length;

        // A part hidden by an earlier panel is shown again and its timer reset before a new hide
        // is scheduled, so at most one part is tracked at a time.
        if (m_pLastHiddenMenu != null)
        {
            m_pLastHiddenMenu.SetActive(true);
            hideMenuTimer = -1.0f;
        }

        // With no current menu, or a menu without that part, or the part already off, nothing is
        // scheduled. Example: a panel opens at Time.time 10 with a 0.4 s clip, and UpdatePanels
        // hides the part on the first frame after 10.4.
        var hideMenu = m_pCurrentMenu == null ? null : m_pCurrentMenu.GetComponent<UIObject>().PartToBeDisabledOnPanelShown;
        if (hideMenuTimer == -1 && hideMenu != null && hideMenu.activeSelf)
        { 
            m_pLastHiddenMenu = hideMenu;
            hideMenuTimer = Time.time;
        }


    }

    /// <summary>
    /// Called every frame from Update to finish the delayed hide scheduled by ShowPanel.
    /// m_pLastHiddenMenu stays set afterwards so ClosePanel or the next ShowPanel can restore it,
    /// while the -1 timer stops a second hide.
    /// </summary>
    void UpdatePanels()
    {
        if (m_pLastHiddenMenu != null)
        {
            if (hideMenuTimer > 0.0f && Time.time - hideMenuTimer > panelAnimDuration)
            {
                m_pLastHiddenMenu.gameObject.SetActive(false);
                hideMenuTimer = -1.0f;
            }

        }
    }

    /// <summary>
    /// Closes a panel opened through ShowPanel and restores the menu part it hid. Objects without a
    /// UIObject, or that are not panels, are logged and left as they are.
    /// </summary>
    public void ClosePanel(GameObject pPanel) 
    {
        if (pPanel.GetComponent<UIObject>() == null)
        {
            Debug.LogError("close called in a non UIObject!");
            return;
        }
        if (!pPanel.GetComponent<UIObject>().IsPanel)
        {
            Debug.LogError("close called on a NON panel!");
            return;
        }

        // Closing before the delayed hide ran: the timer is cancelled, and the next step shows the
        // part again, so it ends visible.
        if (hideMenuTimer > 0.0f)
        {
            Debug.LogWarning("trick in progress , canceling operation");
            m_pLastHiddenMenu.gameObject.SetActive(false);
            hideMenuTimer = -1.0f;
        }


        if (m_pLastHiddenMenu != null)
        {
            m_pLastHiddenMenu.gameObject.SetActive(true);
            m_pLastHiddenMenu = null;
        }
        // The particle hook is told of the close after the panel is off, mirroring the OnPanelOpen
        // call in ShowPanel.
        pPanel.SetActive(false);

        UIDisableParticlesOnPanelOpen.OnPanelClose();
    }


    /// <summary>
    /// Deactivates only panels, so ShowPanel leaves the current menu on screen.
    /// </summary>
    void HideAllPanels()
    {
        foreach (var i in m_kInterfaces)
        {
            if (!i.Value.IsPanel)
                continue;
            i.Value.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets up everything Start and the server handlers read. The order matters: the shop table,
    /// the interface registry and the data tables are built before HideAll and ChangeEnvironment
    /// use them.
    /// </summary>
    void Awake () {
        if (ENABLE_BOT_SESSION)
            gameObject.AddComponent<BotTest>();
        InitShopItemInfos();
        ClientRejectMenu.SetActive(false);
        WaitingPopup.SetActive(false);

        m_kInterfaces.Add(typeof(UILoginMenu), LoginMenu.GetComponent<UIObject>());
        m_kInterfaces.Add(typeof(UIGameResults), GameResultsMenu.GetComponent<UIObject>());
        m_kInterfaces.Add(typeof(UIMain), MainMenu.GetComponent<UIObject>());
        m_kInterfaces.Add(typeof(UIChestOpen), ChestOpenMenu.GetComponent<UIObject>());
        m_kInterfaces.Add(typeof(UIShop), ShopPanel.GetComponent<UIObject>());
        m_kInterfaces.Add(typeof(UISkills), SkillsPanel.GetComponent<UIObject>());
        m_kInterfaces.Add(typeof(UIOptions), OptionsPanel.GetComponent<UIObject>());
        m_kInterfaces.Add(typeof(UIItems), ItemsPanel.GetComponent<UIObject>());


        // doNotGenerate is a local false, so the branch depends only on ENABLE_BOT_SESSION. A
        // stored id is reused; "none" is the default for a missing key and leads to a new id that
        // is saved at once.
        bool doNotGenerate = false;
        if (!doNotGenerate && !ENABLE_BOT_SESSION)
        {
            UDID = PlayerPrefs.GetString("UDID", "none");
            if (UDID == "none")
            {
                UDID = GenerateUDID();
                PlayerPrefs.SetString("UDID", UDID);
                PlayerPrefs.Save();
            }
        }
        else
            UDID = "Test" + UnityEngine.Random.Range(0, 99999999);

        // Instance is published only after the tables above exist; Start reads Instance.ThePlayer,
        // which works because Unity runs Awake before Start on the same object.
        Instance = this;
        // Keeps the device screen from dimming during play.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        PlayerData.Initialize();
        LoadSkills();
        LoadClassDatas();
        LoadItems();
        // The local hero stays inactive until OnMatchStart turns it on.
        ThePlayer.gameObject.SetActive(false);
        HideAll();
        // Default mode and map so the spawn and bonus roots exist before any server packet;
        // WAITING_FOR_MATCH may switch them.
        ChangeEnvironment(GameplayTypes.G3V3, "MapForest01");
        
    }


    /// <summary>
    /// Indexes SkillsList by SkillType for GetSkill; two entries with one type make Add throw.
    /// </summary>
    void LoadSkills()
    {
        for (int i = 0; i < SkillsList.Count; i++)
        {
            m_kSkills.Add(SkillsList[i].SkillType, SkillsList[i]);
        }
    }

    /// <summary>
    /// Indexer lookup, so a skill type from a packet with no entry throws KeyNotFoundException
    /// instead of returning null.
    /// </summary>
    public Skill GetSkill(Skill.SkillTypes eSkill)
    {  
        return m_kSkills[eSkill];
    }

    void LoadClassDatas()
    {
        for (int i = 0; i < ClassDataList.Count; i++)
        {
            m_kClassDatas.Add(ClassDataList[i].Class,ClassDataList[i]);
        }
    }

    /// <summary>
    /// Falls back to the WIZARD entry when the class has none, so callers get data as long as
    /// WIZARD is in ClassDataList; if it is not, the fallback lookup throws.
    /// </summary>
    public ClassData GetClassData(Hero.HeroClasses eClass)
    {
        ClassData pClassData = null;
        m_kClassDatas.TryGetValue( eClass,out pClassData);

        if (pClassData != null)
            return pClassData;

        return m_kClassDatas[Hero.HeroClasses.WIZARD];
    }

    /// <summary>
    /// Keys are the ItemInfo object names, so GetItem takes that name as its id.
    /// </summary>
    void LoadItems()
    {
        for (int i = 0; i < ItemsList.Count; i++)
        {
            m_kItems.Add(ItemsList[i].name, ItemsList[i]);
        }
    }


    public ItemInfo GetItem(string id)
    {
        return m_kItems[id];
    }

    /// <summary>
    /// Clears the pending soft purchase flag so SoftPurchaseRequest can send again after a
    /// reconnect, even if the earlier reply never came.
    /// </summary>
    void OnClientReconnect()
    {
        UIDebug.Log("OnClientReconnect");
        waitingForSoftPurchaseResponse = false;
        LoginMenu.ShowConnecting(); 
    }

    /// <summary>
    /// Acts only when the packet names this client: it disconnects, shows the reject screen and
    /// turns automatic reconnecting off so the client stops retrying.
    /// </summary>
    void OnClientVersionReject(MsgPacket kData)
    {
        if (kData.ClientID() != m_pClient.ID)
        {
            return;
        }

        Disconnect();
        
        ClientRejectMenu.SetActive(true);
        UIDebug.Log("Client is outdated! update it !");

        GameClient.AutoReconnect = false;
    }
    public GameObject ClientRejectMenu;
    public GameObject ClientBannedMenu;
    public Text UserIdBannedText;

    /// <summary>
    /// Same steps as the version reject, and it also puts the device id on the ban screen before
    /// disconnecting.
    /// </summary>
    void OnClientBanned(MsgPacket kData)
    {
        Debug.Log("OnClientBanned !!");
        if (kData.ClientID() != m_pClient.ID)
        {
            return;
        }

        UserIdBannedText.text = UDID;
        Disconnect();

        ClientBannedMenu.SetActive(true);
        UIDebug.Log("Client is banned! motherfucker!");

        GameClient.AutoReconnect = false;
    }


    /// <summary>
    /// Registers every server handler before any connection exists, then chooses between waiting on
    /// the login menu and logging in again with the saved class.
    /// </summary>
    void Start () 
    {
        Advertisement.Initialize(UNITY_SERVICES_GAME_ID);

        // The GameClient is created here, so m_pClient is null until Start; the null checks in
        // GetRTT, GetBPS, IsConnected, Disconnect and SendPosition cover calls made before then.
        m_pClient = gameObject.AddComponent<GameClient>();
        GameClient.AutoReconnect = true;
         
        // Each message type maps to one handler; the handlers compare the client id in the packet
        // with m_pClient.ID themselves.
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.START), OnPlayerInitialize);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.CLASS_CONFIRM), OnClassDataReceived);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.DISCONNECT), OnDisconnect);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.WAITING_FOR_MATCH), OnWaitingForMatch);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.MATCH_START), OnMatchStart);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.MATCH_LEFT), OnMatchLeft);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.START_CAST), OnStartCast);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.STOP_CAST), OnStopCast);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.END_CAST), OnEndCast);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.SKILL_HIT), OnSkillHit);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.MOVE), OnMove);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.CHAT), OnChat);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.BONUS_SPAWNED), OnBonusSpawned);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.BONUS_COLLECTED), OnBonusCollected);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.STATUS_UPDATE), OnStatusUpdate);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.GAME_UPDATE), OnGameUpdate);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.RESTORE_HP), OnRestoreHp);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.RESPAWN), OnRespawn);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.UPDATE_PLAYER_DATA), OnUpdatePlayerData);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.CLIENT_VERSION_REJECT), OnClientVersionReject);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.CLIENT_BANNED), OnClientBanned);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.VALIDATE_PURCHASE), OnValidatePurchase);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.SOFT_PURCHASE), OnSoftPurchase);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.SPIN_AND_WIN), OnSpinRequest);
        m_pClient.AddListener(MsgPacket.GetType(MsgPacket.MsgTypeInfo.MsgTypes.FREE_GOLD), OnFreeGoldRequest);

        // A class meaning none or all cannot be played, so WIZARD is used in its place.
        if ( Instance.ThePlayer.HeroClass == Hero.HeroClasses.ALL_CLASSES 
            || Instance.ThePlayer.HeroClass == Hero.HeroClasses.NO_CLASS)
        {
            Instance.ThePlayer.HeroClass = Hero.HeroClasses.WIZARD;
        }
        // Sets up menu music, the menu camera and the main menu; ShowMenu<UILoginMenu> below then
        // replaces that menu.
        SetupCamera(true);

        Stage.SetActive(false);

        ChestOpenMenu.Chest3d.SetActive(false);

        // Last chosen server from PlayerPrefs, "Local" by default; Enum.Parse throws if the stored
        // string names no GameClient.Servers member.
        GameClient.Server = (GameClient.Servers)Enum.Parse(typeof(GameClient.Servers), PlayerPrefs.GetString("LastServerType", "Local"));
        // Reading Nickname picks a random default when none is saved, and SetNickname then saves
        // it, so the name stays fixed from the first launch on.
        SetNickname(Nickname);
        this.ShowMenu<UILoginMenu>();
        // FirstLogin stays true until a CLASS_CONFIRM arrives, so a new player picks a class on
        // the login menu; later launches restore the last class and connect at once.
        if (FirstLogin == true)
        {
            Debug.LogWarning("first login ever ");
        }
        else
        {
            Hero.HeroClasses previousSession = (Hero.HeroClasses)Enum.Parse(typeof(Hero.HeroClasses), PlayerPrefs.GetString("LastSelectedClass", Hero.HeroClasses.WIZARD.ToString())); 
            SelectClass(previousSession);
            OnLoginWithPlayerClass(previousSession);
            UIDebug.Log(">>> auto connecting with last class " + previousSession + " on server " + GameClient.Server);
            LoginMenu.ShowConnecting(); 
        }
	}

    /// <summary>
    /// Static and created by PlayerData.Initialize in Awake; UserData returns null before that.
    /// </summary>
    static PlayerData m_pPlayerData = null;
    public PlayerData UserData
    {
        get
        {
            return m_pPlayerData;
        }
    }

    /// <summary>
    /// Progress of the class ThePlayer has now; a class with no entry is logged and gets SHAMAN's
    /// entry, which Initialize always creates.
    /// </summary>
    public ClassPlayerData GetCurrentHeroClassData()
    {
        ClassPlayerData pHeroClass = null;
        Instance.UserData.ClassesDatas.TryGetValue(Instance.ThePlayer.HeroClass, out pHeroClass);
        if (pHeroClass == null)
        {
            Debug.LogError("GetCurrentHeroClassData error");
            return Instance.UserData.ClassesDatas[Hero.HeroClasses.SHAMAN];
        }
        return pHeroClass;
    }

    /// <summary>
    /// Per-class progress lives in the instance; gold, potion counts, unlock flags and reward
    /// timers are static and filled from UPDATE_PLAYER_DATA and CLASS_CONFIRM.
    /// </summary>
    public class PlayerData
    {
        public Dictionary<Hero.HeroClasses, ClassPlayerData> ClassesDatas;

        public static int ExpNextRateBase;
        public static bool UnlockedWarlock = false;
        public static bool UnlockedSorcerer = false;
        public static bool UnlockedPotions = false;

        public static bool DailyRewardAvailable = false;
        /// <summary>
        /// Counts down once per second in UpdateFreeGoldTimer and may go below zero; zero or less
        /// means free gold can be claimed.
        /// </summary>
        public static int FreeGoldSecondsLeft = 0;
        public static bool FreeGoldAvailable
        {
            get
            {
                return FreeGoldSecondsLeft <= 0;
            }
        }

        public static int PotXp;
        public static int PotHp;
        public static int PotPw;
        public static int Gold;
        public static int SurpriseChests;


        /// <summary>
        /// Creates one empty entry for each of the five playable classes, so lookups by those
        /// classes find an entry even before any server data.
        /// </summary>
        public static void Initialize()
        {
            m_pPlayerData = new PlayerData();
            m_pPlayerData.ClassesDatas = new Dictionary<Hero.HeroClasses, ClassPlayerData>();
            m_pPlayerData.ClassesDatas.Add(Hero.HeroClasses.WIZARD,    new ClassPlayerData());
            m_pPlayerData.ClassesDatas.Add(Hero.HeroClasses.SHAMAN,    new ClassPlayerData());
            m_pPlayerData.ClassesDatas.Add(Hero.HeroClasses.PRIEST,    new ClassPlayerData());
            m_pPlayerData.ClassesDatas.Add(Hero.HeroClasses.SORCERER,  new ClassPlayerData());
            m_pPlayerData.ClassesDatas.Add(Hero.HeroClasses.WARLOCK,   new ClassPlayerData());
        }
    }

    public class ClassPlayerData
    {
        public Hero.HeroClasses HeroClass;
        public int Level;
        public int Exp;

        /// <summary>
        /// Experience needed grows linearly with level: level 4 with ExpNextRateBase 100 needs 400.
        /// </summary>
        public int ExpNext
        {
            get
            {
                return Level * PlayerData.ExpNextRateBase;
            }
        }
    }

    
    /// <summary>
    /// Applies this client's full profile from the server: shared stats, gold, unlocks, potion
    /// counts, rating, chest count, skill unlock levels and each class's level and experience, then
    /// refreshes the menu and reports mastery achievements. Fields are fixed positions; packets
    /// about other clients are ignored.
    /// </summary>
    private void OnUpdatePlayerData(MsgPacket kData)
    {
        if (kData.ClientID() != m_pClient.ID)
        {
            // opponent data sent
            return;
        }
        
        Debug.LogWarning("============== UPDATE PLAYER DATA");


        string playerClassData = kData.GetField(1);
        PlayerData.ExpNextRateBase = kData.GetInt(2);
        int iCurrentGold = kData.GetInt(3);
        BASE_HP = kData.GetInt(4);
        HP_PER_LEVEL = kData.GetInt(5);
        POWER_PER_LEVEL = kData.GetInt(6);
        PlayerData.Gold = iCurrentGold;
        PlayerData.UnlockedWarlock = kData.GetBool(7);
        PlayerData.UnlockedSorcerer = kData.GetBool(8);
        PlayerData.UnlockedPotions = kData.GetBool(12);
        PlayerData.PotXp = kData.GetInt(13);
        PlayerData.PotHp = kData.GetInt(14);
        PlayerData.PotPw = kData.GetInt(15);
        ThePlayer.PlayerRating = kData.GetInt(16);
        PlayerData.SurpriseChests = kData.GetInt(17);

        LEVEL_TO_UNLOCK_SKILL_3 = kData.GetInt(9);
        LEVEL_TO_UNLOCK_SKILL_4 = kData.GetInt(10);
        LEVEL_TO_UNLOCK_SKILL_5 = kData.GetInt(11);

        if(UNLOCK_ALL)
        {
            // The chained assignment sets all three unlock levels to 0, so every skill counts as
            // unlocked.
            LEVEL_TO_UNLOCK_SKILL_5 = LEVEL_TO_UNLOCK_SKILL_4 = LEVEL_TO_UNLOCK_SKILL_3 = 0;
        }

        MainMenu.UpdateCharStats(BASE_HP,HP_PER_LEVEL,POWER_PER_LEVEL);

        Debug.Log("BASE_HP " + BASE_HP);
        Debug.Log("HP_PER_LEVEL " + HP_PER_LEVEL);
        Debug.Log("UnlockedWarlock " + PlayerData.UnlockedWarlock);
        Debug.Log("UnlockedSorcerer " + PlayerData.UnlockedSorcerer);

        MainMenu.UpdateGold(iCurrentGold, false);

        // Field 1 is a comma list of fixed-width records: one class digit, two level digits, three
        // experience digits. Example: "112045" gives class value 1, level 12, experience 45. Empty
        // entries are skipped; a record shorter than six characters throws
        // IndexOutOfRangeException.
        string []datas = playerClassData.Split(',');
        for (int i = 0; i < datas.Length; i++)
        {
            if (string.IsNullOrEmpty(datas[i]))
                continue;
             
            // Adding string.Empty turns each char into a string for int.Parse.
            Hero.HeroClasses currentHeroClass = (Hero.HeroClasses)(int.Parse(datas[i][0] + string.Empty));
            string levelString = datas[i][1] + string.Empty + datas[i][2]; 
            string xpString =      datas[i][3] + string.Empty + datas[i][4] + string.Empty + datas[i][5]; 

            int level = int.Parse(levelString);
            int xp = int.Parse(xpString);

            Debug.Log(currentHeroClass + " level=" + level + " xp=" + xp);

            ClassPlayerData pData = null;
            m_pPlayerData.ClassesDatas.TryGetValue(currentHeroClass,out pData);
            // Class values without a local entry are ignored.
            if(pData != null)
            {
                pData.Level = level;
                pData.Exp = xp;
            }
        }

        // Each class at level 10 or more adds to the count and reports its own achievement; all
        // five mastered also reports the combined one. These reports repeat on every profile
        // update.
        int masteryCount = 0;
        if(m_pPlayerData.ClassesDatas[Hero.HeroClasses.WIZARD].Level >= 10)
        {
            masteryCount++;
            GooglePlayServices.AchievementCompleted("achievement_wizard_mastery");
        }
        if (m_pPlayerData.ClassesDatas[Hero.HeroClasses.SHAMAN].Level >= 10)
        {
            masteryCount++;
            GooglePlayServices.AchievementCompleted("achievement_shaman_mastery");
        }

        if (m_pPlayerData.ClassesDatas[Hero.HeroClasses.WARLOCK].Level >= 10)
        {
            masteryCount++;
            GooglePlayServices.AchievementCompleted("achievement_warlock_mastery");
        }
       
        if (m_pPlayerData.ClassesDatas[Hero.HeroClasses.PRIEST].Level >= 10)
        {
            masteryCount++;
            GooglePlayServices.AchievementCompleted("achievement_priest_mastery");
        }

        if (m_pPlayerData.ClassesDatas[Hero.HeroClasses.SORCERER].Level >= 10)
        {
            masteryCount++;
            GooglePlayServices.AchievementCompleted("achievement_sorcerer_mastery");
        }

        if (masteryCount >= 5)
        {
            GooglePlayServices.AchievementCompleted("achievement_world_of_wizards");
        }
         
        // Runs after the levels are stored, so the menu and skill slots use the new values.
        MainMenu.RefreshUserData();
        ThePlayer.SetupClassSkillsSlots();

        Debug.LogWarning("==============");
    }

    /// <summary>
    /// Button entry point; ResetGame is a coroutine because it waits.
    /// </summary>
    public void ResetGameData()
    {
        StartCoroutine(ResetGame());
    }
    /// <summary>
    /// Deletes every PlayerPrefs key, makes a new id and nickname, and after 0.1 s clears the stage
    /// and returns to the login menu. The new id is not saved here; OnPlayerInitialize saves it on
    /// the next connection, while SetNickname saves the name at once.
    /// </summary>
    public IEnumerator ResetGame()
    {
        Disconnect();
        PlayerPrefs.DeleteAll(); 
        PlayerPrefs.Save();
        UDID = GenerateUDID();
        ResetNickname();
        yield return new WaitForSeconds(0.1f);


        ClearStage();
        Resources.UnloadUnusedAssets();
        this.ShowMenu<UILoginMenu>(); 
    }

    /// <summary>
    /// Default 1 counts a missing key as a first login; OnClassDataReceived sets it to 0.
    /// </summary>
    public bool FirstLogin
    {
        get
        {
            return PlayerPrefs.GetInt("FirstLogin", 1) > 0;
        }
    }

    /// <summary>
    /// Updates the cache, the local hero's label and PlayerPrefs together, saving at once.
    /// </summary>
    public void SetNickname(string strCustomName)
    {
        Debug.Log("nickname changed to " + strCustomName);
        m_strCurrentNickname = strCustomName;
        ThePlayer.SetName(strCustomName);
        PlayerPrefs.SetString("Nickname", strCustomName);
        PlayerPrefs.Save();
    }

    public void ResetNickname()
    {
        SetNickname(GameUtils.Random<string>(DefaultNicknames));
    }

    /// <summary>
    /// With no saved key, each read returns a fresh random name without saving it; the cache field
    /// is overwritten on every read.
    /// </summary>
    public string Nickname
    {
        get
        {
            m_strCurrentNickname = PlayerPrefs.GetString("Nickname", GameUtils.Random<string>(DefaultNicknames));
            return m_strCurrentNickname;
        }
    }

    [SerializeField] GameObject OffgameCamera;
    [SerializeField] GameObject OffgameEnv;
    [SerializeField] GameObject IngameCamera;
    [SerializeField] GameObject OffgameCharactersCamPositions;
    Transform m_pOffgameCamPosTo;
    public Transform CharaSelection;

    /// <summary>
    /// Switches between menu mode (true) and match mode (false): music, menu environment, which
    /// camera is active, main menu or nothing, and the HUD. In match mode Random.Range(1, 4) on
    /// ints gives 1, 2 or 3, so one of battle01 to battle03 plays.
    /// </summary>
    void SetupCamera(bool bOffgame)
    {
        if (bOffgame)
        {
            // Menu music already playing is left running instead of restarting.
            if (!GameAudioManager.Instance.IsPlayingMusic("menu_main"))
            {
                GameAudioManager.Instance.PlayMusic("menu_main", 0.5f);
            }
        }
        else
        {
            int battleIndex = UnityEngine.Random.Range(1, 4);
            GameAudioManager.Instance.PlayMusic("battle0" + battleIndex, 0.5f);
        }
        OffgameEnv.SetActive(bOffgame);
        OffgameCamera.SetActive(bOffgame);
        IngameCamera.SetActive(!bOffgame);
        if(bOffgame)
        {
            this.ShowMenu<UIMain>();
        }
        else
        {
            HideAll();
        }
        GameHUD.gameObject.SetActive(!bOffgame);
    }




    /// <summary>
    /// Time.time of the last GAME_UPDATE or match start; Update disconnects when a playing match
    /// goes 4 s past it.
    /// </summary>
    float lastGameUpdateReceived = 0.0f;

    int myTeamScore;
    int otherTeamScore;

    /// <summary>
    /// Result, gold and experience of the ended match, stored by OnGameUpdate and shown by
    /// GameEndedDelayed.
    /// </summary>
    GameResultsTypes gameResult = GameResultsTypes.invalid;
    int gameRewardsGold = 0;
    int gameRewardsXp = 0;
    /// <summary>
    /// Stops every GAME_UPDATE after the one that ended the match; OnMatchStart clears it.
    /// </summary>
    bool gameEndedReceived = false;

    /// <summary>
    /// Handle of the running end sequence, kept so only one runs and so OnMatchStart can stop it.
    /// </summary>
    Coroutine m_pGameEndedCouroutine;

    public UIGoldFeedback GoldFeedback;

    /// <summary>
    /// Eases the menu camera toward m_pOffgameCamPosTo when both exist. Lerp covers 4 × deltaTime
    /// of the remaining distance each frame, about 0.067 at 60 fps, and RotateTowards turns at most
    /// 4 × deltaTime degrees.
    /// </summary>
    void UpdateOffgameCamera()
    {
        if (!OffgameCamera.activeSelf)
            return;

        if (m_pOffgameCamPosTo == null)
            return;

        OffgameCamera.transform.position = Vector3.Lerp(OffgameCamera.transform.position, m_pOffgameCamPosTo.position, Time.deltaTime * 4.0f);
        OffgameCamera.transform.rotation = Quaternion.RotateTowards(OffgameCamera.transform.rotation, m_pOffgameCamPosTo.rotation, Time.deltaTime * 4.0f);
    }

    /// <summary>
    /// Sets the local class, with none or all mapped to WIZARD, updates skill slots, the menu model
    /// and user data, and saves the class for the next launch.
    /// </summary>
    public void SelectClass(Hero.HeroClasses eClass)
    {
        if (eClass == Hero.HeroClasses.NO_CLASS || eClass == Hero.HeroClasses.ALL_CLASSES)
        {
            eClass = Hero.HeroClasses.WIZARD;
        }

        Debug.Log("SelectClass " + eClass);
        ThePlayer.HeroClass = eClass;
        ThePlayer.SetupClassSkillsSlots();
        // Shows the menu model named after the class, for example "WIZARD_Offgame".
        GameUtils.ActivateChild(CharaSelection, eClass + "_Offgame");
        MainMenu.RefreshUserData();
        PlayerPrefs.SetString("LastSelectedClass", eClass.ToString());
        PlayerPrefs.Save();
    }
    public string GetUsersMatchingString()
    {
        return m_pClient.GetUsersMatchingString();
    }
    public void SetStageActive(bool bValue)
    {
        Stage.SetActive(bValue);
    }
    public float GetRTT()
    {
        if (m_pClient == null)
            return 0.0f;
        return m_pClient.RTT;
    }

    public int GetBPS()
    {
        if (m_pClient == null)
            return 0;
        return m_pClient.Bps();
    }

    /// <summary>
    /// Builds a ten-character id alternating a letter from ltrs and a digit. Random.Range on ints
    /// leaves out the upper bound, so each digit is 0 to 8; for example "c4m0z8a2h7".
    /// </summary>
    string GenerateUDID()
    {
        string UDID = string.Empty;
        UDID += GameUtils.Random<string>(ltrs);
        UDID += Random.Range(0, 9);
        UDID += GameUtils.Random<string>(ltrs);
        UDID += Random.Range(0, 9);
        UDID += GameUtils.Random<string>(ltrs);
        UDID += Random.Range(0, 9);
        UDID += GameUtils.Random<string>(ltrs);
        UDID += Random.Range(0, 9);
        UDID += GameUtils.Random<string>(ltrs);
        UDID += Random.Range(0, 9);
        return UDID;
    }

    /// <summary>
    /// Field 1 is the healed hero's id and field 2 the amount; an unknown id other than this
    /// client's is ignored.
    /// </summary>
    void OnRestoreHp(MsgPacket kData)
    {
        int player = kData.GetInt(1);
        int amount = kData.GetInt(2);
        if (player == m_pClient.ID)
        {
            UIDebug.Log("Player health was restored " + amount);
            ThePlayer.RestoreHp(amount); 
        }
        else
        {
            UIDebug.Log("another hero was healed by " + amount);
            Hero pOtherHero = GetHero(player);
            if (pOtherHero != null)
                pOtherHero.RestoreHp(amount);
        }
    }

    /// <summary>
    /// Score update from the server that also serves as the match heartbeat. When field 3 says the
    /// match ended, fields 4 to 7 give the result, gold, experience and new rank, and GameEnded
    /// runs once.
    /// </summary>
    void OnGameUpdate(MsgPacket kData)
    {
        if (gameEndedReceived)
            return;

        lastGameUpdateReceived = Time.time;

        int myscore = kData.GetInt(1); 
        int otherscore = kData.GetInt(2);
        bool gameEnded = kData.GetBool(3); 

        GameHUD.UpdateGameStatus(myscore,otherscore);
         
        if(gameEnded)
        {
            // The int maps to GameResultsTypes by member order, so that order must match the
            // numbers the server sends.
            gameResult = (GameResultsTypes)kData.GetInt(4);
            gameRewardsGold = kData.GetInt(5);
            gameRewardsXp = kData.GetInt(6);
            ThePlayer.Rank = kData.GetInt(7);
            
            Debug.LogWarning("============= gameResult " + gameResult + " GOLD +" + gameRewardsGold + " , xp +" + gameRewardsXp + " current rating is :"+ ThePlayer.Rank);
            gameEndedReceived = true;
            GameEnded();
        }
    }

    /// <summary>
    /// Does nothing unless a match is running. Input is locked and the respawn menu hidden at once;
    /// the results screen comes later through the coroutine, which is started only if none is held.
    /// </summary>
    void GameEnded()
    {
        if (!gameplayStarted)
            return;

        UIDebug.Log("----- GAME ENDED !");

        InputsEnabled = false;

        HideRespawnMenu();

        if (m_pGameEndedCouroutine == null)
        {
            m_pGameEndedCouroutine = StartCoroutine(GameEndedDelayed());
        }
    }

    /// <summary>
    /// Slow motion before the results: WaitForSeconds uses scaled time, so 0.3 s at time scale 0.2
    /// lasts 1.5 real seconds. Then a notice for 2 s, ClearStage and the results menu. The handle
    /// stays set after finishing; OnMatchStart clears it before the next match.
    /// </summary>
    IEnumerator GameEndedDelayed()
    {
        Time.timeScale = 0.2f;
        yield return new WaitForSeconds(0.3f);
        Time.timeScale = 1.0f;
        GameHUD.ShowNotice("Match Ended!");
        yield return new WaitForSeconds(2.0f);
        ClearStage();
        this.ShowMenu<UIGameResults>().SetResults(gameResult, gameRewardsGold,gameRewardsXp);

    }


    /// <summary>
    /// Status snapshot for one hero: skills in progress, five effect flags, hp, max hp, mp, move
    /// speed, respawn countdown and barrier value. The local hero and other heroes get the same
    /// effect handling; only the local hero feeds the respawn timer.
    /// </summary>
    void OnStatusUpdate(MsgPacket kData)
    {
        int id = kData.ClientID();
        string skillsInProgress = kData.GetField(1);
        string statuses = kData.GetField(2);
        int iHp = kData.GetInt(3);
        int iMaxHp = kData.GetInt(4);
        int iMp = kData.GetInt(5);
        float fMovSpeed = kData.GetFloat(6); 
        float respawn_in_secs = kData.GetInt(7); 
        int magicBarrier = kData.GetInt(8);


        // Field 2 holds at least five '0' or '1' flags in fixed order. Example: "01100" means
        // thunderbolt and incinerate are active and the other three are off.
        bool blazingSpeed = statuses[0] == '1';
        bool thunderBolt  = statuses[1] == '1';
        bool incinerate   = statuses[2] == '1';
        bool iceBarrier   = statuses[3] == '1';
        bool holyShield   = statuses[4] == '1';

        if (id == m_pClient.ID)
        {
            ThePlayer.UpdateStatus( iHp, iMaxHp, iMp, fMovSpeed, skillsInProgress);
            // The countdown goes to the respawn menu only while the hero is dead and that menu is
            // open.
            if (ThePlayer.IsDead() && RespawnUI.gameObject.activeSelf)
            {
                RespawnUI.UpdateTimer(respawn_in_secs);
            }

            // A barrier value of zero or less, or a cleared flag, removes or expires the effect;
            // only thunderbolt and incinerate are also switched on from here.
            if(magicBarrier <= 0)
            {
                ThePlayer.RemoveMagicBarrier();
            }

            if (!iceBarrier)
            {
                ThePlayer.RemoveIceBarrier();
            }
            if (!holyShield)
            {
                ThePlayer.RemoveHolyShield();
            }

            if (!blazingSpeed)
            {
                ThePlayer.BlazingSpeedExpired();
            }
            
            if(thunderBolt)
            {
                ThePlayer.ThunderboltActive();
            }
            else
            {
                ThePlayer.ThunderboltExpired();
            }
            if (incinerate)
            {
                ThePlayer.IncinerateActive();
            }
            else
            {
                ThePlayer.IncinerateExpired();
            }
        }
        else
        {
            Hero pOtherHero = GetHero(id);
            if (pOtherHero != null)
            {
                pOtherHero.UpdateStatus(iHp, iMaxHp, iMp, fMovSpeed, skillsInProgress);
                if (magicBarrier <= 0)
                {
                    pOtherHero.RemoveMagicBarrier();
                }

                if (!iceBarrier)
                {
                    pOtherHero.RemoveIceBarrier();
                }
                if (!holyShield)
                {
                    pOtherHero.RemoveHolyShield();
                }

                if (!blazingSpeed)
                {
                    pOtherHero.BlazingSpeedExpired();
                }
                if (thunderBolt)
                {
                    pOtherHero.ThunderboltActive();
                }
                else
                {
                    pOtherHero.ThunderboltExpired();
                }
                if (incinerate)
                {
                    pOtherHero.IncinerateActive();
                }
                else
                {
                    pOtherHero.IncinerateExpired();
                }
            }
        }
         
    }


    /// <summary>
    /// Unlike most handlers, fields start at 0: bonus type, position index and bonus id.
    /// </summary>
    void OnBonusSpawned(MsgPacket kData)
    {
        Skill.SkillTypes type = (Skill.SkillTypes)kData.GetInt(0);
        int pos = kData.GetInt(1);
        int bonusid = kData.GetInt(2);
        UIDebug.Log("OnBonusSpawned --> bonus_type = " + type + ", bonus_pos = " + pos + " bonus_id=" + bonusid);

        SpawnBonus(type, pos, bonusid);
    }

    /// <summary>
    /// The position index names a child of the current map's BonusPositions, so 3 finds the child
    /// called "3"; if none exists, Find returns null and reading its position throws.
    /// </summary>
    void SpawnBonus(Skill.SkillTypes eType, int iPos, int iBonusID, bool bInstant = false)
    {
        StartCoroutine(SpawnBonusSafe(m_pBonusPositions.Find(iPos + string.Empty).position, eType, iPos, iBonusID, bInstant));
    }

    /// <summary>
    /// Creates the pickup after a delay, or at once when bInstant is set, and registers it under
    /// the server's bonus id.
    /// </summary>
    IEnumerator SpawnBonusSafe(Vector3 kPos,Skill.SkillTypes eBonusType,int iPos,int iBonusID,bool bInstant)
    {
        if (!bInstant)
        {
            //lag compensation
            float fTimetoWait = 2.0f - Instance.GetRTT() / 1000.0f;
            if (fTimetoWait < 0.01f)
                fTimetoWait = 0.01f;
            yield return new WaitForSeconds(fTimetoWait);
        }
        // The effect name is "Bonus" followed by the bonus type name.
        Bonus.BonusTypes eType = Bonus.GetBonusType(eBonusType);
        Bonus pBonus = EffectsManager.Instance.AddEffect("Bonus" + eType, kPos).GetComponent<Bonus>();
        pBonus.BonusType = eType;
        pBonus.BonusID = iBonusID;
        // Registered only after the delay, so a BONUS_COLLECTED arriving during the wait finds
        // nothing and is dropped.
        m_kBonuses[iBonusID] = pBonus;
    }

    /// <summary>
    /// Sends "&lt;client id&gt;_&lt;bonus id&gt;"; the pickup is removed only when the server's
    /// BONUS_COLLECTED reply arrives.
    /// </summary>
    public void SendBonusCollect(Bonus pCollectedBonus)
    {
        m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.BONUS_COLLECTED, m_pClient.ID + "_" + pCollectedBonus.BonusID));
    }

    /// <summary>
    /// Field 0 is the collector's id and field 1 the bonus id; an unknown bonus id is logged and
    /// ignored.
    /// </summary>
    void OnBonusCollected(MsgPacket kData)
    {
        int id_whoCollected = kData.GetInt(0);
        int bonusid = kData.GetInt(1);
        UIDebug.Log("OnBonusCollected --> who collected = " + id_whoCollected + ", bonus_id = " + bonusid);
        Debug.Log("OnBonusCollected --> who collected = " + id_whoCollected + ", bonus_id = " + bonusid);


        Bonus pCollectedBonus = null;
        m_kBonuses.TryGetValue(bonusid, out pCollectedBonus);
        if (pCollectedBonus == null)
        {
            UIDebug.Log("BONUS NOT FOUND!!!!!!!!!!!!!!!!!!!!!!");
            return;
        }

        Hero pHeroWhoCollected = GetHero(id_whoCollected);
        //if pHeroWhoCollected is null , the user has disconnected/timedout/cheated/other

        if (pHeroWhoCollected != null && id_whoCollected == m_pClient.ID)
        {
            // it was THE Player who Collected
            ThePlayer.OnBonusCollected(pCollectedBonus); 
        }
        else
        {
            // it was ANOTHER player who Collected
            if (pHeroWhoCollected != null)
                pHeroWhoCollected.OnBonusCollected(pCollectedBonus);
        }

        // Removed and destroyed whoever collected it, even when the collector is no longer found.
        m_kBonuses.Remove(bonusid);
        Destroy(pCollectedBonus.gameObject);
    }

    /// <summary>
    /// Destroyed Unity objects compare equal to null, so entries already gone are skipped before
    /// the dictionary is emptied.
    /// </summary>
    void ClearBonuses()
    {
        foreach (var i in m_kBonuses)
        {
            if (i.Value != null)
                Destroy(i.Value.gameObject);
        }
        m_kBonuses.Clear();
    }

    /// <summary>
    /// Reports a hit detected on this client as "&lt;id&gt;_&lt;id&gt;_&lt;target id&gt;_&lt;skill
    /// int&gt;", with the client id in both of the first two fields.
    /// </summary>
    public void SendSkillHit(Skill.SkillTypes eSkill, Hero pTarget)
    {

        string strData = m_pClient.ID + "_" + m_pClient.ID + "_" + pTarget.HeroID + "_" + (int)eSkill;

        MsgPacket p = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.SKILL_HIT, strData);
        m_pClient.SendToServer(p);

        UIDebug.Log("sending skill hit " + eSkill + " target = " + pTarget.name + " target id = " + pTarget.HeroID);
    }


    /// <summary>
    /// Fields used: 1 caster, 2 target, 4 skill, 6 cooldown, 7 extra flags. The caster side updates
    /// cooldown and slot state, other casters may play a cast-end effect, and the hit is applied to
    /// the target if it is found.
    /// </summary>
    void OnSkillHit(MsgPacket kData)
    { 
        int caster = kData.GetInt(1);
        int target = kData.GetInt(2);
        Skill.SkillTypes eSkill = (Skill.SkillTypes)kData.GetInt(4);
        string custom = kData.GetField(7);
        bool blopSFX = custom[0] == '1';

        int iCooldown = kData.GetInt(6);
        Debug.Log("iCooldown = " + iCooldown);

        // An unknown skill type throws here before anything is applied.
        Skill pSkill = GetSkill(eSkill);
         
        
        UIDebug.Log("OnSkillHit --> id_caster " + caster + ", id_target = " + target + " skill = " + eSkill.ToString());
        Debug.Log("OnSkillHit --> id_caster " + caster + ", id_target = " + target + " skill = " + eSkill.ToString());

        // For the local caster a positive cooldown starts the slot's timer, and WaitingForServer
        // is cleared so skill slots accept input again.
        if (caster == m_pClient.ID)
        {
            if (iCooldown > 0)
            {
                UISkillSlot waitingForHit = GameHUD.FindSlotOfSkill(eSkill);

                if (waitingForHit != null)
                {
                    waitingForHit.TriggerCooldown(iCooldown);
                }
            }

            UISkillSlot.WaitingForServer = false;
        }

        // Another hero's cast-end effect is played on hit only for cast types other than Cast,
        // CastNoEndCast and InstantRequireEndCast.
        if (caster != m_pClient.ID && GetHero(caster) != null)
        {
            if (pSkill.SkillCastType != Skill.SkillCastTypes.Cast && pSkill.SkillCastType != Skill.SkillCastTypes.CastNoEndCast
                && pSkill.SkillCastType != Skill.SkillCastTypes.InstantRequireEndCast)
            {
                GetHero(caster).PlayCastEndEnemy(eSkill,GetHero(target));
            }
        }


        if (target == m_pClient.ID)
        {
            // it was THE Player who hitted
            ThePlayer.OnSkillHit(kData,pSkill);
        }
        else
        {
            // it was ANOTHER player who hitted
            Hero pHitted = GetHero(target);
            if (pHitted != null)
            {
                pHitted.OnSkillHit(kData,pSkill);
            }
        }

    }

    /// <summary>
    /// Sends only the client id and clears WaitingForServer at once instead of waiting for a reply.
    /// </summary>
    public void SendStopCast()
    {
        Debug.Log("SendStopCast");
        MsgPacket p = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.STOP_CAST, m_pClient.ID + string.Empty);

        m_pClient.SendToServer(p);

        UIDebug.Log("sending stop cast");

        UISkillSlot.WaitingForServer = false;
    }


    /// <summary>
    /// Stops another hero's cast; the local hero's own STOP_CAST echo returns early.
    /// </summary>
    void OnStopCast(MsgPacket kData)
    {
        int id = kData.ClientID();
        if (id == m_pClient.ID)
        {
            return; // this is already managed in update
        }

        UIDebug.Log("OnStopCast --> id " + id);


        Hero pHero = GetHero(id);
        if (pHero != null)
        {
            pHero.StopCasting();

            if (pHero == ThePlayer)
            {
                UISkillSlot.WaitingForServer = false;
            }
        }
    }

    /// <summary>
    /// Sends "&lt;id&gt;_&lt;target id or -1&gt;_&lt;skill int&gt;_&lt;pos&gt;_&lt;dir&gt;"; when
    /// the skill needs a target and none is given, nothing is sent.
    /// </summary>
    public void SendStartCast(Skill.SkillTypes eSpell, Hero pTarget,bool bRequireTarget,string skill_pos,string skill_dir)
    {
        int iTargetID = -1;
        if (pTarget != null)
        {
            iTargetID = pTarget.HeroID;
        }

        UIDebug.Log("sending start cast " + eSpell + " target is " + iTargetID);

        if (pTarget == null && bRequireTarget)
        {
            UIDebug.Log("SendStartCast -> target is null !!! , is required for skill --> " + eSpell);
            return;
        }


        string strData = m_pClient.ID + "_" + iTargetID + "_" + (int)eSpell + "_" + skill_pos + "_" + skill_dir;
        MsgPacket p = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.START_CAST, strData);

        m_pClient.SendToServer(p);
    }

    /// <summary>
    /// Fields used: 1 caster, 2 target, 3 skill, 4 cast time. The local hero starts casting even
    /// with no target; another hero's cast is shown only when both caster and target are found.
    /// </summary>
    void OnStartCast(MsgPacket kData)
    { 
        int startcast_player_id = kData.GetInt(1);
        int iTargetID = kData.GetInt(2); 
        Skill.SkillTypes eSpell = (Skill.SkillTypes)kData.GetInt(3);
        float cast_time = kData.GetFloat(4);

        UIDebug.Log("OnStartCast --> skill = " + eSpell + " id_caster " + startcast_player_id + ", id_target = " + iTargetID + "cast_time = " + cast_time);
        Debug.Log("OnStartCast --> skill = " + eSpell + " id_caster " + startcast_player_id + ", id_target = " + iTargetID + "cast_time = " + cast_time);

        if (startcast_player_id == m_pClient.ID)
        {
            // it was THE Player who casted
            Hero pTarget = GetHero(iTargetID);

            UIDebug.Log("Player start casting -> " + eSpell);
            ThePlayer.StartCast(eSpell, pTarget, cast_time);

            UISkillSlot.WaitingForServer = false;
        }
        else
        {
            // it was ANOTHER player who casted
            UIDebug.Log("another hero start casting -> " + eSpell);
            Debug.Log("another hero start casting -> " + eSpell);
            Hero pHeroCasted = GetHero(startcast_player_id);
            if (pHeroCasted != null)
            {
                Hero pTarget = GetHero(iTargetID);
                if (pTarget != null)
                {
                    pHeroCasted.StartCast(eSpell, pTarget, cast_time);
                }
            }
        }
    }

    /// <summary>
    /// Field 2 says whether the cast was allowed. A refused local cast only stops casting. Accepted
    /// casts carry skill, position, direction, caster mp, target and a target-required flag in
    /// fields 3 to 8, plus the cooldown in field 9 when the skill has one.
    /// </summary>
    void OnEndCast(MsgPacket kData)
    {
        int castEnded_heroid = kData.GetInt(1);
        bool bCanCast = kData.GetBool(2);

        // Cleared for every END_CAST about the local hero, refused or not.
        if(castEnded_heroid == m_pClient.ID)
        {
            UISkillSlot.WaitingForServer = false;
        }

        if (!bCanCast && castEnded_heroid == m_pClient.ID)
        {
            UIDebug.Log("cannot cast ");
            ThePlayer.StopCasting();
            return;
        }

        Skill.SkillTypes eSpell = (Skill.SkillTypes)kData.GetInt(3);
        string spellpos = kData.GetField(4);
        string spelldir = kData.GetField(5); 
        int casterMp = kData.GetInt(6);
        int targetid = kData.GetInt(7);
        bool heroEnded_requireTarget = kData.GetBool(8);

        Skill pSkill = GetSkill(eSpell);
        if (castEnded_heroid == m_pClient.ID)
        {
            Hero pTargetHero = GetHero(targetid);

            // Field 9 is read only for skills with a cooldown.
            if(pSkill.HasCooldown)
            {
                int iCooldown = kData.GetInt(9);
                
                UISkillSlot pWaitingForHit = GameHUD.FindSlotOfSkill(eSpell);

                if (pWaitingForHit != null)
                {
                    pWaitingForHit.TriggerCooldown(iCooldown);
                }
            }

            UIDebug.Log("Player end cast spell -> " + eSpell + " require_target = " +heroEnded_requireTarget + " id target = " + targetid);
            ThePlayer.CastSkill(eSpell, pTargetHero,heroEnded_requireTarget, spellpos,spelldir);
            ThePlayer.StopCasting();
            ThePlayer.UpdateMp(casterMp);
        }
        else
        {
            UIDebug.Log("another hero end cast spell -> " + eSpell + " against " + targetid);
            Hero pCaster = GetHero(castEnded_heroid);
            if (pCaster != null)
            {
                pCaster.CastSkill(eSpell, GetHero(targetid), heroEnded_requireTarget, spellpos, spelldir);
                pCaster.StopCasting();
            }
        }
    }


    /// <summary>
    /// This button logs in as SHAMAN.
    /// </summary>
    public void OnFiremageClick()
    {
        OnLoginWithPlayerClass(Hero.HeroClasses.SHAMAN);
    }

    /// <summary>
    /// This button logs in as WIZARD.
    /// </summary>
    public void OnFrostWizardClick()
    {
        OnLoginWithPlayerClass(Hero.HeroClasses.WIZARD);
    }

    public void OnPriestClick()
    {
        OnLoginWithPlayerClass(Hero.HeroClasses.PRIEST);
    }

    public void OnWarlockClick()
    {
        OnLoginWithPlayerClass(Hero.HeroClasses.WARLOCK);
    }

    public void OnSorcererClick()
    {
        OnLoginWithPlayerClass(Hero.HeroClasses.SORCERER);
    }
    
    /// <summary>
    /// Selects the class, shows the connecting view and connects; the class itself is sent later,
    /// when the server's START packet reaches OnPlayerInitialize.
    /// </summary>
    void OnLoginWithPlayerClass(Hero.HeroClasses eClass)
    {
        SelectClass(eClass);
        LoginMenu.ShowConnecting();
        m_pClient.Connect(null);
    }

    /// <summary>
    /// For this client it resets the stage and returns to the login menu in connecting state; for
    /// anyone else it removes that hero.
    /// </summary>
    void OnDisconnect(MsgPacket kData)
    {
        int player = kData.ClientID();
        if (player == m_pClient.ID)
        {
            UIDebug.Log("disconnected ... packet= = " + kData.ToString());
            gameplayStarted = false;
            ThePlayer.PlayerDisconnected();
            ClearStage();
            Stage.SetActive(false);

            this.ShowMenu<UILoginMenu>();
            LoginMenu.ShowConnecting();
        }
        else
        {
            DestroyPlayer(player);
        }
    }

    /// <summary>
    /// Shows the feedback overlay with the message; HideAll turns it off again.
    /// </summary>
    public void ShowInAppFeedbackMenu(string strMessage,bool bContinueButton)
    {
        InappFeedbackUI.gameObject.SetActive(true);
        InappFeedbackUI.InfoText.text = strMessage;
    }


    /// <summary>
    /// This client's id returns ThePlayer; other ids are searched linearly in m_kHeroes and give
    /// null when absent.
    /// </summary>
    public Hero GetHero(int id)
    {
        if (id == m_pClient.ID)
            return ThePlayer;

        for (int i = 0; i < m_kHeroes.Count; i++)
        {
            Hero h = m_kHeroes[i];
            if (h.HeroID == id)
                return h;
        }
        return null;
    }


    void ClearTowers()
    {
    }


    /// <summary>
    /// Returns to menu state after a match or disconnect. Time scale goes back to 1 in case the end
    /// slow motion was running; other heroes, bonuses and effects are removed, UI hidden, the local
    /// hero deactivated, and SetupCamera(true) shows the main menu.
    /// </summary>
    void ClearStage()
    {
        Time.timeScale = 1.0f;
        ClearPlayers();
        ClearBonuses();
        ClearTowers();

        EffectsManager.Instance.ClearEffects();


        HideAll();
        gameplayStarted = false;
        ThePlayer.IsPlaying = false;
        ThePlayer.gameObject.SetActive(false);
        UIDebug.ClearClassIcons();
        SetupCamera(true);
        ChestOpenMenu.Chest3d.SetActive(false);
    }

    /// <summary>
    /// Destroys each other hero and empties the list; ThePlayer is not in it, so it survives.
    /// </summary>
    void ClearPlayers()
    {
        for (int i = 0; i < m_kHeroes.Count; i++)
        {
            Destroy(m_kHeroes[i].gameObject);
        }
        m_kHeroes.Clear();
    }

    /// <summary>
    /// Removes only the first hero with the id; returning right after Remove keeps the loop from
    /// continuing over the changed list.
    /// </summary>
    void DestroyPlayer(int id)
    {
        for (int i = 0; i < m_kHeroes.Count; i++)
        {
            Hero h = m_kHeroes[i];
            if (h.HeroID == id)
            {
                m_kHeroes.Remove(h);
                Destroy(h.gameObject);
                return;
            }
        }
    }


    public bool IsConnected()
    {
        if (m_pClient != null && m_pClient.IsConnected)
            return true;
        return false;
    }

    /// <summary>
    /// Does nothing before Start creates the client. Otherwise it closes the connection, clears the
    /// stage and shows the login menu in connecting state.
    /// </summary>
    public void Disconnect()
    {
        if (m_pClient == null)
            return;


        m_pClient.Disconnect("disconnect request from game");
        ClearStage();
        this.ShowMenu<UILoginMenu>();
        LoginMenu.ShowConnecting();
        
    }

    /// <summary>
    /// Also true while waiting for a match, since OnWaitingForMatch sets the same flag.
    /// </summary>
    public bool IsMatchingOrPlaying()
    {
        return gameplayStarted;
    }


    public int GetUsersOnlineCount()
    {
        return m_pClient.GetUsersOnlineCount();
    }

    public int GetUsersInMatchmakingCount()
    {
        return m_pClient.GetUsersInMatchmakingCount();
    }

    public int GetUsersPlayingCount()
    {
        return m_pClient.GetUsersPlayingCount();
    }
    /// <summary>
    /// START handler: for this client it sends the class selection and saves the device id, unless
    /// the local hero is already initialized.
    /// </summary>
    void OnPlayerInitialize(MsgPacket kData)
    {
        if (m_pClient.ID == kData.ClientID())
        {
            if (ThePlayer.IsInitialized())
                return;

            Debug.Log("OnPlayerInitialize");
            Debug.Log("Initializing player");
            SendClass();
            if (!ENABLE_BOT_SESSION)
            {
                PlayerPrefs.SetString("UDID", UDID);
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// CLASS_CONFIRM: field 2 class, 3 host, 4 global cooldown, 5 daily reward flag, 6 free gold
    /// seconds, 7 free gold amount, 8 gold fee. It then starts in-app purchases, shows the main
    /// menu, marks the first login done, enables the stage, initializes the local hero from the
    /// same packet and signs in to Google Play services.
    /// </summary>
    void OnClassDataReceived(MsgPacket kData)
    {
        Hero.HeroClasses eClass = (Hero.HeroClasses)kData.GetInt(2);

        CurrentHost = kData.GetField(3);
        UIDebug.Log("Connected to instance " + CurrentHost);
        GLOBAL_COOLDOWN = kData.GetFloat(4);

        bool bDailyRewardAvailable = kData.GetInt(5) > 0;
        int iFreeGoldSecondsLeft = kData.GetInt(6);
        FREE_GOLD_AMOUNT = kData.GetInt(7);
        GOLD_FEE = kData.GetInt(8);

        PlayerData.DailyRewardAvailable = bDailyRewardAvailable;
        PlayerData.FreeGoldSecondsLeft = iFreeGoldSecondsLeft;
        ShopPanel.FreeGoldButton.UpdateTimerText(PlayerData.FreeGoldSecondsLeft);

        if(bDailyRewardAvailable)
        {
            Debug.LogWarning(">>>>>>>>>>>>> DAILY REWARD IS AVAILABLE!");
        }
        if (PlayerData.FreeGoldAvailable)
        {
            Debug.LogWarning(">>>>>>>>>>>>> FREE GOLD IS AVAILABLE!");
        }
        WoW_InAppManager.Instance.Initialize();
        Debug.LogWarning("OnClassDataReceived ----> " + eClass);
        SelectClass(eClass);
        this.ShowMenu<UIMain>();
        PlayerPrefs.SetInt("FirstLogin", 0);

        Stage.SetActive(true);
        ThePlayer.InitializeThePlayer(kData);

        GooglePlayServices.LogIn();
    }

    /// <summary>
    /// CLASS_SELECT data is "&lt;id&gt;_&lt;client version&gt;_&lt;device
    /// id&gt;_&lt;nickname&gt;_&lt;class name&gt;"; the class is sent by name, not by number.
    /// </summary>
    void SendClass()
    {
        Debug.Log("m_pClient.ID " + m_pClient.ID);
        if (Instance.ThePlayer.HeroClass == Hero.HeroClasses.ALL_CLASSES
            || Instance.ThePlayer.HeroClass == Hero.HeroClasses.NO_CLASS)
        {
            Instance.ThePlayer.HeroClass = Hero.HeroClasses.WIZARD;
        }

        MsgPacket p = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.CLASS_SELECT,
                                        m_pClient.ID + "_" +
                                        GameClient.CLIENT_VERSION + "_" +
                                        UDID + "_" +
                                        Nickname + "_" +
                                        Instance.ThePlayer.HeroClass.ToString());
        m_pClient.SendToServer(p);
        UIDebug.Log("sending my class ... " + Instance.ThePlayer.HeroClass);
    }


    /// <summary>
    /// Sets gameplayStarted already while waiting, so IsMatchingOrPlaying is true during
    /// matchmaking. Field 1 is the mode and field 2 the name of the map child.
    /// </summary>
    void OnWaitingForMatch(MsgPacket kData)
    {
        if (kData.ClientID() != m_pClient.ID)
        {
            return;
        }
        gameplayStarted = true;

        GameplayTypes type = (GameplayTypes)kData.GetInt(1);
        string env = kData.GetField(2);
        UIDebug.Log("OnWaitingForMatch ---> gameplay=" + type + " map=" + env);

        ChangeEnvironment(type, env); 
    }

    public string GetCurrentMapName()
    {
        return m_strCurrentEnv;
    }
     
    /// <summary>
    /// Activates the map child named strEnv under Enviroment and reads its SpawnPositions and
    /// BonusPositions again. The same mode and map return early.
    /// </summary>
    public void ChangeEnvironment(GameplayTypes eGameplay, string strEnv)
    {
        if (eGameplay == m_eCurrentGameplay && strEnv == m_strCurrentEnv)
        {
            return;
        }

        m_eCurrentGameplay = eGameplay;
        m_strCurrentEnv = strEnv;
        
        Transform activeEnv = GameUtils.ActivateChild(Enviroment.transform, m_strCurrentEnv);

        m_pSpawnPositions = activeEnv.Find("SpawnPositions"); 
        m_pBonusPositions = activeEnv.Find("BonusPositions");
    }


    /// <summary>
    /// Spawn points are children of SpawnPositions named "&lt;team name&gt;/&lt;index&gt;", or just
    /// "&lt;index&gt;" for a hero with no team; for example index 2 in a team gives "&lt;team
    /// name&gt;/2".
    /// </summary>
    void SetStartPosition(Hero pHero, int iPos)
    {
        UIDebug.Log(pHero.HeroID + " pos is " + iPos);


        string team = pHero.GetTeam() == Hero.PlayerTeams.None ? string.Empty : pHero.GetTeam().ToString() + "/";
        Debug.Log(pHero.Nickname +  " SetStartPosition team is " + team + string.Empty + iPos);
        Vector3 pos = m_pSpawnPositions.Find(team + iPos).position;

        pHero.SetStartPosition(iPos, pos);
    }

    /// <summary>
    /// Builds the match roster from MATCH_START's user list. Each record holds name, id, class int,
    /// team int, start index and rating joined by '$', and each record ends with '|'. Example:
    /// "Ann$3$1$0$2$1200|Bob$4$0$1$0$1100|" splits into three parts, the last empty, so the loop
    /// stops one short and reads two heroes.
    /// </summary>
    void CreateHeroesFromString(string strMatchUsers)
    {
        m_kHeroes.Clear();

        string[] datas = strMatchUsers.Split('|');
        for (int i = 0; i < datas.Length - 1; i++)
        {
            string[] info = datas[i].Split('$');
            string strName = info[0];
            int id = int.Parse(info[1]);
            Hero.HeroClasses eClass = (Hero.HeroClasses)int.Parse(info[2]);
            Hero.PlayerTeams eTeam = (Hero.PlayerTeams)int.Parse(info[3]);
            int iStartPos = int.Parse(info[4]);
            int iRating = int.Parse(info[5]);

            Debug.LogWarning("player team is " + eTeam);

            // The local hero takes rank, team and saved nickname from its record and is revived in
            // place; other records get a new hero from HeroPrefab.
            if (id == m_pClient.ID)
            {
                ThePlayer.Rank = iRating;
                ThePlayer.SetTeam(eTeam);
                ThePlayer.SetName(Nickname);
                UIDebug.Log("!!!!! you are in team " + eTeam);


                ThePlayer.Revive();
                ThePlayer.IsPlaying = true;
                SetStartPosition(ThePlayer, iStartPos);
            }
            else
            {
                Hero pNewHero = Instantiate(HeroPrefab, Vector3.zero, Quaternion.identity).GetComponent<Hero>(); 
                pNewHero.Initialize(strName,id, eClass, eTeam,iRating);
                m_kHeroes.Add(pNewHero);
                SetStartPosition(pNewHero, iStartPos); 
                UIDebug.Log("added hero with id " + id + " class = " + eClass + " team = " + eTeam); 
            }
        }

        // Runs after the loop, once every hero exists and the local hero's team is set.
        for (int i = 0; i < m_kHeroes.Count; i++)
        {
            Hero h = m_kHeroes[i];
            h.RefreshPlayerType();
            h.Revive();
            h.IsPlaying = true;
        }


        GameHUD.PlayerLabel.Init(ThePlayer);

        // Every label is hidden first, then one is shown per ally and per enemy in list order; a
        // side with more heroes than labels indexes past the array.
        for (int i = 0; i < GameHUD.AllyLabels.Length; i++)
            GameHUD.AllyLabels[i].gameObject.SetActive(false);

        for (int i = 0; i < GameHUD.EnemyLabels.Length; i++)
            GameHUD.EnemyLabels[i].gameObject.SetActive(false);

        var friendly = GetAlliedHeroes();
        for (int i = 0; i < friendly.Count; i++)
        {
            GameHUD.AllyLabels[i].gameObject.SetActive(true);
            GameHUD.AllyLabels[i].Init(friendly[i]);
        }

        var enemy = GetEnemyHeroes(); 
        for (int i = 0; i < enemy.Count; i++)
        {
            GameHUD.EnemyLabels[i].gameObject.SetActive(true);
            GameHUD.EnemyLabels[i].Init(enemy[i]);
        }


        // GetRandomOpponent returns the first enemy in list order, so the local hero turns toward
        // that hero.
        ThePlayer.RotateImmediately(GetRandomOpponent().transform.position);
    }

    /// <summary>
    /// Filters other heroes by PlayerType, so the result depends on RefreshPlayerType having run;
    /// null or destroyed entries are skipped.
    /// </summary>
    public List<Hero> GetAlliedHeroes()
    {
        List<Hero> friendly = new List<Hero>();
        for (int i = 0; i < m_kHeroes.Count; i++)
        {
            Hero h = m_kHeroes[i];
            if (h != null && h.PlayerType == Hero.PlayerTypes.FriendlyPlayer)
            {
                friendly.Add(h);
            }
        }
        return friendly;
    }
     
    public List<Hero> GetEnemyHeroes()
    {
        List<Hero> enemies = new List<Hero>();
        for (int i = 0; i < m_kHeroes.Count; i++)
        {
            Hero h = m_kHeroes[i];
            if (h != null && h.PlayerType == Hero.PlayerTypes.Enemy)
            {
                enemies.Add(h);
            }
        }
        return enemies;
    }

    public bool IsGameplayStarted()
    {
        return gameplayStarted;
    }

    /// <summary>
    /// Starts a match: resets the heartbeat and end flag, scores and kill counts, stores the class
    /// progress for the results screen, stops a pending end sequence, enables input after a 0.5 s
    /// pause, builds heroes, switches to the match camera and HUD, clears targeting and reports
    /// potion achievements.
    /// </summary>
    void OnMatchStart(MsgPacket kData)
    {
        lastGameUpdateReceived = Time.time;
        gameEndedReceived = false;
        int id_room = kData.GetInt(1);
        GameplayTypes eGameplay = (GameplayTypes)kData.GetInt(2);
        string users = kData.GetField(3);

        int startingPoints = kData.GetInt(4);

        GameHUD.ScoreCounterPlayer.Init(startingPoints);
        GameHUD.ScoreCounterEnemy.Init(startingPoints);
        GameHUD.ResetPoints();

        ThePlayer.ResetKillsAndDeaths();


        // Captures experience, experience needed and level before the match so the results menu
        // can compare them with the rewards.
        GameResultsMenu.SaveInfoForReward(GetCurrentHeroClassData().Exp,
                                          GetCurrentHeroClassData().ExpNext,
                                          GetCurrentHeroClassData().Level);

        // Keeps the map chosen by WAITING_FOR_MATCH and updates only the mode.
        Instance.ChangeEnvironment(eGameplay, m_strCurrentEnv);

        ThePlayer.gameObject.SetActive(true);

        Debug.LogWarning("OnMatchStart id_room =" + id_room + " gameplay = " + eGameplay + " users = " + users);
        UIDebug.Log("OnMatchStart id_room =" + id_room + " gameplay = " + eGameplay + " users = " + users);

        if (m_pGameEndedCouroutine != null)
        {
            StopCoroutine(m_pGameEndedCouroutine);
            m_pGameEndedCouroutine = null;
        }

        HideRespawnMenu();
        // For the first 0.5 s UpdateInput ignores the mouse.
        AvoidInputFor(0.5f);
        InputsEnabled = true;
        CreateHeroesFromString(users);
        gameplayStarted = true;

        SetupCamera(false);
        ThePlayer.RefreshClass();

        TargetMarker.SetActive(false);
		GameHUD.HideTarget();
		ThePlayer.SetTarget(null);

        GameCam.SnapInstant();

        // The pot flags come from RequestMatch: any one chosen reports the alchemy achievement,
        // all three also report the boosted one.
        if(MainMenu.SelectedPot1 || MainMenu.SelectedPot2 || MainMenu.SelectedPot3)
        {
            if(MainMenu.SelectedPot1 && MainMenu.SelectedPot2 && MainMenu.SelectedPot3)
            {
                GooglePlayServices.AchievementCompleted("achievement_uberboosted");
            }
            GooglePlayServices.AchievementCompleted("achievement_magic_alchemy");
        }

        GameHUD.ShowGameStarted();

        GameAudioManager.Instance.PlaySound("recharged", 0.5f);
        UIGameHUD.numTimesClickedLeave = 0;
    }

    /// <summary>
    /// Sends "&lt;id&gt;_&lt;mode name&gt;_&lt;nickname&gt;_&lt;class&gt;_&lt;pots&gt;". Each pot
    /// counts only when chosen in the menu and in stock, and the stored flags are read again at
    /// match start.
    /// </summary>
    public void RequestMatch()
    {
        UIDebug.Log("RequestMatch : " + m_eCurrentGameplay + " with nick " + ThePlayer.Nickname);
        
        string[] opt = new string[3];
        MainMenu.SelectedPot1 = MainMenu.PotSelection_Xp.IsSelected() && PlayerData.PotXp > 0;
        MainMenu.SelectedPot2 = MainMenu.PotSelection_Hp.IsSelected() && PlayerData.PotHp > 0;
        MainMenu.SelectedPot3 = MainMenu.PotSelection_Pw.IsSelected() && PlayerData.PotPw > 0;
        if (MainMenu.SelectedPot1)
        {
            opt[0] = "1";
        }
        else
        {
            opt[0] = "0";
        }


        if (MainMenu.SelectedPot2)
        {
            opt[1] = "1";
        }
        else
        {
            opt[1] = "0";
        }


        if (MainMenu.SelectedPot3)
        {
            opt[2] = "1";
        }
        else
        {
            opt[2] = "0";
        }

        // Example: Xp and Pw chosen and in stock give "101".
        string custom = opt[0] + opt[1] + opt[2];


        MsgPacket p = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.MATCH_REQUEST, m_pClient.ID + "_"
                                                                                       + m_eCurrentGameplay.ToString() + "_"
                                                                                       + ThePlayer.Nickname + "_"
                                                                                       + ThePlayer.HeroClass + "_"
                                                                                       + custom);
        m_pClient.SendToServer(p);
    }

    /// <summary>
    /// Clears locally at once; if the server then replies with MATCH_LEFT for this client,
    /// ClearStage runs again.
    /// </summary>
    public void LeaveMatch()
    {
        MsgPacket p = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.MATCH_LEAVE, m_pClient.ID + string.Empty);
        m_pClient.SendToServer(p);
        gameplayStarted = false;
        UIDebug.Log("leaving match..");
        ClearStage();
    }

    /// <summary>
    /// For this client it resets to menus; for anyone else only that hero is removed and the match
    /// goes on.
    /// </summary>
    void OnMatchLeft(MsgPacket kData)
    {
        int id_whoLeft = kData.ClientID();
        UIDebug.Log("OnMatchLeft -> id_whoLeft = " + id_whoLeft);

        if (id_whoLeft == m_pClient.ID)
        {
            gameplayStarted = false;
            UIDebug.Log("You have left the match! " + id_whoLeft);
            ClearStage();
        }
        else
        {
            UIDebug.Log("Your opponent left the match! " + id_whoLeft);
            DestroyPlayer(id_whoLeft);
        }
    }


    /// <summary>
    /// Sends "&lt;client id&gt;_&lt;chat id&gt;"; the iHeroID argument is not part of the packet.
    /// </summary>
    public void SendChat(int iHeroID, int iChatID)
    {
        MsgPacket p = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.CHAT, m_pClient.ID + "_" + iChatID);
        m_pClient.SendToServer(p);
    }

    /// <summary>
    /// Other heroes show the chat; this client's own echo is ignored.
    /// </summary>
    void OnChat(MsgPacket kData)
    {
        int id = kData.ClientID();
        int iChatID = kData.GetInt(1);

        if (id == m_pClient.ID)
            return;// not implemented for player

        Hero pHero = GetHero(id);
        if (pHero != null)
            pHero.Chat(iChatID);
    }
    /// <summary>
    /// An open menu is left as is; otherwise turning it off and on runs its enable logic again.
    /// </summary>
    public void ShowRespawnMenu()
    {
        if (RespawnUI.gameObject.activeSelf)
            return;
        RespawnUI.gameObject.SetActive(false);
        RespawnUI.gameObject.SetActive(true);
    }
    public void HideRespawnMenu()
    {
        if (RespawnUI != null)
            RespawnUI.gameObject.SetActive(false);
    }
    public void SendRespawnRequest()
    {
        MsgPacket p = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.RESPAWN, m_pClient.ID + string.Empty);
        m_pClient.SendToServer(p);
    }

    /// <summary>
    /// A denied respawn is logged and dropped only for the local hero; for found heroes field 2 is
    /// the new start index, then the respawn menu closes for this client.
    /// </summary>
    void OnRespawn(MsgPacket kData)
    {
        int id = kData.ClientID();
        bool bAllowed = kData.GetBool(1);
        if (id == m_pClient.ID && !bAllowed)
        {
            UIDebug.Log(kData.ToString());
            UIDebug.LogError("my respawn denied!");
            return;
        }

        Hero pHero = GetHero(id);
        if (pHero != null)
        {
            int iStartPos = kData.GetInt(2);
            SetStartPosition(pHero, iStartPos);
            pHero.Respawn();
        }

        if (id == m_pClient.ID) {
            HideRespawnMenu();
        }


    }

    /// <summary>
    /// Sends the ground position as x and z with two decimals and the invariant culture, so the
    /// decimal mark is always '.', followed by RTT. Example: id 5 at (12.5, 0, -3) with RTT 80
    /// gives "5_12.50_-3.00_80".
    /// </summary>
    public void SendPosition(Vector3 kPos, Vector3 kDest)
    {
        if (m_pClient == null)
            return;

        string x = kPos.x.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
        string y = kPos.z.ToString("F2", System.Globalization.CultureInfo.InvariantCulture); 


        string strData = m_pClient.ID + "_";
        strData += x + "_";
        strData += y + "_";

        strData += m_pClient.RTT;


        MsgPacket p = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.MOVE, strData);
        m_pClient.SendToServer(p);
    }

    /// <summary>
    /// Only x and z travel, so the hero keeps its own height; field 3 is passed to Move as the back
    /// ping, and this client's own moves are ignored.
    /// </summary>
    void OnMove(MsgPacket kData)
    {
        int id = kData.ClientID();
        if (id == m_pClient.ID)
            return;// not implemented for player

        float x = kData.GetFloat(1);
        float y = kData.GetFloat(2);
        float backPing = kData.GetInt(3);

        Hero pHero = GetHero(id);
        if (pHero != null)
        {
            pHero.Move(new Vector3(x, pHero.transform.position.y, y),backPing);
        }

    }

	System.Collections.IEnumerator AttackServer()
    {
        while (true)
        {
            SendChat(m_pClient.ID, 2);
            yield return new WaitForEndOfFrame();
        }
    }


    /// <summary>
    /// Counts down only while connected, one step per second. The timer is set to 0 instead of
    /// reduced by 1, so leftover fractions are dropped; the seconds may go below zero, which
    /// FreeGoldAvailable treats as available.
    /// </summary>
    void UpdateFreeGoldTimer()
    {
        if (!IsConnected())
            return;

        m_fSecondsTimer += Time.deltaTime;
        if(m_fSecondsTimer >= 1.0f)
        {
            m_fSecondsTimer = 0.0f;
            PlayerData.FreeGoldSecondsLeft--; 
            ShopPanel.FreeGoldButton.UpdateTimerText(PlayerData.FreeGoldSecondsLeft);
        }
    }

    /// <summary>
    /// fearPosTimer is the Time.time of the last random fear step and fearPosNext the delay until
    /// the next one.
    /// </summary>
    float fearPosTimer = -1.0f;
    float fearPosNext = 0.0f;


    Vector3 m_SkillShotPosition = Vector3.zero;

    /// <summary>
    /// Per-frame order: free gold timer, delayed panel hide, HUD visible only while ThePlayer is
    /// playing, mouse input, then connection checks.
    /// </summary>
    void Update()
    {

        UpdateFreeGoldTimer();

        UpdatePanels();

        if (ThePlayer != null)
        {
            GameHUD.gameObject.SetActive(ThePlayer.IsPlaying);
        }

        
        UpdateInput();
    

        // only while connected, so that a lasting condition disconnects once, not every frame
        if (IsConnected())
        {
            if (m_pClient.RTT > MAX_LAG_AMOUNT)
            {
                Debug.LogWarning("disconnected for lag!");
                Disconnect();
            }

            // During play, 4 s since the last GAME_UPDATE or match start counts as a broken room.
            if (ThePlayer.gameObject.activeSelf && ThePlayer.IsPlaying && Time.time - lastGameUpdateReceived > 4.0f)
            {
                Debug.LogWarning("disconnected room is broken!");
                Disconnect();
            }

            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.LogWarning("network not reachable!");
                Disconnect(); 
            }
        }
    }

    /// <summary>
    /// Starts aiming with the chosen slot; directional skills also stop casting and movement first.
    /// LateUpdate then draws the indicator and waits for the mouse release.
    /// </summary>
    public void WaitForSkillshot(UISkillSlot pSelectedSkillSlot)
      {
          m_pSkillshot = pSelectedSkillSlot;
          WaitForSkillshotInput = true;
          if (pSelectedSkillSlot.GetSkill().SkillshotType == Skill.SkillShotTypes.DirectionalRadial)
          {
              ThePlayer.StopCasting();
              ThePlayer.StopMoving(true);
          }
       }

        public Vector3 GetSkillShotPosition()
        {
            return m_SkillShotPosition;
        }

     /// <summary>
     /// A null argument, as LateUpdate passes, always cancels a pending aim.
     /// </summary>
     public void ResetSkillshotIfDifferent(UISkillSlot pSelectedSkillSlot)
     {
         if(m_pSkillshot != null)//already waiting for a skillshot
         {
             // i clicked on another skill slot , 
             if (pSelectedSkillSlot != m_pSkillshot) 
             {
                 WaitForSkillshotInput = false;
                 m_pSkillshot = null; 
             }
         }
     }

     /// <summary>
     /// Confirms the aim. An out-of-range aim is refused and aiming goes on, except for directional
     /// skills, which skip the range check. On success the indicators are hidden, the slot is
     /// clicked while SkillshotReady is raised, input pauses 0.2 s and the global cooldown starts.
     /// </summary>
     public void SkillshotInputDone()
     {
         if (m_pSkillshot == null)
             return;



         if (m_pSkillshot.GetSkill().SkillshotType != Skill.SkillShotTypes.DirectionalRadial)
         {
             float dist = Vector3.Distance(m_SkillShotPosition, ThePlayer.transform.position);
             bool tooFar = dist > m_pSkillshot.GetSkill().SkillRangeForSkillshot;

             if (tooFar)
                 return;
         }
        
         Debug.Log("SkillshotInputDone!");

         WaitForSkillshotInput = false;
         Skillshot_Circle_Ok.SetActive(false);
         SkillshotReady = true;
         m_pSkillshot.OnSkillSlotClick();
         m_pSkillshot = null;
         SkillshotReady = false;
         ThePlayer.AoeRange.SetActive(false);
         Skillshot_Circle_TooFar.SetActive(false);
         Skillshot_Directional.SetActive(false);

         AvoidInputFor(0.2f);

         UISkillSlot.TriggerGlobalCD();
     }

     UISkillSlot m_pSkillshot;
     public GameObject Skillshot_Circle_Ok;
     public GameObject Skillshot_Circle_TooFar;
     public GameObject Skillshot_Directional;

     /// <summary>
     /// Handles skillshot aiming after Update each frame. A left release in range confirms; a right
     /// release only cancels when out of range; then the circle or directional indicator follows
     /// the mouse. With no pending aim, or a dead hero, all indicators are hidden.
     /// </summary>
     void LateUpdate()
     {
         if (ThePlayer == null)
             return;

         bool bTooFar = false;
         if(m_pSkillshot != null)
         {
             float dist = Vector3.Distance(m_SkillShotPosition, ThePlayer.transform.position);
             bTooFar = dist > m_pSkillshot.GetSkill().SkillRangeForSkillshot;
         }

         // Directional aims have no range limit.
         if (m_pSkillshot != null && m_pSkillshot.GetSkill().SkillshotType == Skill.SkillShotTypes.DirectionalRadial)
             bTooFar = false;

         if(!bTooFar && Input.GetMouseButtonUp(0))
         {
             if (WaitForSkillshotInput && m_pSkillshot != null)
             {
                 SkillshotInputDone();
                 return;
             }
         }
         else if(Input.GetMouseButtonUp(1))
         {
             if (m_pSkillshot != null && bTooFar)
             {
                 ResetSkillshotIfDifferent(null);
                 ThePlayer.AoeRange.SetActive(false);
                 Skillshot_Circle_TooFar.SetActive(false);
                 Skillshot_Directional.SetActive(false);
                 return;
             }
         }

         if(m_pSkillshot != null && !ThePlayer.IsDead())
         {
             Marker.SetActive(false);

       

             //USING CIRCLE
             if(m_pSkillshot.GetSkill().SkillshotType == Skill.SkillShotTypes.Circle)
             {
                 Skillshot_Directional.SetActive(false);
                 ThePlayer.AoeRange.SetActive(true);
                 if (bTooFar)
                 {
                     Skillshot_Circle_Ok.SetActive(false);
                     Skillshot_Circle_TooFar.SetActive(true);
                 }
                 else
                 {
                     Skillshot_Circle_Ok.SetActive(true);
                     Skillshot_Circle_TooFar.SetActive(false);
                 }
 
 
                 RaycastHit hit;
                 Ray ray = mainCam.ScreenPointToRay(Input.mousePosition);
                 // The circle moves only when the ray, limited to InputsMask2 and 100 units, hits
                 // an object whose name contains "Ground"; the 0.2 lift keeps it above the
                 // surface.
                 if (Physics.Raycast(ray, out hit, 100, (int)InputsMask2))
                 {
                     if (hit.transform.name.Contains("Ground"))
                     {
                         Vector3 pos = hit.point + (Vector3.up * 0.2f);
                         Skillshot_Circle_Ok.transform.position = pos;
                         Skillshot_Circle_TooFar.transform.position = pos;
                         m_SkillShotPosition = pos;
                     }
                 }
             }
             else if (m_pSkillshot.GetSkill().SkillshotType == Skill.SkillShotTypes.DirectionalRadial)
             {
                 Skillshot_Directional.SetActive(true);
 
                 // Directional aim intersects the mouse ray with a horizontal plane through the
                 // hero instead of colliders, so any pointer position that meets the plane gives
                 // an aim point.
                 Plane playerPlane = new Plane(Vector3.up, ThePlayer.HeroContainer.transform.position);
                 Ray ray = CameraManager.Instance.Cam.ScreenPointToRay(Input.mousePosition);
                 float hitdist = 20.0f;
                 if (playerPlane.Raycast(ray, out hitdist))
                 {
                     Vector3 targetPoint = ray.GetPoint(hitdist);
                     Skillshot_Directional.transform.position = ThePlayer.HeroContainer.transform.position;

                     Quaternion newRot1 = Quaternion.LookRotation(targetPoint - ThePlayer.HeroContainer.transform.position);
                     Vector3 direction = targetPoint;
                     m_SkillShotPosition = targetPoint;
                     direction = new Vector3(direction.x, Skillshot_Directional.transform.position.y, direction.z);
                     Vector3 relativePos = (Skillshot_Directional.transform.position - direction) * -1;
                     Quaternion toRot = Skillshot_Directional.transform.rotation;
                     if (relativePos.magnitude > 0.0f)
                     {
                         toRot = Quaternion.LookRotation(relativePos);
                         toRot = new Quaternion(Skillshot_Directional.transform.rotation.x,
                                                    toRot.y,
                                                    Skillshot_Directional.transform.rotation.z,
                                                    toRot.w);
                     }

                     // The hero turns to face the aim point while aiming.
                     ThePlayer.HeroContainer.transform.rotation = newRot1;
                     Skillshot_Directional.transform.rotation = toRot;
                 }
             }
         }
         else
         {
             Skillshot_Circle_Ok.SetActive(false);
             ThePlayer.AoeRange.SetActive(false);
             Skillshot_Directional.SetActive(false);
         }
     }


     /// <summary>
     /// Start time and length of the current input pause; -1 and 0 mean no pause.
     /// </summary>
     float dontTakeInputTimer = -1.0f;
     float dontTakeInputTimeAmount = 0.0f;

     /// <summary>
     /// Opens a window in which UpdateInput ignores the mouse; a new call replaces a running one.
     /// Example: called at Time.time 20 with 0.5, input is read again once Time.time reaches 20.5.
     /// </summary>
     public void AvoidInputFor(float fSeconds)
     {
         dontTakeInputTimer = Time.time;
         dontTakeInputTimeAmount = fSeconds;
     }

    bool canReactivateMarker = true;

    /// <summary>
    /// Click-to-move and click-to-target for the local hero during gameplay. Checks run in order:
    /// input enabled, gameplay started, pause window, hero present, fear. Holding over UI pauses
    /// input 0.05 s; a fresh press on a living, visible other hero targets it; otherwise holding on
    /// ground moves there.
    /// </summary>
    void UpdateInput()
    {
        if (!InputsEnabled)
            return;

        if (!gameplayStarted)
            return;

        if (Input.GetMouseButtonUp(0))
        {
            // Read before the pause check, so a release during a pause still re-arms the marker.
            canReactivateMarker = true;
        }

        if (dontTakeInputTimer > 0.0f && dontTakeInputTimeAmount > 0.0f && Time.time - dontTakeInputTimer < dontTakeInputTimeAmount)
        {
            return; 
        }
        else
        {
            // Once the window has passed, both values reset so later frames skip the time
            // comparison.
            dontTakeInputTimer = -1.0f;
            dontTakeInputTimeAmount = 0.0f;
        }

        if (ThePlayer == null)
            return;

        // A feared hero ignores the player and moves toward a random point up to 5 units off on
        // each axis, every 0.6 to 1.5 s.
        if (ThePlayer.IsFeared())
        {
            if (Time.time - fearPosTimer > fearPosNext)
            {
                fearPosTimer = Time.time;
                fearPosNext = UnityEngine.Random.Range(0.6f, 1.5f);
                Vector3 fearPos = ThePlayer.transform.position;
                fearPos += new Vector3(UnityEngine.Random.Range(-5.0f, 5.0f), 0, UnityEngine.Random.Range(-5.0f, 5.0f));
                ThePlayer.Move(fearPos, -1);
            }
            return;
        }


        if (ThePlayer.GetTarget() != null && GameHUD.IsTargeting())
        {
            TargetMarker.SetActive(true);
            TargetMarker.transform.position = ThePlayer.GetTarget().transform.position;
            GameUtils.ActivateChild(TargetMarker.transform, ThePlayer.GetTarget().PlayerType + string.Empty);

            ThePlayer.GetTarget().ShowTargetFeedback();
        }
        else
        {
            TargetMarker.SetActive(GameHUD.IsTargeting());
        }

        if (Input.GetMouseButtonDown(0))
            WaitForMouseDown = false;

        if (WaitForMouseDown)
            return;

        // True only on the frame of the press, so targeting needs a fresh click, while holding the
        // button only moves.
        bool bUiClick = Input.GetMouseButtonDown(0);
        if (Input.GetMouseButton(0))
        {
            PointerEventData pointer = new PointerEventData(EventSystem.current);
            pointer.position = Input.mousePosition;
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointer, raycastResults);
            if (raycastResults.Count > 0)
            {
                AvoidInputFor(0.05f);
                return;
            }

            RaycastHit hit;
            Ray ray = mainCam.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit, 100, (int)InputsMask))
            {
                if (bUiClick)
                {
                    //targeting
                    Hero pUnitClicked = hit.collider.GetComponent<Hero>();
                    if (pUnitClicked != null)
                    {
                        int id = pUnitClicked.HeroID;
                        if (pUnitClicked != ThePlayer && !pUnitClicked.IsDead() && !pUnitClicked.IsInvisible())
                        {
                            Debug.LogError("TARGETING ---->  " + pUnitClicked.Nickname);
                            ThePlayer.SetTarget(pUnitClicked);
                            GameHUD.ShowTarget(pUnitClicked); 
                            return;
                        }
                    }
                }

                // Ground moves are skipped while the directional indicator is shown, so aiming
                // does not walk the hero.
                if (hit.transform.name.Contains("Ground") && !Skillshot_Directional.activeSelf) 
                {
                    Vector3 pos = hit.point + (Vector3.up * 0.2f);
                    Marker.transform.position = pos;
                    // The marker animation restarts once per press; while the button is held the
                    // marker only follows the pointer.
                    if(canReactivateMarker)
                    {
                        canReactivateMarker = false;
                        Marker.SetActive(false);
                        Marker.SetActive(true);
                        Marker.GetComponent<DeactivateAfter>().Init(0.7f);
                    }

                    ThePlayer.Move(pos, -1);
                    return;
                }
            }

            MarkerCross.SetActive(false);
        }
    }

    /// <summary>
    /// Objects switched together by ShowStuff and HideStuff.
    /// </summary>
    [SerializeField] GameObject[] stuff;
    public void ShowStuff()
    {
        for (int i = 0;i< stuff.Length;i++)
        {
            stuff[i].SetActive(true);
        }
    }
    public void HideStuff()
    {
        for (int i = 0; i < stuff.Length; i++)
        {
            stuff[i].SetActive(false);
        }
    }

    public void DisableDebugText()
    {
        UIDebug.ToggleDebugText();
    }

    string m_strCurrentEnv = string.Empty;

    /// <summary>
    /// Turns '_' in the product id into '-' before sending, since '_' separates the packet fields
    /// here; OnValidatePurchase turns '-' back. Example: "gold_pack_02" is sent as "gold-pack-02".
    /// </summary>
    void ValidateRequest(string strProduct, string strToken)
    {
        string product = string.Empty;
        for (int i = 0; i < strProduct.Length; i++)
        {
            string character = strProduct[i] + string.Empty;
            if (strProduct[i] == '_')
                character = "-";
            product += character;
        }

        UIDebug.Log("ValidateRequest for product " + product);
        MsgPacket p = new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.VALIDATE_PURCHASE, m_pClient.ID + "_" + product + "_" + strToken);
        m_pClient.SendToServer(p);
    }

    /// <summary>
    /// Replaces each '_' in the purchase token with '$' so the token stays a single '_'-separated
    /// field.
    /// </summary>
    string ConvertUnderscoresToDollars(string strToken)
    {
        string converted = string.Empty;
        for (int i = 0; i < strToken.Length; i++)
        {
            string character = strToken[i] + string.Empty;
            if (strToken[i] == '_')
            {
                UIDebug.Log("there were underscores in the token !!");
                character = "$";
            }
            converted += character;
        }
        return converted;
    }

    /// <summary>
    /// Sends the purchase to the server for validation and shows a waiting message in the feedback
    /// overlay.
    /// </summary>
    public void ValidatePurchase(GooglePurchase kPurchase)
    {
        string productId = kPurchase.productId;
        string token = ConvertUnderscoresToDollars(kPurchase.purchaseToken);
        ValidateRequest(productId, token);
        UIDebug.Log("sending ValidatePurchase request... " + productId);
        InappFeedbackUI.TitleText.text = "Validate Request";
        ShowInAppFeedbackMenu("Validating Purchase...", false);
    }

    public void SendPurchaseStarted()
    {
        m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.PURCHASE_START, m_pClient.ID + string.Empty));
    }

    public void SendPurchaseAborted()
    {
        m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.PURCHASE_ABORTED, m_pClient.ID + string.Empty));
    }

    /// <summary>
    /// Result -1 means failed, 0 an invalid token, 1 success. In every case the product is consumed
    /// on Google Play and AvoidDisconnection is cleared.
    /// </summary>
    void OnValidatePurchase(MsgPacket kData)
    {
        if (kData.ClientID() != m_pClient.ID)
        {
            return;
        }

        int iResult = kData.GetInt(1);
        string serverProduct = kData.GetField(2);
        string product = string.Empty;
        for (int i = 0; i < serverProduct.Length; i++)
        {
            string character = serverProduct[i] + string.Empty;
            if (serverProduct[i] == '-')
                character = "_";
            product += character;
        }

        GameClient.AvoidDisconnection = false;
        Debug.Log("purchase validation response " + kData);
        InappFeedbackUI.TitleText.text = "Validate Response";
        GoogleIAB.consumeProduct(product);

        if (iResult == -1)
        {
            InappFeedbackUI.InfoText.text = "purchase failed! " + product;
        }
        else if (iResult == 0)
        {
            InappFeedbackUI.InfoText.text = "not valid token " + product;
        }
        else if (iResult == 1)
        {
            InappFeedbackUI.InfoText.text = "purchase from server success! " + product;
            RectTransform feedbackPos = InappFeedbackUI.InfoText.GetComponent<RectTransform>();

            // The name checks run in order and each known product has one branch; other products
            // get only the success text.
            if (product.Contains("gold_pack_02"))
            {
                GoldFeedback.ShowGoldFeedback(5, feedbackPos, 100);
            }
            else if (product.Contains("gold_pack_03"))
            {
                GoldFeedback.ShowGoldFeedback(15, feedbackPos, 100);
            }
            else if (product.Contains("gold_pack_04"))
            {
                GoldFeedback.ShowGoldFeedback(14, feedbackPos, 250);
            }
            else if (product.Contains("gold_pack_05"))
            {
                GoldFeedback.ShowGoldFeedback(16, feedbackPos, 500);
            }
            else if (product.Contains("gold_pack_06"))
            {
                GoldFeedback.ShowGoldFeedback(20, feedbackPos, 1000);
            }
            else if (product.Contains("starter_pack"))
            {
                GoldFeedback.ShowGoldFeedback(10, feedbackPos, 20);
                GoldFeedback.ShowPotFeedback(3, feedbackPos, "growth");
                GoldFeedback.ShowPotFeedback(1, feedbackPos, "chan");
                GoldFeedback.ShowPotFeedback(1, feedbackPos, "power");
            }
            else if (product.Contains("potions_pack"))
            {
                GoldFeedback.ShowPotFeedback(5, feedbackPos, "growth");
                GoldFeedback.ShowPotFeedback(5, feedbackPos, "chan");
                GoldFeedback.ShowPotFeedback(5, feedbackPos, "power");
            }
        }
    }
     
    public ShopItemInfo[] ShopItemsInfos;




    /// <summary>
    /// Each waiting flag allows one request of its kind until the matching reply clears it.
    /// </summary>
    bool waitingForSoftPurchaseResponse = false;
    bool waitingPopupClosesOnClick = false;
    [SerializeField]
    GameObject WaitingPopup;
    [SerializeField]
    GameObject WaitingPopupWheel;
    [SerializeField]
    Text WaitingPopupText;
    bool wasPot = false;
    public RectTransform PotXpPos;
    public RectTransform PotHpPos;
    public RectTransform PotPowPos;

    bool waitingForSpinResponse = false;
    bool wasFreeSpin = false;
    bool waitingForFreeGoldResponse = false;

    public void OnWaitingPopupClick()
    {
        if(waitingPopupClosesOnClick)
            WaitingPopup.SetActive(false);
    }

    /// <summary>
    /// Turning the popup off and on restarts it, and it arms its DeactivateAfter with 1.5; the text
    /// object is also toggled so its enable logic runs again.
    /// </summary>
    public void ShowWaitingPopup(string strInfo,bool enableClickToExit, bool showWheel,bool showText)
    {
        WaitingPopup.SetActive(false);
        WaitingPopup.SetActive(true);
        WaitingPopup.GetComponent<DeactivateAfter>().Init(1.5f);
        WaitingPopupWheel.SetActive(showWheel);
        waitingPopupClosesOnClick = enableClickToExit;
        WaitingPopupText.text = strInfo;
        WaitingPopupText.gameObject.SetActive(false);
        WaitingPopupText.gameObject.SetActive(showText);
    }

    private Dictionary<int, ShopItemInfo> m_kShopItemInfos = new Dictionary<int, ShopItemInfo>();

    /// <summary>
    /// Runs first in Awake; a duplicate ID in ShopItemsInfos makes Add throw.
    /// </summary>
    void InitShopItemInfos()
    {
        for (int i = 0; i < ShopItemsInfos.Length; i++)
        {
            m_kShopItemInfos.Add(ShopItemsInfos[i].ID, ShopItemsInfos[i]);
        }
    }

    [System.Serializable]
    public class ShopItemInfo
    {
        public string name;
        public int ID;
        public bool IsInApp;
        public string ProductName;
        public string ProductFakePrice;
        public Sprite Icon;
        public int GoldCost;
        public int GoldInAppAmount;
    }

    /// <summary>
    /// Unlike GetSkill, an unknown id returns null.
    /// </summary>
    public ShopItemInfo GetShopItemInfo(int id)
    {
        ShopItemInfo pInfo = null;
        m_kShopItemInfos.TryGetValue(id, out pInfo);

        return pInfo;
    }

    /// <summary>
    /// One request at a time; the flag is cleared by OnSoftPurchase or OnClientReconnect. A product
    /// name containing "Pot" marks the request as a potion for the reply.
    /// </summary>
    public void SoftPurchaseRequest(string strProduct)
    {
        if (waitingForSoftPurchaseResponse)
            return;

        waitingForSoftPurchaseResponse = true;
        wasPot = strProduct.Contains("Pot");
        m_strProductRequested = strProduct;
        
        ShowWaitingPopup("purchasing...", false, false,false);
        m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.SOFT_PURCHASE, m_pClient.ID + "_" + strProduct));
    }

    string m_strProductRequested = string.Empty;

    /// <summary>
    /// Result 0 means not enough gold and 1 success; for success field 2 is the gold left, which
    /// updates the menu. Other results only clear the waiting state.
    /// </summary>
    void OnSoftPurchase(MsgPacket kData)
    {

        if (kData.ClientID() != m_pClient.ID)
        {
            return;
        }

        int iResult = kData.GetInt(1);
        int goldLeft = kData.GetInt(2);

        waitingForSoftPurchaseResponse = false;

        if (iResult == 0)
        {
            ShowWaitingPopup("not enough gold!", true, false, true);
        }
        else if (iResult == 1)
        {
            WaitingPopup.SetActive(false);
            Debug.LogWarning("purchase success! ");

            if(wasPot)
            {
                GooglePlayServices.AchievementCompleted("achievement_shopper");
                PlayerData.Gold = goldLeft;

                // Checked by substring of the requested product in order: Xp, then Hp, then Pw.
                if (m_strProductRequested.Contains("Xp"))
                {
                    GoldFeedback.ShowPotFeedback(1, PotXpPos, "growth");
                }
                else if (m_strProductRequested.Contains("Hp"))
                {
                    GoldFeedback.ShowPotFeedback(1, PotHpPos, "chan");
                }
                else if (m_strProductRequested.Contains("Pw"))
                {
                    GoldFeedback.ShowPotFeedback(1, PotPowPos, "power");
                }
            }
            //result success, update the gold by the retured value. 
            MainMenu.UpdateGold(goldLeft, false);
        }
        // Reset for every reply, so the next request sets it again.
        wasPot = false;
    }

    /// <summary>
    /// Store purchase callback: counts the new chest and retries the paid spin, which then finds a
    /// chest to use.
    /// </summary>
    void OnSurpriseChestPurchased()
    {

        Debug.LogWarning("OnSurpriseChestPurchased");

        PlayerData.SurpriseChests++;
        MainMenu.RefreshUserData();
        SpinRequest(false);
    }

    /// <summary>
    /// The spin itself is sent from HandleShowResult, and only if the ad is watched to the end.
    /// </summary>
    public void SpinRequestClick()
    {
        m_eCurrentRequestedVideoRewardType = VideoWatchRewardsTypes.SurpriseChest;
        Instance.ShowRewardedAd();
    }

    /// <summary>
    /// bFree marks a spin earned by an ad. A paid spin with no chests starts a store purchase and
    /// returns; its callback calls this again.
    /// </summary>
    public void SpinRequest(bool bFree)
    {
        if(waitingForSpinResponse)
        {
            return;
        }

        waitingForSpinResponse = true;

        if(!bFree)
        {
            if(PlayerData.SurpriseChests <= 0)
            {
                WoW_InAppManager.Instance.PurchaseProduct("surprise_chest",
                                            new Action(OnSurpriseChestPurchased));
                waitingForSpinResponse = false;
                return;
            }
        }


        wasFreeSpin = bFree;
        ShowWaitingPopup("spin request ...",false, false, false);
        int iFree = bFree ? 1 : 0;
        m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.SPIN_AND_WIN, m_pClient.ID +"_"+iFree));
    }

    /// <summary>
    /// A result containing "fail" or "full" shows an error. Anything else is the reward: it uses up
    /// the daily reward for a free spin or one chest for a paid spin, and opens the chest menu with
    /// the result.
    /// </summary>
    void OnSpinRequest(MsgPacket kData)
    {
        if (kData.ClientID() != m_pClient.ID)
        {
            return;
        }


        waitingForSpinResponse = false;

        string result = kData.GetField(1);

        if(result.Contains("fail"))
        {
            ShowWaitingPopup("request failed!", true, false,true);
        }
        else if(result.Contains("full"))
        {
            ShowWaitingPopup("inventory is full!\n sell something!", true, false, true);
        }
        else
        {
            ShowWaitingPopup("!!! YAY !!! \n" + result, true, false, true);
            UIDebug.Log("spin result = " + result);
            Debug.Log("spin result = " + result);

            if (wasFreeSpin)
            {
                PlayerData.DailyRewardAvailable = false;
            }
            else
            {
                PlayerData.SurpriseChests--;
            }

            MainMenu.RefreshUserData();

            this.ShowMenu<UIChestOpen>();
            ChestOpenMenu.Setup(result);
        }


        ChestUI.gameObject.SetActive(false);
        wasFreeSpin = false;
    }

    public void FreeGoldRequestClick()
    {
        m_eCurrentRequestedVideoRewardType = VideoWatchRewardsTypes.FreeGold;
        ShowRewardedAd();
    }

    /// <summary>
    /// Sent only after a finished ad; a request already pending blocks another.
    /// </summary>
    void FreeGoldRequest()
    {
        if (waitingForFreeGoldResponse)
        {
            return;
        }

        waitingForFreeGoldResponse = true;
        ShowWaitingPopup("free gold request ...", false, false, false);
        m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.FREE_GOLD, m_pClient.ID + string.Empty));
    }

    /// <summary>
    /// A result other than a failure is the gold amount as digits, which int.Parse reads, and field
    /// 2 the new wait in seconds, which restarts the countdown.
    /// </summary>
    void OnFreeGoldRequest(MsgPacket kData)
    {
        if (kData.ClientID() != m_pClient.ID)
        {
            return;
        }


        waitingForFreeGoldResponse = false;

        string result = kData.GetField(1);

        if (result.Contains("fail"))
        {
            ShowWaitingPopup("request failed!", true, false, true);
        }
        else
        {
            int iRewardedGold = int.Parse(result);
            int iSecondsToWait = kData.GetInt(2);
            PlayerData.FreeGoldSecondsLeft = iSecondsToWait;
            ShopPanel.FreeGoldButton.UpdateTimerText(PlayerData.FreeGoldSecondsLeft);
            ShowWaitingPopup("!!! YAY !!! \n" + result, true, false, true);
            UIDebug.Log("FREE GOLD result = " + result);
            Debug.Log("FREE GOLD result = " + result);
             
            GoldFeedback.ShowGoldFeedback(iRewardedGold, ShopPanel.FreeGoldButton.GetComponent<RectTransform>(), 1);
            MainMenu.RefreshUserData();
        }
    }

    public GameObject PotionChoice;
    public UIGameRoomButton PlayButton;

    /// <summary>
    /// Hides the play button and restarts the potion choice object by toggling it.
    /// </summary>
    public void ShowPotionChoice()
    {
        PlayButton.gameObject.SetActive(false);
        PotionChoice.SetActive(false);
        PotionChoice.SetActive(true);
    }

    public void HidePotionChoice()
    { 
        PotionChoice.SetActive(false);
    }

    /// <summary>
    /// Not sent while a soft purchase is waiting.
    /// </summary>
    public void SendWatchingAchievementMenu()
    {
        if (waitingForSoftPurchaseResponse)
            return;

        UIDebug.Log("SendWatchingAchievementMenu to server...");
        m_pClient.SendToServer(new MsgPacket(MsgPacket.MsgTypeInfo.MsgTypes.WATCH_ACHIEVEMENTS, m_pClient.ID + string.Empty));
    }

    public void ShowUnlockedPotions()
    {
        // only on the main menu: not under a match's HUD (ClearStage shows the main menu for a moment) or its results
        if (!MainMenu.gameObject.activeSelf || GameHUD.gameObject.activeSelf)
            return;

        // Stores that the potion unlock was shown.
        PlayerPrefs.SetInt("UnlockedPotionsShown", 1);
        PlayerPrefs.Save();
        UnlockedUI.gameObject.SetActive(false);
        UnlockedUI.gameObject.SetActive(true);
        UnlockedUI.SetupUnlockedPotions();
    }

    /// <summary>
    /// Shown once per skill type, tracked by the PlayerPrefs key "shown" plus the type name and
    /// saved before the UI opens.
    /// </summary>
    public void ShowUnlockedSkill(Skill pSkill)
    {
        if(HaveShownUnlockedSkillUI(pSkill))
        {
            Debug.LogWarning("ShowUnlockedSkill ---> already shown");
            return;
        }

        PlayerPrefs.SetInt("shown" + pSkill.SkillType, 1);
        PlayerPrefs.Save();

        UnlockedUI.gameObject.SetActive(false);
        UnlockedUI.gameObject.SetActive(true);
        GameAudioManager.Instance.PlaySound("artifact_unlock", false);
        UnlockedUI.SetupUnlockedSkill(pSkill);
    }

    public bool HaveShownUnlockedSkillUI(Skill pSkill)
    {
        return PlayerPrefs.GetInt("shown" + pSkill.SkillType, 0) > 0;
    }

    /// <summary>
    /// Uses the gold stored from the last server update; the server decides the actual purchase.
    /// </summary>
    public bool CanAfford(int iCost)
    {
        if (PlayerData.Gold >= iCost)
            return true;

        return false;
    }

    /// <summary>
    /// Despite the name, returns the first living enemy entry in list order, or null when there is
    /// none.
    /// </summary>
    public Hero GetRandomOpponent()
    {
        for (int i = 0; i < m_kHeroes.Count; i++)
        {
            if(m_kHeroes[i] != null && m_kHeroes[i].PlayerType == Hero.PlayerTypes.Enemy)
            {
                return m_kHeroes[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The server sends results as ints that map by member position: invalid 0, win 1, lose 2, draw
    /// 3, winotherteamleft 4.
    /// </summary>
    public enum GameResultsTypes
    {
        invalid,
        win,
        lose,
        draw,
        winotherteamleft,
    }

    /// <summary>
    /// Read as an int from WAITING_FOR_MATCH and MATCH_START but sent by name in MATCH_REQUEST, so
    /// both the order and the names must match the server.
    /// </summary>
    public enum GameplayTypes
    {
        Invalid,
        G1V1,
        G3V3,
        G5V5,
        Brawl,
    }

    public enum VideoWatchRewardsTypes
    {
        None,
        FreeGold,
        SurpriseChest,
    }

    /// <summary>
    /// Which reward a finished ad grants; reset to None after every ad result.
    /// </summary>
    VideoWatchRewardsTypes m_eCurrentRequestedVideoRewardType = VideoWatchRewardsTypes.None;

    bool waitingForVideoAd = false;

    string UNITY_SERVICES_GAME_ID ="YOUR_UNITY_ADS_GAME_ID";

    /// <summary>
    /// Plays a rewarded video if one is ready and none is already showing; otherwise nothing
    /// happens. During the ad AvoidDisconnection is set and PURCHASE_START sent, and
    /// HandleShowResult undoes both.
    /// </summary>
    public void ShowRewardedAd()
    {
        if (waitingForVideoAd)
            return;
        if (Advertisement.IsReady("rewardedVideo"))
        {
            waitingForVideoAd = true;
            GameClient.AvoidDisconnection = true;

            SendPurchaseStarted();

            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        }
    }

    /// <summary>
    /// Only a finished ad grants the reward the click chose; skipped or failed ads grant nothing.
    /// The chest UI closes and the reward type resets whatever the result.
    /// </summary>
    private void HandleShowResult(ShowResult result)
    {
        GameClient.AvoidDisconnection = false;

        SendPurchaseAborted();

        waitingForVideoAd = false;

        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                if(m_eCurrentRequestedVideoRewardType == VideoWatchRewardsTypes.SurpriseChest)
                {
                    SpinRequest(true);
                }
                else if(m_eCurrentRequestedVideoRewardType == VideoWatchRewardsTypes.FreeGold)
                {
                    FreeGoldRequest();
                }
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }

        ChestUI.gameObject.SetActive(false);
        m_eCurrentRequestedVideoRewardType = VideoWatchRewardsTypes.None;

    }

}
