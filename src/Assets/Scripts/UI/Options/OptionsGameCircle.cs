/*
 * Empty component that declares no fields or methods.
 */
using UnityEngine;

namespace MIMELIO.UI.OptionsSection
{
	public class OptionsGameCircle : MonoBehaviour {

	}
}
