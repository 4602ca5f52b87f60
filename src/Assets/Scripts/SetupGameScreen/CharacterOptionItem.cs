/*
 * On Start, the toggle becomes interactable only if the screen manager enables the character whose
 * id is the sibling index minus one, for list _listIndex.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.SetupGameScreen
{
    public class CharacterOptionItem: MonoBehaviour
    {
        [SerializeField] private ScreenManager  _screenManager      = null;
        [SerializeField] private int            _listIndex          = 0;

        private void Start()
        {
            GetComponent<Toggle>().interactable = _screenManager.IsCharacterEnabled(_listIndex, (CharacterId)(transform.GetSiblingIndex() - 1));
        }
    }
}
