// Stand-in for UnityEngine.UI selectables (Unity UI package): Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private Graphic m_TargetGraphic;

		public bool interactable
		{
			get { return m_Interactable; }
			// Only stores the flag; Unity's setter also clears the EventSystem selection when this
			// object is selected and made non-interactable, and refreshes the transition.
			set { m_Interactable = value; }
		}

		public Graphic targetGraphic
		{
			get { return m_TargetGraphic; }
			set { m_TargetGraphic = value; }
		}

		// Interactable itself and not blocked by a CanvasGroup above it.
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
			{
				return false;
			}
			for (Transform t = transform; t != null; t = t.parent)
			{
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (g.enabled && !g.interactable)
					{
						return false;
					}
					if (g.enabled && g.ignoreParentGroups)
					{
						return true;
					}
				}
			}
			return true;
		}

		public virtual void Select()
		{
			EventSystem es = EventSystem.current;
			if (es != null)
			{
				es.SetSelectedGameObject(gameObject);
			}
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			// Any mouse button selects here; Unity's Selectable ignores presses other than the
			// left button.
			if (IsActive() && IsInteractable())
			{
				Select();
			}
		}

		/// <summary>
		/// Empty in this stub; Unity's pointer and selection handlers track pressed, hovered and
		/// selected state to drive the transition of targetGraphic.
		/// </summary>
		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		// A click reaches onClick only when the button is active and interactable, as in Unity.
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// Any pointer button presses here, unlike Unity's Button, which ignores clicks other
			// than the left button.
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();
		}

		private void Press()
		{
			if (IsActive() && IsInteractable())
			{
				m_OnClick.Invoke();
			}
		}
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField] private bool m_IsOn;
		[SerializeField] private ToggleGroup m_Group;
		[SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

		public ToggleEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value, true); }
		}

		public ToggleGroup group
		{
			get { return m_Group; }
			set { SetToggleGroup(value, true); }
		}

		public void SetIsOnWithoutNotify(bool value)
		{
			Set(value, false);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetToggleGroup(m_Group, false);
		}

		protected override void OnDisable()
		{
			SetToggleGroup(null, false);
			base.OnDisable();
		}

		private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			if (m_Group != null)
			{
				m_Group.UnregisterToggle(this);
			}
			if (setMemberValue)
			{
				m_Group = newGroup;
			}
			if (newGroup != null && IsActive())
			{
				newGroup.RegisterToggle(this);
				if (m_IsOn)
				{
					newGroup.NotifyToggleOn(this, true);
				}
			}
		}

		// In an active group that does not allow switching off, the last toggle on stays on.
		private void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value)
			{
				return;
			}
			m_IsOn = value;
			if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
			{
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this, sendCallback);
				}
			}
			if (sendCallback)
			{
				m_OnValueChanged.Invoke(m_IsOn);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// Any pointer button toggles here; Unity's Toggle acts only on a left click.
			InternalToggle();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			InternalToggle();
		}

		private void InternalToggle()
		{
			if (IsActive() && IsInteractable())
			{
				isOn = !isOn;
			}
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] private bool m_AllowSwitchOff;
		private readonly List<Toggle> _toggles = new List<Toggle>();

		public bool allowSwitchOff
		{
			get { return m_AllowSwitchOff; }
			set { m_AllowSwitchOff = value; }
		}

		protected override void Start()
		{
			EnsureValidState();
			base.Start();
		}

		protected override void OnEnable()
		{
			EnsureValidState();
			base.OnEnable();
		}

		internal void RegisterToggle(Toggle toggle)
		{
			if (!_toggles.Contains(toggle))
			{
				_toggles.Add(toggle);
			}
		}

		internal void UnregisterToggle(Toggle toggle)
		{
			_toggles.Remove(toggle);
		}

		internal void NotifyToggleOn(Toggle toggle, bool sendCallback)
		{
			// No membership check here; Unity throws an ArgumentException when the toggle is not
			// registered with this group.
			foreach (Toggle t in _toggles.ToArray())
			{
				if (t == toggle)
				{
					continue;
				}
				if (sendCallback)
				{
					t.isOn = false;
				}
				else
				{
					t.SetIsOnWithoutNotify(false);
				}
			}
		}

		public bool AnyTogglesOn()
		{
			return _toggles.Find(t => t.isOn) != null;
		}

		public IEnumerable<Toggle> ActiveToggles()
		{
			return _toggles.Where(t => t.isOn);
		}

		public void SetAllTogglesOff(bool sendCallback = true)
		{
			bool old = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			foreach (Toggle t in _toggles.ToArray())
			{
				if (sendCallback)
				{
					t.isOn = false;
				}
				else
				{
					t.SetIsOnWithoutNotify(false);
				}
			}
			m_AllowSwitchOff = old;
		}

		private void EnsureValidState()
		{
			if (!m_AllowSwitchOff && !AnyTogglesOn() && _toggles.Count != 0)
			{
				_toggles[0].isOn = true;
				NotifyToggleOn(_toggles[0], true);
			}
			Toggle first = _toggles.Find(t => t.isOn);
			if (first != null)
			{
				NotifyToggleOn(first, true);
			}
		}
	}

	/// <summary>
	/// Has no fill or handle, direction, or drag and keyboard handling as Unity's Slider does; the
	/// value changes only through these members.
	/// </summary>
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField] private float m_MinValue;
		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] private bool m_WholeNumbers;
		[SerializeField] private float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public float minValue
		{
			get { return m_MinValue; }
			set { m_MinValue = value; Set(m_Value, true); }
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set { m_MaxValue = value; Set(m_Value, true); }
		}

		public bool wholeNumbers
		{
			get { return m_WholeNumbers; }
			set { m_WholeNumbers = value; Set(m_Value, true); }
		}

		// Clamped to [minValue, maxValue] (rounded with wholeNumbers); a change fires onValueChanged.
		public float value
		{
			get { return m_WholeNumbers ? (float)Math.Round(m_Value) : m_Value; }
			set { Set(value, true); }
		}

		public void SetValueWithoutNotify(float input)
		{
			Set(input, false);
		}

		private void Set(float input, bool sendCallback)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers)
			{
				v = (float)Math.Round(v);
			}
			if (m_Value == v)
			{
				return;
			}
			m_Value = v;
			if (sendCallback)
			{
				m_OnValueChanged.Invoke(v);
			}
		}
	}

	public class Scrollbar : Selectable
	{
		[Serializable]
		public class ScrollEvent : UnityEvent<float>
		{
		}

		[SerializeField] private float m_Value;
		[SerializeField] private float m_Size = 0.2f;
		[SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

		public ScrollEvent onValueChanged => m_OnValueChanged;

		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp01(value);
				if (m_Value != v)
				{
					m_Value = v;
					m_OnValueChanged.Invoke(v);
				}
			}
		}

		public float size
		{
			get { return m_Size; }
			set { m_Size = Mathf.Clamp01(value); }
		}
	}
}
