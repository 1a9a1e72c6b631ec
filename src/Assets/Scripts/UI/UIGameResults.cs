/*
 * End-of-match results screen. SaveInfoForReward has to be called before SetResults, because the
 * banner, the rating panel and the experience display all read the stored pre-reward xp, threshold
 * and level. SetResults picks the outcome banner and grants achievements on wins. It then either
 * animates the xp gain in GiveExpCoroutine or shows the stats at once. OnLeaveClick stops any
 * running animation, hands pending gold to the gold feedback and returns to the main menu.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIGameResults : MonoBehaviour {

  public void OnShow() {


  }

  [SerializeField] GameObject YouWin;
  [SerializeField] GameObject GoldReward;
  [SerializeField] GameObject YouWinOtherTeamLeft;
  [SerializeField] GameObject YouLose;
  [SerializeField] GameObject Draw;
  [SerializeField] GameObject Invalid;
  [SerializeField] GameObject LeaveButton;
  [SerializeField] GameObject CollectButton;

  [SerializeField] GameObject CharProgress;
  [SerializeField] Text XpText;
  [SerializeField] Text LevelText;
  [SerializeField] UIBar ExpBar;

  [SerializeField] Text XpRewardText;
  [SerializeField] Text GoldRewardText;

  [SerializeField] Image ClassIcon;

  /// <summary>
  /// Gold reward still waiting to be handed over; OnLeaveClick zeroes it so the reward is passed on
  /// only once.
  /// </summary>
  int m_iGoldToCollect;


  /// <summary>
  /// Snapshot of progress from before the reward; GiveExpCoroutine advances these values as it
  /// counts up.
  /// </summary>
  int m_iOldCurrentXp;
  int m_iOldNextExp;
  int m_iOldLevel;
  public Text HpStatText;
  public Text PowStatText;

  public GameObject LevelUpStuff;
  public Text StatsIncreaseLifeText;
  public Text StatsIncreasePowText;

  public GameObject RatedStuff;
  public GameObject NonRatedStuff;
  public Transform Ranks;
  public Text RatingText;

  /// <summary>
  /// Thresholds are tested in the order skill 3, 4, 5, and only the first one the class level meets
  /// is acted on. That slot's skill is shown if its unlock popup has not been shown yet.
  /// </summary>
  void CheckForUnlockedSkills()
  {

      GameManager.ClassPlayerData cpd = GameManager.Instance.GetCurrentHeroClassData();

      if (cpd.Level >= GameManager.LEVEL_TO_UNLOCK_SKILL_3)
      {
          Skill sk = GameManager.Instance.GameHUD.SkillSlot_3.GetSkill();
          if (!GameManager.Instance.HaveShownUnlockedSkillUI(sk))
          {
              GameManager.Instance.ShowUnlockedSkill(sk);
          }
      }
      else if (cpd.Level >= GameManager.LEVEL_TO_UNLOCK_SKILL_4)
      {
          Skill sk = GameManager.Instance.GameHUD.SkillSlot_4.GetSkill();
          if (!GameManager.Instance.HaveShownUnlockedSkillUI(sk))
          {
              GameManager.Instance.ShowUnlockedSkill(sk);
          }
      }
      else if (cpd.Level >= GameManager.LEVEL_TO_UNLOCK_SKILL_5)
      {
          Skill sk = GameManager.Instance.GameHUD.SkillSlot_5.GetSkill();
          if (!GameManager.Instance.HaveShownUnlockedSkillUI(sk))
          {
              GameManager.Instance.ShowUnlockedSkill(sk);
          }
      }
  }

   public void SaveInfoForReward(int iCurrentXp, int iNextExp, int iLevel) {
     m_iOldCurrentXp = iCurrentXp;
     m_iOldNextExp = iNextExp;
     m_iOldLevel = iLevel;
   }

    public void SetResults(GameManager.GameResultsTypes gameResults, int iGoldReward, int iXpReward) {

        RefreshRating();

        ClassData classData = GameManager.Instance.GetClassData(GameManager.Instance.ThePlayer.HeroClass);
        ClassIcon.sprite = classData.ClassIcon;

        LevelUpStuff.SetActive(false);
        StatsIncreaseLifeText.gameObject.SetActive(false);
        StatsIncreasePowText.gameObject.SetActive(false);


        // The reward is taken off the stored gold and the menu total is refreshed without it;
        // m_iGoldToCollect keeps the amount for OnLeaveClick to pass to the gold feedback.
        GameManager.PlayerData.Gold -= iGoldReward;
        GameManager.Instance.MainMenu.UpdateGold(GameManager.PlayerData.Gold, false);

        m_iGoldToCollect = iGoldReward;

        XpRewardText.text = "+" + iXpReward + " xp";
        GoldRewardText.text = "+" + iGoldReward + string.Empty;

        YouWin.SetActive(false);
        YouLose.SetActive(false);
        Draw.SetActive(false);
        Invalid.SetActive(false);

        // Outcome banners are layered in order: win or lose first, then Draw overrides both, then
        // Invalid overrides all.
        YouWinOtherTeamLeft.SetActive(gameResults == GameManager.GameResultsTypes.winotherteamleft);
        GoldReward.SetActive(iGoldReward > 0);

        if (gameResults == GameManager.GameResultsTypes.win || gameResults == GameManager.GameResultsTypes.winotherteamleft) {
          YouWin.SetActive(true);
        }
        else {
          YouLose.SetActive(true);
        }

        // A match counts as a draw when nobody scored, unless the other team left: e.g. a win
        // result with a 0–0 score still shows Draw.
        bool wasDraw = gameResults != GameManager.GameResultsTypes.winotherteamleft
          && GameManager.Instance.GameHUD.GetEnemyPoints() == 0
          && GameManager.Instance.GameHUD.GetPlayerPoints() == 0;

        if (wasDraw || gameResults == GameManager.GameResultsTypes.draw) {
          YouWin.SetActive(false);
          YouLose.SetActive(false);
          Draw.SetActive(true);
        }

        if (gameResults == GameManager.GameResultsTypes.invalid) {
          YouWin.SetActive(false);
          YouLose.SetActive(false);
          Draw.SetActive(false);
          Invalid.SetActive(true);
        }

        CollectButton.SetActive(iGoldReward > 0);
        LeaveButton.SetActive(iGoldReward <= 0);

        CharProgress.SetActive(true);
        // Achievements follow the banner actually left active, so a draw or invalid result grants
        // none. A 3–0 win adds a second achievement, and a 3–0 win without a death adds a third.
        if (YouWin.activeSelf)
        {
            GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_apprentice_wizard");


            if (GameManager.Instance.GameHUD.GetPlayerPoints() == 3 && GameManager.Instance.GameHUD.GetEnemyPoints() == 0)
            {
                GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_pawnage");

                if (GameManager.Instance.ThePlayer.GetDeaths() <= 0)
                {
                    GameManager.Instance.GooglePlayServices.AchievementCompleted("achievement_world_of_pawncraft");
                }
            }
        }

        // xp is animated only below level 10. Otherwise the stats are drawn at once from the
        // current class level, with HP = BASE_HP + level × HP_PER_LEVEL and power =
        // POWER_PER_LEVEL × level + 18.
        if (iXpReward > 0 && m_iOldLevel < 10)
        {
            m_pGiveExpCo = StartCoroutine(GiveExpCoroutine(iXpReward));
        }
        else
        {
            int iClassLevel = GameManager.Instance.GetCurrentHeroClassData().Level;
            int iCurrentHp = GameManager.BASE_HP + iClassLevel * GameManager.HP_PER_LEVEL;
            int iCurrentPow = GameManager.POWER_PER_LEVEL * iClassLevel + 18;

            HpStatText.text = string.Empty + iCurrentHp;
            PowStatText.text = string.Empty + iCurrentPow;
            XpText.text = m_iOldCurrentXp + "/" + m_iOldNextExp;
            ExpBar.SetValue(m_iOldCurrentXp, m_iOldNextExp);
            XpRewardText.text = string.Empty;
            LevelText.text = string.Empty + m_iOldLevel;
        }

    }

    private Coroutine m_pGiveExpCo;

    void RefreshRating()
    {
        // Rated elements show from level 10 up. Rank bands are: up to 50 rk01, 51–150 rk02,
        // 151–250 rk03, 251–350 rk04, above 350 rk05; e.g. 200 picks rk03.
        RatedStuff.SetActive(m_iOldLevel >= 10);
        NonRatedStuff.SetActive(m_iOldLevel < 10);
        string iconRef = "rk01";
        int rank = GameManager.Instance.ThePlayer.Rank;

        RatingText.text = string.Empty + rank;

        if (rank > 50 && rank <= 150)
        {
            iconRef = "rk02";
        }
        else if (rank > 150 && rank <= 250)
        {
            iconRef = "rk03";
        }
        else if (rank > 250 && rank <= 350)
        {
            iconRef = "rk04";
        }
        else if (rank > 350)
        {
            iconRef = "rk05";
        }

        GameUtils.ActivateChild(Ranks, iconRef);

    }

    /// <summary>
    /// Counts the reward up one xp point per step, about 0.05 s apart after a 0.5 s pause, with the
    /// collect button hidden until it ends. Example: at 8/10 with 5 xp, the second step reaches
    /// 10/10 and the level rises. xp then resets to 0 out of the class's ExpNext, and the remaining
    /// 3 points continue from there.
    /// </summary>
    IEnumerator GiveExpCoroutine(int iExp) {
      int iExpToGive = iExp;

      CollectButton.SetActive(false);

      int iClassLevel = GameManager.Instance.GetCurrentHeroClassData().Level;
      int iCurrentHp = GameManager.BASE_HP + iClassLevel * GameManager.HP_PER_LEVEL;
      int iCurrentPow = GameManager.POWER_PER_LEVEL * iClassLevel + 18;

      HpStatText.text = string.Empty + iCurrentHp;
      PowStatText.text = string.Empty + iCurrentPow;


      XpText.text = m_iOldCurrentXp + "/" + m_iOldNextExp;
      ExpBar.SetValue(m_iOldCurrentXp, m_iOldNextExp);

      XpRewardText.text = "+" + iExp + " xp";

      LevelText.text = string.Empty + m_iOldLevel;

      yield return new WaitForSeconds( 0.5f );

      while (iExpToGive > 0) {
        iExpToGive--;

        m_iOldCurrentXp++;

        XpRewardText.text = "+" + iExpToGive + " xp";

        XpText.text = m_iOldCurrentXp + "/" + m_iOldNextExp;

        RefreshRating();

        ExpBar.SetValue(m_iOldCurrentXp, m_iOldNextExp);

        if (m_iOldCurrentXp >= m_iOldNextExp) {
          m_iOldCurrentXp = 0;
          m_iOldNextExp = GameManager.Instance.GetCurrentHeroClassData().ExpNext;
          m_iOldLevel++;

          LevelText.text = string.Empty + m_iOldLevel;
          XpText.text = m_iOldCurrentXp + "/" + m_iOldNextExp;


          ExpBar.SetValue(m_iOldCurrentXp, m_iOldNextExp);
          RefreshRating();
          GameAudioManager.Instance.PlaySound("char_levelup", false);

          // Toggling the level-up object off and on replays it even if it is still showing from an
          // earlier level-up.
          LevelUpStuff.SetActive(false);
          LevelUpStuff.SetActive(true);

          yield return new WaitForSeconds( 0.3f );



            int iHpToGive = GameManager.HP_PER_LEVEL;
            int iPowToGive = GameManager.POWER_PER_LEVEL;

             StatsIncreaseLifeText.gameObject.SetActive(false);
              StatsIncreaseLifeText.gameObject.SetActive(true);
             StatsIncreaseLifeText.text = "+" + iHpToGive;

             yield return new WaitForSeconds( 0.1f );

             StatsIncreasePowText.gameObject.SetActive(false);
             StatsIncreasePowText.gameObject.SetActive(true);
             StatsIncreasePowText.text = "+" + iPowToGive;




          // HP and then power are counted up one point at a time, each with a sound, so a level-up
          // adds roughly HP_PER_LEVEL × 0.08 s plus POWER_PER_LEVEL × 0.1 s to the animation.
          while (iHpToGive > 0)
          {
            if (iHpToGive > 0) {
              iHpToGive--;
              iCurrentHp++;

              HpStatText.text = string.Empty + iCurrentHp;
              StatsIncreaseLifeText.text = "+" + iHpToGive;
              GameAudioManager.Instance.PlaySoundWithPitch("xp_gain", 1f, 1.2f);
              yield return new WaitForSeconds( 0.08f );
            }

          }

          StatsIncreaseLifeText.text = string.Empty;

          while (iPowToGive > 0)
          {
            if (iPowToGive > 0) {
              iPowToGive--;
              iCurrentPow++;

              PowStatText.text = string.Empty + iCurrentPow;
              StatsIncreasePowText.text = "+" + iPowToGive;

              GameAudioManager.Instance.PlaySoundWithPitch("xp_gain", 1f, 1.2f);

              yield return new WaitForSeconds( 0.1f );
            }

          }

          StatsIncreasePowText.text = string.Empty;



        }


      // The per-point sound stops once level 10 is reached mid-animation.
      if (m_iOldLevel < 10) {
        GameAudioManager.Instance.PlaySoundWithPitch("xp_gain", 0.4f, 0.9f);
      }

        yield return new WaitForSeconds(0.05f);
      }

      XpRewardText.text = string.Empty;

      // Unlock popups and the collect/leave buttons come only after the full count-up, so stopping
      // the coroutine in OnLeaveClick skips them.
      CheckForUnlockedSkills();


      CollectButton.SetActive(m_iGoldToCollect > 0);
      LeaveButton.SetActive(m_iGoldToCollect <= 0);

    }

    public void OnLeaveClick() {
        if (m_pGiveExpCo != null)
        {
            StopCoroutine(m_pGiveExpCo);
        }

      // The pending gold goes to the gold feedback anchored on the GoldReward rect and is then
      // zeroed, so it cannot be passed on twice.
      if (m_iGoldToCollect > 0) {
        GameManager.Instance.GoldFeedback.ShowGoldFeedback(m_iGoldToCollect, GoldReward.GetComponent<RectTransform>(), 1);
        m_iGoldToCollect = 0;
      }

       GameManager.Instance.ShowMenu<UIMain>();
    }
}
