/*
 * On removal, stages a character message dialog for HarryDresden and, outside a showdown, one card
 * draw for HarryDresden.
 */
using MIMELIO.Flow;
using ViewState = MIMELIO.Flow.ViewState;
using PlayState = MIMELIO.Flow.PlayState;
using MIMELIO.Data;

namespace MIMELIO.Card
{
    public class CalraRa : TargetSpecial
    {
        public CalraRa()
        {
        }

        public override void OnRemove()
        {
            ViewSequencer.Instance.StageState(new ViewState.ShowCharacterMessageDialog(CharacterId.HarryDresden, "Dialog-Special-CalraRa", true));
            // The dialog is staged before this check, so a showdown still gets the dialog while
            // the draw is skipped.
            if (Session.Instance.GameState.InShowdown) return;
            PlaySequencer.Instance.StageState(new PlayState.DrawCards(CharacterId.HarryDresden, 1));
        }
    }
}
