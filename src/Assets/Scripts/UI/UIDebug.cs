/*
 * Debug overlay that deletes its own GameObject at Awake unless the static DEBUG_ENABLED flag is
 * set. When the overlay is kept, Start publishes the component as the static Instance. Update then
 * refreshes the FPS readout, the matchmaking class icons, the user counts, and the player id and
 * round-trip time each frame. The static logging methods all write through Instance, so anything
 * logged before Start has run is dropped, while LogAsync only queues text that the next Update
 * drains into Log.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class UIDebug : MonoBehaviour {
#region Instance and UnityMethods
    /// <summary>
    /// Checked only in Awake, so it has to be set before this object loads for the overlay to
    /// survive.
    /// </summary>
    public static bool DEBUG_ENABLED = false;
    public static UIDebug Instance = null;

    public GameObject BotFlag;

    void Awake()
    {
        if (!DEBUG_ENABLED) {
           Destroy(gameObject);
        }
    }

	// Use this for initialization
	void Start ()
    {
        Instance = this;
        AudioText.text = GameAudioManager.Instance.SoundsEnabled ? "Audio ON" : "Audio OFF";

        ClearClassIcons();


	}
#endregion

#region FPS
    public Text FPSText;

    int frameCount = 0;
    float totalTime = 0f;
    int fps = 0;

    /// <summary>
    /// Averages over windows just over a second long: e.g. 61 frames in 1.01 s gives Round(60.4) =
    /// 60, after which both counters restart so each reading covers only its own window.
    /// </summary>
    void UpdateFPS()
    {
        frameCount++;
        totalTime += Time.deltaTime;

        if (totalTime > 1f) {
            fps = (int) Mathf.Round(frameCount / totalTime);
            frameCount = 0;
            totalTime = 0f;

            FPSText.text = "FPS " + fps;
        }
    }
#endregion



#region Texts
    public Text DebugText;
	public Text UsersOnlineText;
	public Text UsersInMatchmakingText;
	public Text UsersPlayingText;
	public Text UserInfoText;


    public Transform IconSlots;

    public Button DisconnectButton;

    public static void ClearClassIcons()
    {
        if (Instance == null) {
            return;
        }

        for (int i=0;i<Instance.IconSlots.childCount;i++) {
            GameUtils.DeactivateChildren(Instance.IconSlots.GetChild(i));
        }
    }

    /// <summary>
    /// Each character of the matching string is one digit parsed as a hero class, and a non-digit
    /// character would make int.Parse throw. Classes pass through a stack, so they land in the
    /// slots reversed: "213" puts class 3 in ClassSlot_0, class 1 in ClassSlot_1 and class 2 in
    /// ClassSlot_2. An empty or null string returns before clearing, leaving the previous icons in
    /// place.
    /// </summary>
    void RefreshUserSlots() {

        string strClasses = GameManager.Instance.GetUsersMatchingString();
        if (string.IsNullOrEmpty(strClasses)) {
            return;
        }

        ClearClassIcons();

        Stack<Hero.HeroClasses> stack = new Stack<Hero.HeroClasses>();
        for (int i=0;i<strClasses.Length;i++) {

            int heroClass = int.Parse(string.Empty + strClasses[i]);
            stack.Push( (Hero.HeroClasses) heroClass);

        }

         int stackIndex = 0;
         while (stack.Count > 0) {
             GameUtils.ActivateChild(IconSlots.Find("ClassSlot_" + stackIndex), stack.Pop().ToString() );
            stackIndex++;
        }
    }
#endregion



    [SerializeField] GameObject Buttons;

    public Text AudioText;
    public void ToggleAudio() {
        if (GameAudioManager.Instance.SoundsEnabled) {
            AudioText.text = "Audio OFF";
            GameAudioManager.Instance.DisableMusics();
            GameAudioManager.Instance.DisableSounds();
        }
        else {
            AudioText.text = "Audio ON";
            GameAudioManager.Instance.EnableMusics();
            GameAudioManager.Instance.EnableSounds();
        }
    }



#region UpdateTimer
    float updateUserSlotsTimer = 0f;
    float updateDebugTimer = 0f;
#endregion

#region UpdateMethod
// Update is called once per frame
    public void Update ()
    {
        // Text queued by LogAsync is drained first, so queued lines reach the panel in the order
        // they were queued.
        while (logsQueue.Count > 0) {
            Log(logsQueue.Dequeue());
        }

        BotFlag.SetActive(GameManager.ENABLE_BOT_SESSION);

        UpdateFPS();

         if (Instance == null) {
            return;
        }

        // While matching but before the player is in play, the class slots refresh at most every
        // 0.3 s rather than every frame.
        if (GameManager.Instance.IsMatchingOrPlaying() && !GameManager.Instance.ThePlayer.IsPlaying) {
            updateUserSlotsTimer += Time.deltaTime;

            if (updateUserSlotsTimer > 0.3f) {
                updateUserSlotsTimer = 0f;
                RefreshUserSlots();
            }
        }



        updateDebugTimer = Time.time;

        // Player info and the Buttons group only show once the local player is initialized, and
        // the disconnect button stays disabled while not connected.
        if ( GameManager.Instance.ThePlayer.IsInitialized() )
        {
            UserInfoText.text = "my id = " + GameManager.Instance.ThePlayer.HeroID + "\n rtt = " + GameManager.Instance.GetRTT();
            Buttons.SetActive(true);

            DisconnectButton.interactable = GameManager.Instance.IsConnected();

        }
        else
        {
            Buttons.SetActive(false);
        }

         UsersOnlineText.text = "Users online : " + GameManager.Instance.GetUsersOnlineCount();
         UsersInMatchmakingText.text = "in matchmaking : " + GameManager.Instance.GetUsersInMatchmakingCount();
         UsersPlayingText.text = "playing : " + GameManager.Instance.GetUsersPlayingCount();



    }
#endregion

#region DebugText
    static Queue<string> logsQueue = new Queue<string>();

     public static void ToggleDebugText() {
        if (Instance == null) {
            return;
        }

        // The debug text's current active state decides the direction, and the GameManager's
        // ShowStuff/HideStuff calls follow the same switch.
        if (Instance.DebugText.gameObject.activeSelf) {
            GameManager.Instance.HideStuff();
            HideDebugText();
        }
        else {
            GameManager.Instance.ShowStuff();
            ShowDebugText();
        }
    }

    public static void HideDebugText() {
        if (Instance == null) {
            return;
        }

        Instance.DebugText.gameObject.SetActive(false);
    }

    public static void ShowDebugText() {
        if (Instance == null) {
            return;
        }

        Instance.DebugText.gameObject.SetActive(true);
    }

      public static void LogAsync(string strText)
      {
        logsQueue.Enqueue(strText);
      }

    /// <summary>
    /// Counts entries since the last wipe. When it reaches 15 the text is emptied and the counter
    /// restarts at 0, so the panel holds at most 15 entries. Each entry is prefixed with a newline.
    /// </summary>
    public static int lines = 0;
    public static void Log(string strText) {
        if (Instance == null) {
            return;
        }
        lines++;
        if (lines >= 15) {
            lines = 0;
            Instance.DebugText.text = string.Empty;
        }
        Instance.DebugText.text += "\n" + strText;
    }

    public static void LogError(string strText) {
        if (Instance == null) {
            return;
        }
        Log(RichTextTag.AddRichTextTags(strText, RichTextTag.Color(Color.red)));
    }
#endregion

}
