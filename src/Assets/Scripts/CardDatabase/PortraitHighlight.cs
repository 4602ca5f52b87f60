/*
 * Spins the highlight a full turn every four seconds, repeating while enabled, and cancels every
 * tween on the object when disabled.
 */
namespace MIMELIO.UI
{
	using UnityEngine;

	[RequireComponent(typeof(RectTransform))]
	public class PortraitHighlight : MonoBehaviour
	{
		private void OnEnable()
		{
			RectTransform highlightTransform = transform as RectTransform;
			LeanTween.rotate(highlightTransform, -360.0f, 4.0f).setRepeat(-1);
		}

		private void OnDisable()
		{
			LeanTween.cancel(gameObject);
		}
	}
}
