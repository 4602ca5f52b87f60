/*
 * Runs once and needs no messages. It marks Karrin Murphy's stunt used when she is the one
 * playing, collects every slot in the upper and lower rows whose target passes
 * RawDetermination.IsValidTarget, shows those slots, stages a fate adjustment equal to their
 * count, queues AdvanceTurn and ends at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using MIMELIO.Card;
using MIMELIO.Data;
using MIMELIO.Gameplay;
using MIMELIO.Flow.ViewState;
using MIMELIO.Net.Payload;

namespace MIMELIO.Flow.PlayState
{
    [Serializable]
    public class PlayRawDetermination : PlayStateNode
    {
        [SerializeField] CharacterId _characterId;

        public PlayRawDetermination(CharacterId characterId)
        {
            _characterId = characterId;
        }

        public override void Start()
        {
            var game = Session.Instance.GameState;

            if (_characterId == CharacterId.KarrinMurphy)
            {
                var character = game.GetCharacterForId(CharacterId.KarrinMurphy);
                character.StuntUsed = true;
                ViewSequencer.Instance.EnqueueState(new FlipStuntCard(CharacterId.KarrinMurphy, true));
            }

            var upperSlots = new List<int>();
            var lowerSlots = new List<int>();

            // Both rows are checked for each slot index independently; for example, valid upper
            // slots 0 and 2 plus lower slot 1 give lists {0,2} and {1}.
            for (var slotIdx = 0; slotIdx < GameState.MaxTargetSlots; ++slotIdx)
            {
                var targetState = game.GetTargetState(TargetRow.Upper, slotIdx);
                if (RawDetermination.IsValidTarget(targetState))
                {
                    upperSlots.Add(slotIdx);
                }

                targetState = game.GetTargetState(TargetRow.Lower, slotIdx);
                if (RawDetermination.IsValidTarget(targetState))
                {
                    lowerSlots.Add(slotIdx);
                }
            }

            ViewSequencer.Instance.EnqueueState(new ShowRawDetermination(upperSlots, lowerSlots));

            // The fate change is the total over both rows, 3 in the example above; it is staged
            // while AdvanceTurn is queued.
            PlaySequencer.Instance.StageState(new AdjustAvailableFate(upperSlots.Count + lowerSlots.Count, false));
            PlaySequencer.Instance.EnqueueState(new AdvanceTurn());

            End();
        }
    }
}
