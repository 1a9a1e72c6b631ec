/*
 * Records each completed achievement once, keyed by name, and reports it through Social when
 * logged in. A report sets lastReportedDate only on success. Each successful login reports every
 * recorded achievement again, and ReportAchievement skips the ones already reported, so failed
 * reports are retried.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Google Play Games through Unity's Social: login, achievements recorded and reported, the achievements UI.
/// </summary>
public class WowGooglePlay : MonoBehaviour
{
    /// <summary>
    /// Static, so shared across instances; a failed login sets it back to false.
    /// </summary>
    public static bool IsLogged = false;

    Dictionary<string, GoogleAchievement> m_kAchievements = new Dictionary<string, GoogleAchievement>();

    public void LogIn()
    {
        if (IsLogged)
            return;
        LogInForced();
    }

    /// <summary>
    /// Authenticates even when already logged in.
    /// </summary>
    public void LogInForced()
    {
        Social.localUser.Authenticate(OnAuthenticated);
    }

    void OnAuthenticated(bool bSuccess)
    {
        IsLogged = bSuccess;
        Debug.Log("google play login " + (bSuccess ? "done" : "failed"));
        if (!IsLogged)
            return;

        foreach (var i in m_kAchievements)
        {
            ReportAchievement(i.Value);
        }
    }

    public void AchievementCompleted(string strName)
    {
        // Duplicate names are ignored, so each achievement is reported at most once per instance.
        if (m_kAchievements.ContainsKey(strName))
            return;

        GoogleAchievement pAchievement = new GoogleAchievement();
        pAchievement.AchievementName = strName;
        // The name doubles as the Social achievement ID.
        pAchievement.id = strName;
        pAchievement.percentCompleted = 100.0f;
        pAchievement.completed = true;
        m_kAchievements.Add(strName, pAchievement);
        UIDebug.Log("achievement completed " + strName);

        if (IsLogged)
            ReportAchievement(pAchievement);
    }

    void ReportAchievement(GoogleAchievement pAchievement)
    {
        // DateTime.MinValue marks an achievement not yet reported successfully.
        if (pAchievement.lastReportedDate != DateTime.MinValue)
            return;

        Social.ReportProgress(pAchievement.id, pAchievement.percentCompleted, bSuccess =>
        {
            // A failure leaves the date unset, so the next successful login retries.
            if (bSuccess)
                pAchievement.lastReportedDate = DateTime.Now;
            Debug.Log("achievement reported " + pAchievement.id + " " + bSuccess);
        });
    }

    public void ShowAchievements()
    {
        Social.ShowAchievementsUI();
        // Also tells the server that the menu was opened.
        GameManager.Instance.SendWatchingAchievementMenu();
    }
}
