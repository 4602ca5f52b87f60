/*
 * Brings UI elements in front of a dimming shade by reparenting them under this layer and
 * remembering each original parent. The first focused element activates the layer and fades the
 * shade in. UnfocusElements fades the shade out; when the fade completes, it puts every remaining
 * element back and resets card focus and highlight.
 */
using System.Collections.Generic;
using MIMELIO.Data;
using MIMELIO.View;
using UnityEngine;

namespace MIMELIO.UI
{
	public class FocusLayer : MonoBehaviour
	{
		[SerializeField] FocusShade _focusShade = default;

		readonly Dictionary<RectTransform, RectTransform> _focusedElements = new Dictionary<RectTransform, RectTransform>();

		public bool FocusActive { get; private set; }
		public void FocusElement(RectTransform element)
		{
			// Don't change anything if the element is already focused
			if (_focusedElements.ContainsKey(element)) return;

			if (!FocusActive)
			{
				gameObject.SetActive(true);
				_focusShade.Show();
				FocusActive = true;
			}

			_focusedElements.Add(element, (RectTransform)element.parent);
			element.SetParent(transform);
		}

		public void FocusElement(CardView card)
		{
			card.Focused = true;
			FocusElement((RectTransform)card.transform);
		}

		public void UnfocusElement(RectTransform element)
		{
			if (!_focusedElements.ContainsKey(element)) return;

			RectTransform originalParent = _focusedElements[element];
			_focusedElements.Remove(element);
			element.SetParent(originalParent);
		}

		public void UnfocusElement(CardView card)
		{
			card.Focused = false;
			UnfocusElement((RectTransform)card.transform);
		}

		public void UnfocusElements()
		{
			_focusShade.Hide(ReleaseFocusElements);
			FocusActive = false;
		}

		void ReleaseFocusElements()
		{
			foreach (var element in _focusedElements)
			{
				// Skips elements destroyed since they were focused, and moves back only those
				// still under this layer.
				if (!element.Key) continue;
				if (element.Key.parent == gameObject.transform)
				{
					element.Key.SetParent(element.Value);
				}
				CardView card = element.Key.GetComponent<CardView>();
				if (card != null)
				{
					card.Focused = false;
					// A card still under the pointer keeps its highlight.
					if (!card.Hovered)
					{
						card.HighlightEnabled = false;
					}
				}
			}
			_focusedElements.Clear();

			_focusShade.gameObject.SetActive(false);
		}
	}
}
