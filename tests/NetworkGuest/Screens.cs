// The screens a network game goes through, built when their scene loads as the scene files would, with only the widgets
// their handlers touch: a spec names serialized fields, "name*n" an array of n, ".name" a component on the owner's own object.
using System;
using System.Collections.Generic;
using System.Reflection;
using MIMELIO.Flow;
using MIMELIO.JoinInternetGameScreen;
using MIMELIO.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static MIMELIO.Example.Program;
using JoinScreen = MIMELIO.JoinInternetDirectGame.ScreenManager;
using StagingScreen = MIMELIO.StagingOnlineDirectScreen.ScreenManager;

namespace MIMELIO.Tests.Network
{
	/// <summary>
	/// Replaces each network scene's widgets with bare objects made in code, holding only the
	/// serialized fields that the screen handlers read.
	/// </summary>
	public static class Screens
	{
		// The widgets of the widgets.
		private static readonly Dictionary<Type, string> Parts = new Dictionary<Type, string>
		{
			[typeof(InetPlayerRow)] = "_playerNameField _readyToggle CharacterRows*2",
			[typeof(CharacterRowDisplay)] = "_portraitImage _nameLabel _variantsSection",
			[typeof(EditCharacterButton)] = "._toggle _portraitImage _nameLabel _variants*0",
			[typeof(CharacterPickList)] = "_itemParent _randomOption",
			[typeof(CharacterPickListItem)] = "_toggle _portraitImage _nameLabel",
			[typeof(CharacterVariantSection)] = "Toggles*0 Content",
			[typeof(ToggleWithLabel)] = "Toggle Label",
			[typeof(ScrollRect)] = "m_Content",
			[typeof(JoinInternetDirectGame.ConnectFailedDialog)] = "Content",
			[typeof(LANGameListEntry)] = "_nameField _currentPlayerCountField _numberOfPlayersField _tableTalkField _difficultyField _characterImages*5",
		};

		/// <summary>
		/// Call once: each call wraps the current callback again, so a second call would build
		/// every screen twice.
		/// </summary>
		public static void BuildOnLoad()
		{
			Action<Scene, LoadSceneMode> program = SceneManager.BuildScene;
			SceneManager.BuildScene = (scene, mode) =>
			{
				// The captured previous callback runs first, so the scene's own loading is done
				// before any screen object is added.
				program(scene, mode);
				switch (GameScreen.GetId(scene.name))
				{
					case GameScreen.Id.JoinInternetGame:
						// Specs without a dot get a new child object under the panel named after
						// the field, such as "_gameList".
						Make<LANGamesPanel>("_passwordField _playerNameField _spectatorToggle _connectButton _gameList _listEntryTemplate _hostInfoName _hostInfoAddresses*1 _hostVersion", lan =>
						{
							// Runs while the panel is still inactive, so its startup code already
							// sees the toggle group and the hidden template.
							Get<ScrollRect>(lan, "_gameList").content.gameObject.AddComponent<ToggleGroup>();
							GameObject template = Get<LANGameListEntry>(lan, "_listEntryTemplate").gameObject;
							template.AddComponent<Toggle>();
							template.SetActive(false);
						});
						break;
					case GameScreen.Id.JoinDirectGame:
						Make<JoinScreen>("_localPlayerArea _remotePlayersArea _playerRows*2 _variantToggleTemplate _variantSection _variantToggles _localCharacterToggle _localSecondCharacterToggle _localPlayerRow _characterPickList _dialogLayer _dialogCover _connectInfoDialog _connectFailedDialog _hostAddressField _gamePortField _passwordField _playerNameField _connectDisconnectButton _connectingDialog _connectingAddressField _backButtonLocalization _networkUnavailableDialog", join =>
						{
							// Widget made this row a child of the screen object; it is moved under
							// the local player area without keeping its world position.
							Transform row = Get<InetPlayerRow>(join, "_localPlayerRow").transform;
							row.name = "Local Player Row";
							row.SetParent(Get<GameObject>(join, "_localPlayerArea").transform, false);
							Get<JoinInternetDirectGame.ConnectFailedDialog>(join, "_connectFailedDialog").gameObject.SetActive(false);
						});
						break;
					case GameScreen.Id.StagingOnlineDirect:
						// Null because this screen needs nothing beyond the wired fields.
						Make<StagingScreen>("_hostingActiveContent _hostingSetupContent _onwardButton _gameIdSection _advertisedGameId _localPlayerRow _localPlayerCharacterToggles*2 _characterPickList _variantToggleTemplate _variantSection _variantToggles _playerRows*2 _gameNameArea _gameNameInput _playerNameArea _playerNameInput _gamePortInput _passwordInput _startHostingButton _spectatorToggle _spectatorPasswordInput _passiveHostToggle _passiveHostDescription _hostInstructionsText _networkUnavailableDialog", null);
						break;
					case GameScreen.Id.Play:
						// Play has no wired widgets; this object only drives the session each
						// frame.
						new GameObject("Play").AddComponent<PlayScreen>();
						break;
				}
			};
		}

		// The play screen's part in the game's flow, as PlayScreenManager does it; the table's views are not built here.
		private class PlayScreen : MonoBehaviour
		{
			private void Start()
			{
				new ViewSequencer();
				Session.Instance.StartGame();
			}

			/// <summary>
			/// Advances the session once per rendered frame, for as long as the object exists.
			/// </summary>
			private void Update()
			{
				Session.Instance.Update();
			}
		}

		/// <summary>
		/// The object stays inactive until wiring and the callback finish, so the component's Awake
		/// and OnEnable run only once every field is set.
		/// </summary>
		private static void Make<T>(string widgets, Action<T> scene) where T : Component
		{
			var go = new GameObject(typeof(T).Name, typeof(RectTransform));
			go.SetActive(false);
			T component = go.AddComponent<T>();
			Wire(component, widgets);
			scene?.Invoke(component);
			go.SetActive(true);
		}

		private static void Wire(Component owner, string widgets)
		{
			foreach (string spec in widgets.Split(' '))
			{
				// A spec such as "_characterImages*5" splits into the field name and a count;
				// ".\_toggle" loses its dot here, but spec[0] still records it.
				string[] name = spec.TrimStart('.').Split('*');
				FieldInfo f = Field(owner, name[0]);
				if (name.Length == 1)
				{
					// A leading dot makes the widget the owner's own object rather than a new
					// child.
					f.SetValue(owner, Widget(owner, f.FieldType, name[0], spec[0] == '.'));
					continue;
				}
				// The count sets the array length, so "*0" stores an empty array; elements are
				// children named with their index appended, such as _characterImages0 to
				// _characterImages4.
				Array items = Array.CreateInstance(f.FieldType.GetElementType(), int.Parse(name[1]));
				for (int i = 0; i < items.Length; i++)
				{
					items.SetValue(Widget(owner, items.GetType().GetElementType(), name[0] + i, false), i);
				}
				f.SetValue(owner, items);
			}
		}

		private static object Widget(Component owner, Type type, string name, bool own)
		{
			// Every new object has a RectTransform, so Transform and RectTransform fields both
			// receive a RectTransform.
			GameObject go = own ? owner.gameObject : new GameObject(name, typeof(RectTransform));
			if (!own)
			{
				go.transform.SetParent(owner.transform, false);
			}
			if (type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform))
			{
				return type == typeof(GameObject) ? (object)go : go.transform;
			}
			// Reuses a component the object already has, which matters for dotted specs on the
			// owner, and adds one otherwise.
			Component widget = go.GetComponent(type) ?? go.AddComponent(type);
			// Recursion wires nested parts: an InetPlayerRow gets two CharacterRowDisplay
			// children, and each of those gets its own portrait, label and variants section. It
			// stops at types not listed in Parts.
			if (Parts.TryGetValue(type, out string parts))
			{
				Wire(widget, parts);
			}
			return widget;
		}
	}
}
