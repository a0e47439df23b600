using System;
using UnityEngine;

/// <summary>
/// Sign-in to the social platform, leaderboard, achievements, sharing and rating.
/// </summary>
public class SocialUtils
{
    private const string kLeaderboardId = "leaderboard_best_scores";
    private const string kAgeAchievementIdFormat = "achievement_age_{0}";
    private const string kShareUrlFormat = "https://example.invalid/share?score={0}";
    private const string kAppId = "com.example.mergegame";
    private const string kStorePageUrl = "market://details?id=" + kAppId;

    private static SocialUtils m_Instance;

    public static SocialUtils Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new SocialUtils();
            }
            return m_Instance;
        }
    }

    /// <summary>
    /// Signs in only when the player was signed in last time; otherwise reports false at once.
    /// </summary>
    public void Initialize(Action<bool> callback)
    {
        if (PlayerStats.Instance.AutoSignInToSocialPlatform)
        {
            Social.localUser.Authenticate((bool success) =>
            {
                callback(success);
            });
        }
        else
        {
            callback(false);
        }
    }

    public bool IsUserAuthenticatedInSocialPlatform()
    {
        return Social.localUser.authenticated;
    }

    public void ShowLeaderboard()
    {
        RunSignedIn(() =>
        {
            Social.ReportScore((int)PlayerStats.Instance.BestScores, kLeaderboardId, (bool success) => { });
            Social.ShowLeaderboardUI();
        });
    }

    public void ShowAchievementsUI()
    {
        RunSignedIn(() =>
        {
            Social.ShowAchievementsUI();
        });
    }

    /// <summary>
    /// Reports the achievement of the age reached.
    /// </summary>
    public void CheckForNewAchievements()
    {
        if (IsUserAuthenticatedInSocialPlatform())
        {
            string achievementId = string.Format(kAgeAchievementIdFormat, (int)PlayerStats.Instance.AgeId);
            Social.ReportProgress(achievementId, 100.0, (bool success) => { });
        }
    }

    public void ShareResult(int scores)
    {
        Application.OpenURL(string.Format(kShareUrlFormat, scores));
    }

    public void RateApp()
    {
        Application.OpenURL(kStorePageUrl);
    }

    /// <summary>
    /// No native review prompt; the caller shows its own rate window.
    /// </summary>
    public bool ShowNativeReviews()
    {
        return false;
    }

    /// <summary>
    /// Runs the action at once when signed in. Otherwise signs in late: the app shows the static
    /// transition screen meanwhile and may reload better saved data, and the action runs only if
    /// sign-in succeeded.
    /// </summary>
    private void RunSignedIn(Action action)
    {
        if (IsUserAuthenticatedInSocialPlatform())
        {
            action();
            return;
        }

        AppStateController.Instance.OnLateSignInInitiated();

        Social.localUser.Authenticate((bool success) =>
        {
            AppStateController.Instance.OnLateSignInFinished();

            if (success)
            {
                action();
            }
        });
    }
}
