/*
 * In-match HUD that keeps both teams' scores from death events and shows a selected target's name
 * and HP bar. It also shows the mana bar, the match clock, transient notices, the skill slots and
 * the chat shortcuts. Notices and the damage flash are restarted by switching their objects off
 * and on. Update both shows the deferred match-start notice and refreshes the target HP bar every
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGameHUD : MonoBehaviour {
  [SerializeField] public GameObject ChatsGroup;

  [SerializeField] public GameObject Notice;
  [SerializeField] public Text NoticeText;

  [SerializeField] GameObject TargetObject;
  [SerializeField] Text TargetNameText;
  [SerializeField] Image TargetHpBar;


  [SerializeField] Text GameTimeText;
  [SerializeField] Text GamePlacesText;

  [SerializeField] UIBar ManaBar;
  [SerializeField] Text ManaText;

  [SerializeField] GameObject DamageEffect;

  public Transform Radar;
  public Transform statusEffects;

  public UIScoreCounter ScoreCounterPlayer;
  public UIScoreCounter ScoreCounterEnemy;

  public UIUserInfoLabel PlayerLabel;
  public UIUserInfoLabel[] AllyLabels;
  public UIUserInfoLabel[] EnemyLabels;

  int pointsPlayer;
  int pointsEnemy;

    /// <summary>
    /// Public and static, so the click count is shared by every HUD and lasts until something
    /// resets it; the first click only warns, and later clicks leave.
    /// </summary>
    public static int numTimesClickedLeave = 0;

  bool willShowNotice = false;


    public void LeaveMatchClick () {
    if (++numTimesClickedLeave < 2)
      ShowNotice("Click again to leave the match");
    else
      GameManager.Instance.LeaveMatch();
  }

  public void ShowDamageEffect() {
    // Switching off then on re-runs the effect's enable callbacks even if it was still showing,
    // after which DeactivateAfter is armed for 0.31 s.
    DamageEffect.SetActive(false);
    DamageEffect.SetActive(true);
    DamageEffect.GetComponent<DeactivateAfter>().Init(0.31f);
  }


  public void ResetPoints() {
    Notice.SetActive(false);
    pointsPlayer = pointsEnemy = 0;
    UpdatePoints();
  }

  public int GetPlayerPoints() {
    return pointsPlayer;
  }

  public int GetEnemyPoints() {
    return pointsEnemy;
  }

  /// <summary>
  /// eTeam is the team of the hero who died: a death on the local player's team scores for the
  /// enemy, and any other death scores for the player.
  /// </summary>
  public void PlayerDied (Hero.PlayerTeams eTeam) {
    if (GameManager.Instance.ThePlayer.GetTeam() == eTeam) {
      pointsEnemy++;
    }
    else {
      pointsPlayer++;
    }

    UpdatePoints();
  }


  /// <summary>
  /// Only sets a flag; the notice itself is shown by the next Update.
  /// </summary>
  public void ShowGameStarted( ) {
    willShowNotice = true;
  }

  public void ShowNotice(string strText) {
    Notice.SetActive(false);
    Notice.SetActive(true);
    NoticeText.text = strText;
  }

  void UpdatePoints ( ) {

      ScoreCounterPlayer.Setup( pointsPlayer );
      ScoreCounterEnemy.Setup( pointsEnemy );
  }

  public void ResetCooldowns() {

    SkillSlot_1.ResetCooldown();
    SkillSlot_2.ResetCooldown();
    SkillSlot_3.ResetCooldown();
    SkillSlot_4.ResetCooldown();
    SkillSlot_5.ResetCooldown();

  }

  public UISkillSlot SkillSlot_1;
  public UISkillSlot SkillSlot_2;
  public UISkillSlot SkillSlot_3;
  public UISkillSlot SkillSlot_4;
  public UISkillSlot SkillSlot_5;
  public UISkillSlot SkillSlot_6;


  /// <summary>
  /// Checks the slots in order 1 to 6 and returns the first whose skill type matches, or null when
  /// none does.
  /// </summary>
  public UISkillSlot FindSlotOfSkill(Skill.SkillTypes eSkill)
  {
      if (SkillSlot_1.SkillType == eSkill)
      {
          return SkillSlot_1;
      }
      if (SkillSlot_2.SkillType == eSkill)
      {
          return SkillSlot_2;
      }
      if (SkillSlot_3.SkillType == eSkill)
      {
          return SkillSlot_3;
      }
      if (SkillSlot_4.SkillType == eSkill)
      {
          return SkillSlot_4;
      }
      if (SkillSlot_5.SkillType == eSkill)
      {
          return SkillSlot_5;
      }
      if (SkillSlot_6.SkillType == eSkill)
      {
          return SkillSlot_6;
      }
      return null;
  }

  public void UpdateManaBar(int iMp, int iMpMax) {
    // The bar is scaled against a fixed maximum of 10.
    ManaBar.SetValue(iMp, 10);
    ManaText.text = string.Empty + iMp;
  }

  /// <summary>
  /// Formats elapsed seconds as m:ss, e.g. 125 becomes "2:05"; minutes are not padded.
  /// </summary>
  public void UpdateGameStatus(int iSeconds, int iTotalDuration) {
    int iMins = iSeconds / 60;
    iSeconds = iSeconds - (iMins * 60);
    int iSecs = iSeconds;
    string strSecs = iSecs > 9 ? iSecs + string.Empty : "0" + iSecs;

    GameTimeText.text = string.Empty + iMins + ":" + strSecs;

  }

  Hero m_pCurrentTarget = null;
  public GameObject FriendlyBg;
  public GameObject EnemyBg;

  /// <summary>
  /// Missing or uninitialized targets are ignored, and a dead one hides the panel. Fill is Hp /
  /// HpMax as floats, e.g. 30 of 120 gives 0.25. The local player and friendly players use the
  /// friendly background with their own bar sprites, while any other type gets the enemy background
  /// and sprite.
  /// </summary>
  public void ShowTarget(Hero pTarget) {
    if (!pTarget) {
      return;
    }
    if (!pTarget.IsInitialized()) {
      return;
    }
    if (pTarget.IsDead()) {
      HideTarget();
      return;
    }
    m_bTargetHidden = false;
    TargetObject.SetActive(true);

    m_pCurrentTarget = pTarget;

    TargetNameText.text = pTarget.Nickname;
    TargetHpBar.fillAmount = (float) pTarget.Hp / (float) pTarget.HpMax;

    FriendlyBg.SetActive(true);
    EnemyBg.SetActive(false);

    if (pTarget.PlayerType == Hero.PlayerTypes.Player) {
      TargetHpBar.sprite = GameManager.Instance.PlayerBarImageSprite;
    }
    else if (pTarget.PlayerType == Hero.PlayerTypes.FriendlyPlayer) {
      TargetHpBar.sprite = GameManager.Instance.FriendlyBarImageSprite;
    }
    else {
      FriendlyBg.SetActive(false);
      EnemyBg.SetActive(true);
      TargetHpBar.sprite = GameManager.Instance.EnemyBarImageSprite;
    }
  }

  bool m_bTargetHidden = false;
  /// <summary>
  /// m_bTargetHidden makes the hide run once when the target becomes null instead of every frame;
  /// ShowTarget clears it again.
  /// </summary>
  void UpdateCurrentTarget() {
    if (m_pCurrentTarget == null && !m_bTargetHidden) {
      m_bTargetHidden = true;
      HideTarget();
      return;
    }

    if (m_pCurrentTarget == null) {
      return;
    }

    TargetHpBar.fillAmount = (float) m_pCurrentTarget.Hp / (float) m_pCurrentTarget.HpMax;
  }

  public bool IsTargeting() {
    return TargetObject.activeSelf;
  }

  /// <summary>
  /// Unlike HideTarget, this also clears the player's target selection.
  /// </summary>
  public void HideTargetClick () {
    HideTarget();
    GameManager.Instance.ThePlayer.SetTarget(null);
  }

  public void HideTarget () {
    TargetObject.SetActive(false);
  }

  public void OnChatToggle()
  {
      ChatsGroup.SetActive(!ChatsGroup.activeSelf);
  }

  public void OnChatPress(int id)
  {
      GameManager.Instance.ThePlayer.Chat(id);
  }

  void Start() {
    ChatsGroup.SetActive(false);

    Notice.SetActive(false);
    HideTarget();
  }


  void Update() {
    if (willShowNotice) {
      willShowNotice = false;

      ShowNotice("Match Started!");
    }

    UpdateCurrentTarget();
  }
}
