/*
 * Holds the ally bar's hero buttons and finds the one belonging to a given player. It searches the
 * double-button set in two-player games and the single set otherwise.
 */
using UnityEngine;

namespace MIMELIO.UI
{
    public class AllyBar : MonoBehaviour
    {
        [SerializeField]
        private HeroButton[] _heroButtons;

        [SerializeField]
        private DoubleHeroButton[] _doubleHeroButtons;

        public HeroButton[] HeroButtons
        {
            get { return _heroButtons; }
        }

        public DoubleHeroButton[] DoubleHeroButtons
        {
            get { return _doubleHeroButtons; }
        }

        /// <summary>
        /// Returns the first button whose PlayerIdx matches, or null when the searched set has
        /// none. Only the set that matches the current player count is searched.
        /// </summary>
        public HeroButton GetButtonForPlayer(int playerIdx)
        {
            if(Session.Instance.GameState.NumberOfPlayers == 2)
            {
                for (int i = 0; i < _doubleHeroButtons.Length; i++)
                    if (_doubleHeroButtons[i].PlayerIdx == playerIdx)
                        return _doubleHeroButtons[i];
            }
            else
            {
                for (int i = 0; i < _heroButtons.Length; i++)
                    if (_heroButtons[i].PlayerIdx == playerIdx)
                        return _heroButtons[i];
            }

            return null;
        }
    }
}
