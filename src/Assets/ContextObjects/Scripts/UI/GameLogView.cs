/*
 * Shows the game log as a scrolling list of text items cloned from a template. On enable it
 * replays the messages GameLog already holds and then listens for new ones; on disable it stops
 * listening and destroys the clones. Adding an item only sets a flag, and the next Update rebuilds
 * the layout once for every item added since the last frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace MIMELIO.UI {
    public class GameLogView : MonoBehaviour {
        [SerializeField]
        private RectTransform _content;
        [SerializeField]
        private ScrollRect _scroller;
        [SerializeField]
        private TextMeshProUGUI _template;

        private bool _itemsAdded;

        //-- Monobehaviour Callbacks -----

        void OnEnable() {
            List<string> logMessages = GameLog.Instance.Messages;
            for(int i = 0; i < logMessages.Count; i++) AddLogItem(logMessages[i]);
            GameLog.Instance.OnLogMessage.AddListener(AddLogItem);
        }

        void OnDisable() {
            GameLog.Instance.OnLogMessage.RemoveListener(AddLogItem);
            // Counts down and stops before index 0, so the first child is never destroyed; only
            // active children are destroyed, so inactive children survive as well.
            for (int i = _content.childCount-1; i > 0; i--) {
                RectTransform child = _content.GetChild(i) as RectTransform;
                if (child.gameObject.activeSelf)
                    Destroy(child.gameObject);
            }
        }

        // We must delay applying layout updates so that new items can be sized
        void Update() {
            if (_itemsAdded) {
                float oldScrollPos = _scroller.verticalNormalizedPosition;

                LayoutRebuilder.ForceRebuildLayoutImmediate(_content);

                _scroller.verticalNormalizedPosition = oldScrollPos;
                _itemsAdded = false;
            }
        }

        private void AddLogItem(string msg) {
            _itemsAdded = true;
            TextMeshProUGUI message = Instantiate(_template, _content);
            message.text = msg;
            message.gameObject.SetActive(true);
        }

    }
}
