// Stand-in for Google Play Games plugin: a platform no one can sign in to; callbacks answer failure and nothing is sent.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private sealed class LocalUser : ILocalUser
		{
			public string userName => "";
			public string id => "";
			public bool authenticated => false;

			/// <summary>
			/// Always answers false without trying to sign in, unlike the plugin, which attempts a
			/// sign-in first.
			/// </summary>
			public void Authenticate(Action<bool> callback)
			{
				callback?.Invoke(false);
			}
		}

		private static PlayGamesPlatform _instance;

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance => _instance ?? (_instance = new PlayGamesPlatform());

		public ILocalUser localUser { get; } = new LocalUser();

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			_instance = new PlayGamesPlatform();
		}

		// Makes this the platform behind UnityEngine.Social.
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public bool IsAuthenticated()
		{
			return localUser.authenticated;
		}

		public void Authenticate(Action<bool> callback)
		{
			localUser.Authenticate(callback);
		}

		public void SignOut()
		{
		}

		/// <summary>
		/// Always answers false and sends nothing, unlike the plugin, which submits the progress.
		/// </summary>
		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			callback?.Invoke(false);
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			callback?.Invoke(new IAchievement[0]);
		}

		public void ShowAchievementsUI()
		{
			if (DebugLogEnabled)
			{
				Debug.Log("PlayGamesPlatform.ShowAchievementsUI: not signed in.");
			}
		}
	}
}
