using UnityEngine;
using UnityEngine.SceneManagement;

namespace MIMELIO
{
	/// <summary>
	/// Static class for retrieving the string names of the game screen scenes.
	/// </summary>
	public sealed class GameScreen
	{
		public enum Id
		{
			None,
			StartMenu,
			CardBrowser,
			Credits,
			JoinInternetGame,
			JoinDirectGame,
			Manual,
			Unused_Options,
			Play,
			SetupGame,
			Shop,
			StagingHotseat,
			StagingOnline,
			StagingOnlineDirect,
			Showdown,
			Victory,
			Defeat,
			StagingSteam
		};
		public GameScreen() { }

		// The name of the screen is the name of the .unity scene file associated with the element.
		public static string[] Name = new string[]{
			null,
			"Start Menu",
			"Card Browser",
			"Credits",
			"Join Internet Game",
			"JoinInternetDirectGame",
			"Manual",
			"Options",
			"Play",
			"Setup Game",
			"Shop",
			"Staging Hotseat",
			"Staging Online",
			"StagingOnlineDirect",
			"Showdown",
			"Victory",
			"Defeat",
			"StagingSteam"
		};

		/// <summary>
		/// Name is indexed by Id, so both must keep the same order and length; None maps to null.
		/// </summary>
		public static string GetName(Id id)
		{
			return Name[(int)id];
		}

		public static Id GetId(string name)
		{
			// A null name matches the null entry, giving None just like an unknown name.
			for (int i = 0; i < Name.Length; i++)
			{
				if (name == Name[i])
					return (Id)i;
			}
			return Id.None;
		}
	}
}
