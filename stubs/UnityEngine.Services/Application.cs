// Stand-in for UnityEngine.Application, SystemInfo and their enums (Unity engine): paths, platform, language and log events of a desktop player.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		static Application()
		{
			Debug.MessageLogged += (condition, stackTrace, type) => RaiseLog(condition, stackTrace, (LogType)type);
		}

		// Raised for every message Debug logs (Debug.MessageLogged is wired here when Application is first used).
		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		// MIMELIO_DATA_PATH if set, else ~/.local/share/MIMELIO (the local application data folder); created if missing.
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("MIMELIO_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "MIMELIO");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

		public static RuntimePlatform platform
		{
			get
			{
				// Only Player values come back here, never an Editor one, unlike Unity, which
				// reports the editor when running in it.
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				{
					return RuntimePlatform.WindowsPlayer;
				}
				return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
			}
		}

		// The version of the program that runs (its entry assembly), as Unity gives the player's bundle version.
		public static string version
		{
			get
			{
				Assembly entry = Assembly.GetEntryAssembly();
				string v = entry?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
				if (string.IsNullOrEmpty(v))
				{
					v = entry?.GetName().Version?.ToString(3) ?? "1.0.0";
				}
				int plus = v.IndexOf('+');
				return plus >= 0 ? v.Substring(0, plus) : v;
			}
		}

		// A desktop player counts any interface that is up, the loopback too, as a local network.
		public static NetworkReachability internetReachability
		{
			get
			{
				try
				{
					bool up = NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
					return up ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
				}
				catch (NetworkInformationException)
				{
					return NetworkReachability.NotReachable;
				}
			}
		}

		public static SystemLanguage systemLanguage
		{
			get
			{
				string name = CultureInfo.CurrentUICulture.Name;
				if (string.IsNullOrEmpty(name))
				{
					name = Environment.GetEnvironmentVariable("LC_ALL") ?? Environment.GetEnvironmentVariable("LC_MESSAGES") ?? Environment.GetEnvironmentVariable("LANG") ?? "";
				}
				name = name.ToLowerInvariant().Replace('_', '-');
				string lang = name.Split('-', '.', '@')[0];
				if (lang == "zh")
				{
					return name.Contains("hant") || name.Contains("-tw") || name.Contains("-hk") || name.Contains("-mo") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
				}
				string[] table = Languages.Split(' ');
				for (int i = 0; i < table.Length; i += 2)
				{
					if (table[i] == lang)
					{
						return Enum.Parse<SystemLanguage>(table[i + 1]);
					}
				}
				return SystemLanguage.Unknown;
			}
		}

		public static void OpenURL(string url)
		{
			// Only logs the URL, unlike Unity, which hands it to the system's default handler to
			// open.
			Debug.Log("Application.OpenURL: " + url);
		}

		// The player ends as Unity's does: every script gets OnApplicationQuit, then the process exits.
		public static void Quit()
		{
			EngineLoop.SendToAll("OnApplicationQuit");
			Environment.Exit(0);
		}

		// Language code of the culture, then the SystemLanguage it stands for.
		private const string Languages = "af Afrikaans ar Arabic eu Basque be Belarusian bg Bulgarian ca Catalan cs Czech da Danish nl Dutch "
			+ "en English et Estonian fo Faroese fi Finnish fr French de German el Greek he Hebrew hu Hungarian is Icelandic id Indonesian "
			+ "it Italian ja Japanese ko Korean lv Latvian lt Lithuanian nb Norwegian nn Norwegian no Norwegian pl Polish pt Portuguese "
			+ "ro Romanian ru Russian sr SerboCroatian hr SerboCroatian bs SerboCroatian sk Slovak sl Slovenian es Spanish sv Swedish "
			+ "th Thai tr Turkish uk Ukrainian vi Vietnamese";
	}

	public static class SystemInfo
	{
		public static string deviceModel
		{
			get
			{
				const string dmi = "/sys/devices/virtual/dmi/id/product_name";
				try
				{
					return File.Exists(dmi) ? File.ReadAllText(dmi).Trim() : "PC";
				}
				catch (IOException)
				{
					return "PC";
				}
				catch (UnauthorizedAccessException)
				{
					return "PC";
				}
			}
		}

		public static string operatingSystem => RuntimeInformation.OSDescription;
	}
}
