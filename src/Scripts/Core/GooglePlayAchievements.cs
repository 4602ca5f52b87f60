/*
 * Connects to Google Play Games, signs the local user in, and caches which achievements are
 * already completed. After that it reports newly unlocked game achievements to Google Play.
 * Reporting is wired up only after the achievement list loads, by assigning OnAchievementUnlock to
 * the shared achievements object.
 */
using MIMELIO.Customer;
using MIMELIO.Data;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace MIMELIO.Core
{
    public class GooglePlayAchievements : MonoBehaviour
    {
        /// <summary>
        /// Maps each Google Play achievement id to its completed flag, so reports are skipped for
        /// achievements already done.
        /// </summary>
        private Dictionary<string, bool> _achievementStatus = new Dictionary<string, bool>();

        void Start()
        {
            // Uses the default client configuration. The platform must be initialized and
            // activated before the Social calls below go to Google Play.
            var config = new PlayGamesClientConfiguration.Builder()
                .Build();

            PlayGamesPlatform.InitializeInstance(config);
            // recommended for debugging:
            PlayGamesPlatform.DebugLogEnabled = true;
            // Activate the Google Play Games platform
            PlayGamesPlatform.Activate();

            if (!Social.localUser.authenticated)
            {
                Social.localUser.Authenticate((success) =>
                {
                    if (success)
                    {
                        RequestAchievements();
                    }
                });
            }
            else
            {
                RequestAchievements();
            }
        }

        void RequestAchievements()
        {
            if (Social.localUser.authenticated)
            {
                Social.LoadAchievements(achievements =>
                {
                    // The unlock handler is assigned only when at least one achievement loaded. An
                    // empty result or a failed sign-in leaves reporting unhooked.
                    if (achievements.Length > 0)
                    {
                        foreach (IAchievement achievement in achievements)
                        {
                            _achievementStatus[achievement.id] = achievement.completed;
                        }
                        MIMELIO.Achievements.Instance.OnAchieved = OnAchievementUnlock;
                    }
                });
            }
        }

        void OnDestroy()
        {
        }

        void OnAchievementUnlock(Data.Achievement achievement)
        {
            // Reports 100% progress only for achievements that have a Google Play id and are not
            // yet marked completed. The cache is updated only when the report succeeds, so a
            // failed report can be tried again on the next unlock.
            if (!string.IsNullOrEmpty(achievement.GooglePlayId) && Social.localUser.authenticated && !_achievementStatus[achievement.GooglePlayId])
            {
                Social.ReportProgress(achievement.GooglePlayId, 100.0f, (bool success) =>
                {
                    if (success)
                    {
                        _achievementStatus[achievement.GooglePlayId] = true;
                    }
                });
            }
        }
    }
}
