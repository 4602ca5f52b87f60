/*
 * A die-roll target special whose removal stages RemoveTargetWithDieRoll. When the roll finishes,
 * every active Foe target in both rows takes 1 damage wherever the game state permits it, and a
 * fate gain of 3 plus the two-dice total is staged. The damage is dealt by direct calls inside
 * Finish, while the fate change is only staged.
 */
using System.Collections.Generic;

namespace MIMELIO.Card
{
    public class AlphasToTheRescue : TargetSpecialWithDieRoll
    {
        public AlphasToTheRescue()
        {
            BaseAmount = 3;
            Dice = 2;
            RollType = DiceRollType.Fate;
        }

        public override void OnRemove()
        {
            
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.RemoveTargetWithDieRoll(CardId));
           
        }

        public override void Finish(List<int> diceRoll, int diceRollTotal)
        {
            Session s = Session.Instance;
            Data.GameState gameState = s.GameState;

            // Each slot index is checked once in the upper row and once in the lower row.
            for (int i = 0; i < Data.GameState.MaxTargetSlots; i++)
            {
                AddOneHitToFoe(gameState.GetTargetState(TargetRow.Upper, i));
                AddOneHitToFoe(gameState.GetTargetState(TargetRow.Lower, i));
            }

            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.AdjustAvailableFate(3 + diceRollTotal, false));
        }

        private void AddOneHitToFoe(Data.TargetState targetState)
        {
            Data.GameState gameState = Session.Instance.GameState;
            // Empty slots (null) and inactive targets are skipped, and non-Foe cards are skipped
            // just below.
            if (targetState == null || targetState.Inactive)
            {
                return;
            }
            Data.TargetCard card = gameState.BookDeck.Cards[targetState.CardId];
            if (card.Type != TargetType.Foe) return;

            // The target's current damage and a hit of 1 are passed, so the game state can refuse
            // the hit.
            if (gameState.CanTargetBeDamagedByEffect(targetState, gameState.ActiveCharacterId, targetState.Damage, 1))
            {
                Gameplay.PlayerActionHelper.DamageTarget(card, targetState, 1);
            }

        }
    }
}
