// Stand-in for TextMesh Pro (Unity package): text, input field and dropdown widgets as plain state; no glyph geometry.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = "";
		private readonly TMP_TextInfo _textInfo = new TMP_TextInfo();

		// Setting a different text raises TMPro_EventManager.TEXT_CHANGED_EVENT for this object.
		public virtual string text
		{
			get { return m_text; }
			set
			{
				string v = value ?? "";
				if (v == m_text)
				{
					return;
				}
				m_text = v;
				// Fires as soon as the text is set here, whereas TextMesh Pro raises this event
				// once it has regenerated the text mesh.
				TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this);
			}
		}

		// Always empty: nothing is laid out, so there are no characters, links or meshes.
		public TMP_TextInfo textInfo => _textInfo;

		public void SetText(string sourceText)
		{
			text = sourceText;
		}

		/// <summary>
		/// Does nothing here, unlike TextMesh Pro, which pushes changed vertex data such as the
		/// meshInfo colours to the mesh.
		/// </summary>
		public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
		{
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TMP_TextInfo
	{
		public int linkCount;
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
	}

	public struct TMP_LinkInfo
	{
		public int linkTextfirstCharacterIndex;
		public int linkTextLength;
		internal string _linkId;

		public string GetLinkID()
		{
			return _linkId ?? "";
		}
	}

	public struct TMP_CharacterInfo
	{
		public int materialReferenceIndex;
		public int vertexIndex;
	}

	public struct TMP_MeshInfo
	{
		public Color32[] colors32;
	}

	[Flags]
	public enum TMP_VertexDataUpdateFlags
	{
		None = 0,
		All = 255
	}

	public static class TMP_TextUtilities
	{
		// No glyph geometry exists, so no link is ever under a point.
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
		{
			return -1;
		}
	}

	public static class TMPro_EventManager
	{
		public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();
	}

	public class FastAction<A>
	{
		private readonly List<Action<A>> _delegates = new List<Action<A>>();

		public void Add(Action<A> rhs)
		{
			if (!_delegates.Contains(rhs))
			{
				_delegates.Add(rhs);
			}
		}

		public void Remove(Action<A> rhs)
		{
			_delegates.Remove(rhs);
		}

		public void Call(A a)
		{
			foreach (Action<A> d in _delegates.ToArray())
			{
				d(a);
			}
		}
	}

	public class TMP_InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[SerializeField] protected string m_Text = "";
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		public OnChangeEvent onValueChanged => m_OnValueChanged;

		// Setting a different text fires onValueChanged, as typing does.
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? "";
				if (v == m_Text)
				{
					return;
				}
				m_Text = v;
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		// Focused while it is the selected object (selecting an input field activates it).
		public bool isFocused => IsActive() && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
	}

	public class TMP_Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public OptionData()
			{
			}

			public OptionData(string text)
			{
				this.text = text;
			}

			public OptionData(string text, Sprite image)
			{
				this.text = text;
				this.image = image;
			}

			public string text { get; set; }
			public Sprite image { get; set; }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[SerializeField] private TMP_Text m_CaptionText;
		[SerializeField] private List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] private int m_Value;
		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		public TMP_Text captionText
		{
			get { return m_CaptionText; }
			set { m_CaptionText = value; RefreshShownValue(); }
		}

		public List<OptionData> options
		{
			get { return m_Options; }
			set { m_Options = value; RefreshShownValue(); }
		}

		public DropdownEvent onValueChanged => m_OnValueChanged;

		// Clamped to the options; a change fires onValueChanged.
		public int value
		{
			get { return m_Value; }
			set { Set(value, true); }
		}

		public void SetValueWithoutNotify(int input)
		{
			Set(input, false);
		}

		private void Set(int input, bool sendCallback)
		{
			if (input == m_Value || m_Options.Count == 0)
			{
				return;
			}
			m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
			RefreshShownValue();
			if (sendCallback)
			{
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		public void RefreshShownValue()
		{
			if (m_CaptionText != null)
			{
				m_CaptionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text : "";
			}
		}

		public void AddOptions(List<OptionData> options)
		{
			m_Options.AddRange(options);
			RefreshShownValue();
		}

		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}
	}
}
