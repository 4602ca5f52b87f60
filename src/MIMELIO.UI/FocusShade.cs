/*
 * Dimming panel behind focused elements. Clicks are forwarded to the table, and Show and Hide fade
 * its alpha to 0.8 or 0.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MIMELIO.UI
{
	public class FocusShade : MonoBehaviour, IPointerClickHandler
	{
		public const float FocusFadeTime = 0.3f;

		public void OnPointerClick(PointerEventData eventData)
		{
			Table.Instance.OnFocusLayerClick();
		}

		//===================================================================================================
		// UI Effects

		public void Show()
		{
			// Cancelling with completions runs a still-fading Hide's callback at once; in
			// FocusLayer, this releases earlier elements before the new one is added.
			LeanTween.cancel(gameObject, true);
			gameObject.SetActive(true);
			LeanTween.alpha((RectTransform)transform, 0, 0);
			LeanTween.alpha((RectTransform)transform, 0.8f, FocusFadeTime);
		}

		public void Hide(Action callback)
		{
			LeanTween.cancel(gameObject);
			LeanTween.alpha((RectTransform)transform, 0, FocusFadeTime).setOnComplete(callback);
		}
	}
}
