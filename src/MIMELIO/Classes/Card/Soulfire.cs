/*
 * When removed, stages a move of the MarconeAndIvy card, then scans every active Foe for the
 * highest damage. It removes that foe only if it alone holds the strict highest damage.
 */
using System;
using UnityEngine;

namespace MIMELIO.Card {
    public class Soulfire : TargetSpecial {
        public Soulfire(int marconeAndIvy) {
            MarconeAndIvy = marconeAndIvy;
        }

        public int MarconeAndIvy { private get; set; }

        public override void OnRemove() {
            MIMELIO.Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.MoveCard(MarconeAndIvy, 3, false));

            int highestDamage = 0;
            MIMELIO.Data.TargetCard selectedEnemy = null;
            Data.GameState gameState = Session.Instance.GameState;
            for (int idx = 0; idx < gameState.BookDeck.Cards.Length; ++idx) {
                Data.TargetCard targetCard = gameState.BookDeck.Cards[idx];
                if (targetCard.Type == TargetType.Foe) {
                    Data.TargetState targetState = gameState.FindTargetState(idx);
                    if (targetState != null && !targetState.Inactive) {
                        // A tie clears the choice but keeps the value, so a later, higher foe can
                        // still be picked. Damages 5, 5, 7 pick the 7; 5, 3, 5 pick none.
                        if (targetState.Damage > highestDamage) {
                            highestDamage = targetState.Damage;
                            selectedEnemy = targetCard;
                        }
                        else if (targetState.Damage == highestDamage) {
                            selectedEnemy = null;
                        }
                    }
                }
            }

            // Because highestDamage starts at 0, a foe needs positive damage to be chosen, and
            // with no foes nothing is removed.
            if (selectedEnemy != null) {
                MIMELIO.Flow.ViewSequencer.Instance.EnqueueState(new Flow.ViewState.ChangeTargetDamage(selectedEnemy, 0, false));
                MIMELIO.Gameplay.PlayerActionHelper.RemoveTarget(selectedEnemy);
            }
        }
    }
}
