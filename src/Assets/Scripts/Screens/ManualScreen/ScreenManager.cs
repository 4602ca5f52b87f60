/*
 * Shows manual sections in response to tab toggles and returns to the start menu on back. The back
 * handler is registered with AppManager while the screen is enabled and removed on disable, so it
 * fires only while this screen is active. Each SectionDef ties a section id to its toggle and its
 * content.
 */
using UnityEngine;
using UnityEngine.UI;
using MIMELIO.Core;

namespace MIMELIO.ManualScreen
{
	public class ScreenManager: MonoBehaviour
	{
		public enum ManualSection
		{
			Overview            = 0,
			GameRules           = 1,
			GameStart           = 2,
			CardNotation        = 3,
			TurnSequence        = 4,
			CardActions         = 5,
			RemovingCards       = 6,
			ExampleOfPlay       = 7,
			Showdown            = 8,
			Scoring             = 9,
			DuoPlayer           = 10,
			SinglePlayer        = 11,
			GameType            = 12,
			Setup               = 13
		}
		[System.Serializable]
		public class SectionDef
		{
			public ManualSection SectionId;
			public Toggle Toggle;
			public RectTransform Content;
			public bool Active = true;
		}
		[Header("Sections")]
		[SerializeField] private SectionDef[] _sections;

		private void OnEnable()
		{
			AppManager.Instance.AddBackButtonHandler(BackButtonHandler);
		}
		private void OnDisable()
		{
			AppManager.Instance.RemoveBackButtonHandler(BackButtonHandler);
		}
		private void BackButtonHandler()
		{
			BackButton();
		}
		public void BackButton()
		{
			ScreenWrangler.Instance.FadeToScreen(GameScreen.Id.StartMenu);
		}
		/// <summary>
		/// sectionIndex indexes _sections rather than ManualSection. Content shows only when the
		/// toggle is on and Active is true, so a section with Active false stays hidden even when
		/// selected.
		/// </summary>
		public void OnSectionToggle(int sectionIndex)
		{
			var sectionDef = _sections[sectionIndex];
			if (sectionDef.Toggle.isOn && sectionDef.Active)
			{
				sectionDef.Content.gameObject.SetActive(true);
			}
			else
			{
				sectionDef.Content.gameObject.SetActive(false);
			}
		}
	}
}
