/*
 * Drives the client without input. Update counts down a timer and, every 1 to 2 seconds, takes one
 * step chosen by which screen is showing, checked in this order: login, results, main menu, then a
 * live match. After a login attempt it waits 6 seconds, and m_fLastMatchRequest throttles match
 * requests. In a match, PlayMatch either wanders or targets a random opponent and fires a slot.
 */
using UnityEngine;

/// <summary>
/// Plays the client by itself (GameManager.ENABLE_BOT_SESSION), to test a server:
/// logs in, asks for matches, moves and casts in them, leaves the results.
/// </summary>
public class BotTest : MonoBehaviour
{
    const float MATCH_REQUEST_RETRY = 15.0f;

    float m_fNextActionTimer = 1.0f;
    /// <summary>
    /// Starting at -15 lets the first request go through at once, since Time.time - (-15) is at
    /// least 15.
    /// </summary>
    float m_fLastMatchRequest = -MATCH_REQUEST_RETRY;

    void Update()
    {
        m_fNextActionTimer -= Time.deltaTime;
        if (m_fNextActionTimer > 0.0f)
            return;
        // Sets a fresh wait of 1 to 2 seconds, which a login attempt below overrides to 6.
        m_fNextActionTimer = Random.Range(1.0f, 2.0f);

        GameManager pGame = GameManager.Instance;
        if (pGame.LoginMenu.gameObject.activeSelf)
        {
            if (pGame.FirstLogin && !pGame.IsConnected())
            {
                UIDebug.Log("bot: login");
                pGame.OnFrostWizardClick();
                m_fNextActionTimer = 6.0f;
            }
        }
        else if (pGame.GameResultsMenu.gameObject.activeSelf)
        {
            UIDebug.Log("bot: leaving the results");
            pGame.GameResultsMenu.OnLeaveClick();
        }
        else if (pGame.MainMenu.gameObject.activeSelf && !pGame.IsMatchingOrPlaying())
        {
            // A request at 20 s allows the next one at 35 s, while the action timer keeps
            // resetting in between.
            if (Time.time - m_fLastMatchRequest < MATCH_REQUEST_RETRY)
                return;

            UIDebug.Log("bot: asking for a match");
            m_fLastMatchRequest = Time.time;
            pGame.PlayButton.OnRequestClick();
            // Confirms the potion choice if the request opened it.
            if (pGame.PotionChoice.activeSelf)
                pGame.MainMenu.OnPotionsConfirm();
        }
        else if (pGame.ThePlayer.IsPlaying && !pGame.ThePlayer.IsDead())
        {
            PlayMatch(pGame);
        }
    }

    void PlayMatch(GameManager pGame)
    {
        Hero pPlayer = pGame.ThePlayer;
        Hero pOpponent = pGame.GetRandomOpponent();
        bool bOpponentAlive = pOpponent != null && !pOpponent.IsDead();

        UISkillSlot[] slots = { pGame.GameHUD.SkillSlot_1, pGame.GameHUD.SkillSlot_2, pGame.GameHUD.SkillSlot_3, pGame.GameHUD.SkillSlot_4, pGame.GameHUD.SkillSlot_5 };
        // The int Range excludes its max, so any of the five slots can be picked.
        UISkillSlot pSlot = slots[Random.Range(0, slots.Length)];
        // No live opponent counts as out of range, and the && keeps pOpponent from being read when
        // it is null.
        bool bInRange = bOpponentAlive && Vector3.Distance(pPlayer.transform.position, pOpponent.transform.position) < pSlot.GetSkill().SkillRange;

        // When out of range, or one time in four even in range, the bot moves to a point within 4
        // units of the opponent instead of casting.
        if (!bInRange || Random.Range(0, 4) == 0)
        {
            // walk around the opponent (or around here when there is none)
            Vector3 kAround = bOpponentAlive ? pOpponent.transform.position : pPlayer.transform.position;
            pPlayer.Move(kAround + new Vector3(Random.Range(-4.0f, 4.0f), 0.0f, Random.Range(-4.0f, 4.0f)), -1);
            return;
        }

        pPlayer.SetTarget(pOpponent);
        pGame.GameHUD.ShowTarget(pOpponent);
        // Only skills with no skillshot are clicked; for the others the bot targets but casts
        // nothing.
        if (pSlot.GetSkill().SkillshotType == Skill.SkillShotTypes.NONE)
        {
            pSlot.OnSkillSlotClick();
        }
    }
}
