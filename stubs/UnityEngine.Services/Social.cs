// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (Unity engine): the local platform, never signed in, reports nothing.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void LoadAchievements(Action<IAchievement[]> callback);
		void ShowAchievementsUI();
	}

	// The platform Unity falls back on where no game service is active: no one can sign in, so every call answers "no".
	public class Local : ISocialPlatform
	{
		private sealed class LocalUser : ILocalUser
		{
			public string userName => "";
			public string id => "0";
			public bool authenticated => false;

			/// <summary>
			/// This stub always answers false, while Unity's Local platform signs in a local user
			/// and answers true.
			/// </summary>
			public void Authenticate(Action<bool> callback)
			{
				callback?.Invoke(false);
			}
		}

		public ILocalUser localUser { get; } = new LocalUser();

		/// <summary>
		/// Progress is never recorded here, while Unity's Local platform stores it once signed in
		/// and answers true.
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
			Debug.Log("ShowAchievementsUI: not signed in to a game service.");
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		private static ISocialPlatform s_active = new Local();

		public static ISocialPlatform Active
		{
			get { return s_active; }
			set { s_active = value ?? new Local(); }
		}

		public static ILocalUser localUser => Active.localUser;

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Active.ReportProgress(achievementID, progress, callback);
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			Active.LoadAchievements(callback);
		}

		public static void ShowAchievementsUI()
		{
			Active.ShowAchievementsUI();
		}
	}
}
