/*
 * Button that steps through a list of states on each click, showing each state's sprite and
 * localization key and reporting the new index through OnChange. The click listener is added in
 * OnEnable and removed in OnDisable, so it is registered once while enabled.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MIMELIO.UI
{
	[RequireComponent(typeof(Button))]
	public class CycleButton : MonoBehaviour
	{
		[System.Serializable]
		public class CycleState
		{
			public Sprite Sprite;
			public string LocalizationKey;
		}

		[SerializeField] CycleState[] _states;
		[SerializeField] Image _targetGraphic;
		[SerializeField] LocalizedText _textField;

		[System.Serializable]
		public class ChangeEvent : UnityEvent<int> { }
		public ChangeEvent OnChange = new ChangeEvent();

		int _currentState;
		public int CurrentState
		{
			get { return _currentState; }
			set
			{
				// Out-of-range values are ignored, and setting the property directly does not
				// raise OnChange.
				if ((value >= 0) && (value < _states.Length))
				{
					_currentState = value;
					if (_targetGraphic != null)
					{
						_targetGraphic.sprite = _states[_currentState].Sprite;
					}

					if (_textField != null)
					{
						_textField.Key = _states[_currentState].LocalizationKey;
					}
				}
			}
		}

		void Awake()
		{
		}

		void OnDisable()
		{
			Button button = GetComponent<Button>();
			button.onClick.RemoveListener(OnButtonClick);
		}

		void OnEnable()
		{
			Button button = GetComponent<Button>();
			button.onClick.AddListener(OnButtonClick);
		}

		public void OnButtonClick()
		{
			int nextState = _currentState + 1;
			// Wraps around: with three states, a click at index 2 goes to 0.
			if (nextState >= _states.Length) nextState = 0;

			CurrentState = nextState;
			OnChange.Invoke(nextState);
		}
	}
}
