/*
 * Converts a physical drag distance in centimetres into the EventSystem's pixel drag threshold
 * once at Start, using the screen's reported DPI.
 */
namespace MIMELIO.UI
{
	using UnityEngine;
	using UnityEngine.EventSystems;

	public class PhysicalDragThreshold : MonoBehaviour
	{
		private const float inchToCm = 2.54f;

		[SerializeField]
		private EventSystem _eventSystem;
		[SerializeField]
		private float _dragThresholdCM = 0.5f;

		private void Start()
		{
			if (_eventSystem == null)
			{
				_eventSystem = GetComponent<EventSystem>();
			}

			SetDragThreshold();
		}

		private void SetDragThreshold()
		{
			if (_eventSystem != null)
			{
				// Example: 0.5 cm on a 326 dpi screen gives 0.5 * 326 / 2.54 = 64.17, truncated to
				// 64 pixels. Unity reports Screen.dpi as 0 when unknown, which yields a threshold
				// of 0.
				_eventSystem.pixelDragThreshold = (int)(_dragThresholdCM * Screen.dpi / inchToCm);
			}
		}
	}
}
