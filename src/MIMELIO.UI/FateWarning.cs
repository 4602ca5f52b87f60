/*
 * Fades a localized warning in and out by tweening a CanvasGroup's alpha, deactivating the object
 * once hidden.
 */
using MIMELIO.Core;
using TMPro;
using UnityEngine;

namespace MIMELIO.UI
{
	public class FateWarning : MonoBehaviour
	{
		[SerializeField] TextMeshProUGUI _text=default;
		[SerializeField] CanvasGroup _canvasGroup = default;

		public void Show(string message, float time)
		{
			_text.text = LocalizationManager.GetString(StringDomain.UI, message);
			gameObject.SetActive(true);
			// Cancelling without running completions stops a pending Hide from deactivating the
			// object after it is shown again.
			LeanTween.cancel(_canvasGroup.gameObject);
			LeanTween.alphaCanvas(_canvasGroup, 1f, time);
		}

		public void Hide(float time)
		{
			if (!gameObject.activeSelf) return;
			LeanTween.cancel(_canvasGroup.gameObject);
			LeanTween.alphaCanvas(_canvasGroup, 0f, time).setOnComplete(() => { gameObject.SetActive(false); });
		}
	}
}
