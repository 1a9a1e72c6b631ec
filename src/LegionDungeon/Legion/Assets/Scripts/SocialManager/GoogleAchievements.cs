using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

// Helper class to handle the achievement display.
// See: http://developer.android.com/google/play/achievements.html
public class GoogleAchievement
{
    public string AchievementName;
    /// <summary>
    /// Plain data holder. Nothing here keeps percentCompleted within 0-100 or consistent with
    /// completed.
    /// </summary>
    public string id;

    // Achievement steps are stored based on percentage. E.g. 0-100.
    public float percentCompleted;

    // If this is true when "Save" is called then we unlock the achievement.
    public bool completed;

    // To tell us that the achievement data has been loaded already.
    public bool loaded;

    // The last time the achievement was reported to Google Play by the user.
    public DateTime lastReportedDate;
}
