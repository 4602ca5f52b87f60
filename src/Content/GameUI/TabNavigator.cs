/*
 * Moves the EventSystem's UI selection through a fixed, ordered list of objects when Tab is
 * released, stepping backward while either Shift key is held. At either end it wraps around only
 * if wrapping is on. It does nothing when the current selection is not in the list. It can also
 * select the first entry whenever the component is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace MIMELIO.UI
{
    // =============================================================================================
    public class TabNavigator : MonoBehaviour
    {
        [SerializeField]
        bool _selectFirstOnEnable;

        /// <summary>
        /// List order is the tab order. If the same object appears twice, the search below matches
        /// its first index, so its later position is never reached through Tab.
        /// </summary>
        [SerializeField]
        public List<GameObject> _tabOrder;

        [SerializeField]
        bool _wrap = true;

        private void OnEnable()
        {
            // The list must be non-empty for auto-selection, and EventSystem.current must exist
            // when this component is enabled.
            if (_selectFirstOnEnable&& _tabOrder.Count > 0)
            {
                EventSystem.current.SetSelectedGameObject( _tabOrder[ 0 ] );
            }
        }

        //	----------------------------------------------------------------------------------------
        void Update()
		{
			// GetKeyUp is true only in the frame the key is released, so holding Tab moves the
			// selection one step, not one step per frame.
			if (Input.GetKeyUp(KeyCode.Tab))
			{
				var currentObject = EventSystem.current.currentSelectedGameObject; 

				int currentIndex   = -1;

				for( int i = 0; i < _tabOrder.Count; i++ )
                {
                    if (currentObject == _tabOrder[ i ] )
                    {
                        currentIndex = i;
                        break;
                    }
                }

				// If the current selected object is in our tab list..
				if (currentIndex != -1)
				{
                    // Shift steps backward. For example, with 3 entries and the selection at index
                    // 0, wrapping moves it to index 2; without wrapping it stays at 0.
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
					{
                        if (currentIndex == 0)
                        {
                            if (_wrap)
                            {
                                EventSystem.current.SetSelectedGameObject(_tabOrder[_tabOrder.Count-1]);
                            }
                        }
                        else
                        {
                            EventSystem.current.SetSelectedGameObject( _tabOrder[currentIndex - 1] );
                        }
					}
					else
					{
                        // Forward step at the last entry: with 3 entries at index 2, wrapping goes
                        // to index 0; otherwise the selection is left unchanged.
                        if (currentIndex == _tabOrder.Count-1)
                        {
                            if (_wrap)
                            {
                                EventSystem.current.SetSelectedGameObject(_tabOrder[0]);
                            }
                        }
                        else
                        {
                            EventSystem.current.SetSelectedGameObject(_tabOrder[currentIndex + 1]);
                        }
					}
				}
			}
		}
    }
} // MIMELIO
