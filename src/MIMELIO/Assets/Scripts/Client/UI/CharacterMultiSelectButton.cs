/*
 * One character button in a multi-select dialog, showing the character's portrait with its
 * variants and a count of how many times it has been picked. Initialize resets the count to zero
 * and hides the highlight; SetCount shows the given count and turns the highlight on for any count
 * above zero.
 */
using UnityEngine;
using MIMELIO;
using MIMELIO.Core;
using MIMELIO.Data;
using UnityEngine.UI;
using TMPro;

namespace MIMELIO.UI
{
    /// <summary>
    /// Represents a player for multi-select.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class CharacterMultiSelectButton : MonoBehaviour
    {
        [SerializeField] private Image _portrait;
        [SerializeField] private GameObject _highlight;
        [SerializeField] private TextMeshProUGUI _counter;
        
        /// <summary>
        /// Initializes the button with the player stats.
        /// </summary>
        /// <param name="characterId">The character.</param>
        public void Initialize(CharacterId characterId)
        {
            Session session = Session.Instance;
            GameState gameState = session.GameState;

            _portrait.sprite = AppManager.Instance.GetSquarePortrait(characterId, gameState.GetCharacterVariants(characterId));
            _highlight.SetActive(false);
            _counter.text = "0";
        }

        public void SetCount(int count)
        {
            _counter.text = count.ToString();
            _highlight.SetActive(count > 0);
        }
    }
}
