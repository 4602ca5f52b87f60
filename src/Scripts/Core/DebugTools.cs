/*
 * Lets a developer toggle a RandomTester panel with Ctrl+F3. The panel is created from a prefab as
 * a child of this object on first use.
 */
using MIMELIO.UI;
using UnityEngine;

namespace MIMELIO.Core
{
    public class DebugTools : MonoBehaviour
    {
        [SerializeField] RandomTester _randomTesterPrefab;
        [SerializeField] GameDebugSettings _gameDebugSettingsPrefab;

        public static DebugTools Instance
        { 
            get { return _instance; } 
        }
        private static DebugTools _instance;

        RandomTester _randomTester;

        void Awake()
        {
            // The last DebugTools to wake becomes Instance.
            _instance = this;
        }

        void Update()
        {
            // Toggle randomTester if ctrl-F3 is pressed.
            if (Input.GetKeyUp(KeyCode.F3))
            {
                // F3 is checked on release, and either Control key must be held. A visible panel
                // is hidden; otherwise the panel is created if needed and shown in consumer mode.
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    if (_randomTester != null && _randomTester.gameObject.activeSelf)
                    {
                        _randomTester.gameObject.SetActive(false);
                    }
                    else
                    {
                        if (_randomTester == null)
                        {
                            _randomTester = Instantiate(_randomTesterPrefab, transform);
                        }

                        _randomTester.gameObject.SetActive(true);
                        _randomTester.ConsumerMode = true;
                        // Moving this object to the end of its siblings makes it draw on top when
                        // it sits under a UI canvas.
                        transform.SetAsLastSibling();
                    }
                }
            }
        }
    }
}
