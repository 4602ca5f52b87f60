/*
 * Shows the available fate and, beside it, the spent amount computed as Constants.TotalFate minus
 * the available value, refreshed whenever Available is set.
 */
using TMPro;
using UnityEngine;

namespace MIMELIO.UI
{
	public class FateDisplay : MonoBehaviour
	{
		[SerializeField] TextMeshProUGUI _availableLabel = default;
		[SerializeField] TextMeshProUGUI _spentLabel = default;
		
		int _available;
		public int Available
		{
			get { return _available; }
			set
			{
				_available = value;
				_availableLabel.text = value.ToString();
				_spentLabel.text = (Constants.TotalFate - value).ToString();
			}
		}
	}
}
