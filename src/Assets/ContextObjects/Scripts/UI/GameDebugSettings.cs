/*
 * Relays edits from a debug settings panel to whoever subscribes to its three action fields: the
 * seed text parsed as an int, the rehost toggle state, and a close signal, after which the panel
 * hides itself.
 */
using System;
using UnityEngine;
using TMPro;

namespace MIMELIO.UI {
    public class GameDebugSettings : MonoBehaviour {
        [SerializeField]
        private TMP_InputField _randomSeedEntry;

        public Action<int> SeedChanged;
        public Action<bool> RehostChanged;
        public Action Closed;

        //-- Unity Event Handlers -----

        public void OnChangeSeedText() {
            SeedChanged?.Invoke(int.Parse(_randomSeedEntry.text));
        }

        public void OnToggleRehost(bool isOn) {
            RehostChanged?.Invoke(isOn);
        }

        public void OnClose() {
            Closed?.Invoke();
            gameObject.SetActive(false);
        }
    }
}
