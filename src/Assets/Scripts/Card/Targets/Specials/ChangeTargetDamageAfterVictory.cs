/*
 * On removal, damages or heals one specific target card by a fixed amount. The card is looked up
 * by id in the book deck, and its live state is found through FindTargetState. Nothing happens if
 * there is no state or the target is inactive.
 */
using MIMELIO.Data;
using MIMELIO.Gameplay;

namespace MIMELIO.Card
{
    public class ChangeTargetDamageAfterVictory : TargetSpecial
    {
        private readonly int _targetId;
        private readonly int _adjustment;

        public ChangeTargetDamageAfterVictory(int targetId, int adjustment)
        {
            _targetId = targetId;
            _adjustment = adjustment;
        }

        public override void OnRemove()
        {
            GameState gs = Session.Instance.GameState;
            TargetCard card = gs.BookDeck.Cards[_targetId];
            TargetState ts = gs.FindTargetState(_targetId);
            if (ts == null || ts.Inactive) return;

            // A positive adjustment damages. A zero or negative one heals by its absolute value,
            // so -2 heals 2.
            if (_adjustment > 0)
            {
                if (gs.CanTargetBeDamagedByEffect(ts, gs.ActiveCharacterId, ts.Damage, _adjustment))
                {
                    PlayerActionHelper.DamageTarget(card, ts, _adjustment);
                }
            }
            else
            {
                if (gs.CanTargetBeHealedByEffect(ts, ts.Damage))
                {
                    PlayerActionHelper.HealTarget(card, ts, -_adjustment);
                }
            }
        }
    }
}
