/*
 * Colors the links inside a TextMeshPro text by pointer state and reports the ID of a clicked
 * link. Pointer enter and exit only set a hover flag; LateUpdate then finds the link under the
 * mouse each frame and moves the highlight, recoloring that link's glyph vertices directly in the
 * mesh. A text change on this component's own text resets all links to the normal color, and press
 * and release recolor the most recently highlighted link.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace MIMELIO.UI
{
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class LinkyText : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerUpHandler, IPointerDownHandler
	{
		[Serializable]
		public class OnClick : UnityEvent<string>
		{
		}

		[SerializeField] private Color _normalColor = new Color(0f, 137f / 255f, 207.0f / 255.0f);
		[SerializeField] private Color _hoverColor = new Color(245f / 255f, 130f / 255f, 32f / 255f);
		[SerializeField] private Color _pressedColor = new Color(124f / 255f, 63f / 255f, 0f / 255f);
		[SerializeField] private OnClick _onClick;

		/// <summary>
		/// Indexed by the integer value of State and filled in Start, so color fields changed after
		/// Start have no effect.
		/// </summary>
		private readonly Color[] _stateColors = new Color[3];

		private TextMeshProUGUI _text;
		/// <summary>
		/// -1 means no link is highlighted; other values are TMP link indices.
		/// </summary>
		private int _currentLink = -1;
		/// <summary>
		/// Left in place by ClearHighlight, so pointer down and up recolor this stored link.
		/// </summary>
		private TMP_LinkInfo _linkInfo;
		private bool _hover;

		private State _state;

		// Use this for initialization
		private void Start()
		{
			_stateColors[(int) State.Normal] = _normalColor;
			_stateColors[(int) State.Hover] = _hoverColor;
			_stateColors[(int) State.Pressed] = _pressedColor;
			_text = GetComponent<TextMeshProUGUI>();
			InitializeTextColor();
		}

		private void OnEnable()
		{
			TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChanged);
		}

		private void OnDisable()
		{
			TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(OnTextChanged);
		}

		private void OnTextChanged(UnityEngine.Object obj)
		{
			// The TMP event is raised for every text object, so changes to other texts are
			// ignored.
			if (obj != _text)
				return;
			InitializeTextColor();
		}


		// Update is called once per frame
		private void LateUpdate()
		{
			if (_hover)
			{
				int linkIndex = TMP_TextUtilities.FindIntersectingLink(_text, Input.mousePosition, null);
				if (_currentLink != -1)
				{
					// Clearing before highlighting keeps at most one link highlighted when the
					// pointer moves straight from one link to another.
					if (linkIndex == -1 || linkIndex != _currentLink)
					{
						ClearHighlight();
					}
				}

				if (linkIndex != -1 && _currentLink != linkIndex)
				{
					Highlight(linkIndex);
				}
			}
			else if (_currentLink != -1)
			{
				ClearHighlight();
			}
		}

		private void InitializeTextColor()
		{
			// Text with no links yet has nothing to color.
			if (_text.textInfo.linkInfo.Length == 0) return;
			for (int i = 0; i < _text.textInfo.linkCount; i++)
			{
				SetState(_text.textInfo.linkInfo[i], State.Normal);
			}
		}

		private void Highlight(int linkIndex)
		{
			_currentLink = linkIndex;
			_linkInfo = _text.textInfo.linkInfo[linkIndex];
			SetState(_linkInfo, State.Hover);

		}

		private void ClearHighlight()
		{
			SetState(_linkInfo, State.Normal);
			_currentLink = -1;
		}

		private void SetState(TMP_LinkInfo link, State state)
		{
			_state = state;
			ChangeLinkColor(link, _stateColors[(int) state]);
		}

		private void ChangeLinkColor(TMP_LinkInfo link, Color color)
		{
			// Each character owns four vertices, one quad, in the mesh of its material, so all
			// four are set to color the whole glyph; a link starting at character 5 with length 3
			// touches characters 5, 6 and 7.
			for (int i = 0; i < link.linkTextLength; i++)
			{
				int characterIndex = link.linkTextfirstCharacterIndex + i;
				// Get the index of the material / sub text object used by this character.
				int meshIndex = _text.textInfo.characterInfo[characterIndex].materialReferenceIndex;
				// Get the index of the first vertex of this character.
				int vertexIndex = _text.textInfo.characterInfo[characterIndex].vertexIndex;
				// Get a reference to the vertex color
				Color32[] vertexColors = _text.textInfo.meshInfo[meshIndex].colors32;
				vertexColors[vertexIndex + 0] = color;
				vertexColors[vertexIndex + 1] = color;
				vertexColors[vertexIndex + 2] = color;
				vertexColors[vertexIndex + 3] = color;
			}

			// Pushes the edited vertex colors to the mesh; without it the change is not drawn.
			_text.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			_hover = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			_hover = false;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// A click reports a link only while one is highlighted through hover.
			if (_onClick == null) return;
			if (_currentLink == -1)
				return;

			_onClick.Invoke(_linkInfo.GetLinkID());
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			// Release returns to Hover only from Pressed, leaving Normal links unchanged.
			if (_state == State.Pressed)
			{
				SetState(_linkInfo, State.Hover);				
			}
			
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			SetState(_linkInfo, State.Pressed);
		}

		private enum State
		{
			Normal = 0,
			Hover = 1,
			Pressed = 2
		}

	}
}
