/*
 * On Start plays a fixed intro timeline. The content scales up over 0.5 s, shakes and tilts from
 * 0.5 s, and fades out from 2.0 s to 2.3 s. At 2.4 s it fires the tutorial showdown trigger, if a
 * tutorial exists, and destroys itself.
 */
namespace MIMELIO.UI
{
	using UnityEngine;

	public class ShowdownIntro : MonoBehaviour
	{
		[SerializeField]
		private CanvasGroup _canvasGroup;
		[SerializeField]
		private RectTransform _content;

		private void Start()
		{
			// Alpha starts at 1 because the fade later drives it to 0.
			_canvasGroup.alpha = 1.0f;

			_content.localScale = new Vector3(0, 0, 1);
			LeanTween.scale(_content, Vector3.one, 0.5f);

			LeanTween.move(_content, new Vector2(15, 15), 0.4f).
				setDelay(0.5f).setEase(LeanTweenType.easeShake).setSpeed(100f);
			LeanTween.rotate(_content, 2.0f, 0.5f).
				setDelay(0.5f).setEase(LeanTweenType.easeShake).setSpeed(20f);
			LeanTween.alphaCanvas(_canvasGroup, 0f, 0.3f).setDelay(2f);
			// These fixed times are not scaled by the animation scale; destruction comes 0.1 s
			// after the fade ends.
			LeanTween.delayedCall(2.4f, () =>
				{
					if (TutorialScreen.TutorialManager.Exists)
					{
						TutorialScreen.TutorialManager.Instance.Trigger(TutorialTrigger.Showdown);
					}

					Destroy(gameObject);
				});
		}
	}
}
