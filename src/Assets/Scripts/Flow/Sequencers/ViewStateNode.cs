/*
 * Abstract base for view states, adding a helper that picks which hero button the local player
 * uses.
 */
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Gameplay.Logic;
using MIMELIO.Gameplay.CardEffect;
using MIMELIO.Net;
using MIMELIO.Local;
using MIMELIO.UI;

namespace MIMELIO.Flow
{
    public abstract class ViewStateNode : MIMELIO.Gameplay.State<ViewStateNode>
    {
        protected ViewStateNode() : base() { }

        /// <summary>
        /// Two-player games get the table's double hero button; every other player count gets the
        /// standard one.
        /// </summary>
        protected HeroButton FindMainButton()
        {
            if(Session.Instance.GameState.NumberOfPlayers == 2)
                return Table.Instance.DoubleLocalHeroButton;
            return Table.Instance.LocalHeroButton;
        }
    }
}
