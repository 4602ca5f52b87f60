/*
 * Disables its Button component on the first pointer click, so it stops reacting to further
 * clicks.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MIMELIO.UI
{
	[RequireComponent(typeof(Button))]
	public class DisableOnClick : MonoBehaviour, IPointerClickHandler
	{
		public void OnPointerClick(PointerEventData eventData)
		{
			GetComponent<Button>().enabled = false;
		}
	}
}
