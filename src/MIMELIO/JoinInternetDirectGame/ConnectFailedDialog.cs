/*
 * Exposes the TextMeshPro text element that serves as a dialog's content.
 */
using TMPro;
using UnityEngine;

namespace MIMELIO.JoinInternetDirectGame {
  public class ConnectFailedDialog : MonoBehaviour {
    [SerializeField]
    public TextMeshProUGUI Content;
  }
}
