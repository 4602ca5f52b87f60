/*
 * Prompts for one card out of a caller-given list of target states, broadcasts its id as
 * TargetSelected and ends. There is no close button, so a pick is the only way out.
 */
using MIMELIO.Core;
using MIMELIO.Data;
using MIMELIO.Local;
using MIMELIO.Net.Payload;
using MIMELIO.UI;
using System;
using System.Collections.Generic;

namespace MIMELIO.Flow.ViewState
{
    public class PromptPickTargetFromList : ViewStateNode
    {
        /// <summary>
        /// The caller's list is stored as passed.
        /// </summary>
        private readonly List<TargetState> _targets;
        private readonly string _prompt;

        public PromptPickTargetFromList(List<TargetState> targets, string prompt)
        {
            _targets = targets;
            _prompt = prompt;
        }

        public override void Start()
        {
            RegisterHandlers(this);

            Table table = Table.Instance;
            table.PromptForATargetWithString(_prompt, IsValidTarget, Table.CloseButtonType.None);
            table.TargetBoard.CanPick = true;
            table.TargetBoard.CanZoom = true;
        }

        protected override void Cleanup()
        {
            Table table = Table.Instance;
            table.EndPromptForATarget();
            table.TargetBoard.CanPick = false;
            table.TargetBoard.CanZoom = false;
        }

        /// <summary>
        /// List.Contains uses TargetState's Equals, which is reference equality unless TargetState
        /// overrides it.
        /// </summary>
        private TargetValidity IsValidTarget(TargetState targetState)
        {
            return _targets.Contains(targetState) ? TargetValidity.Guaranteed : TargetValidity.Invalid;
        }

        public void HandleMessage(SelectTargetCard message)
        {
            Session.Instance.Bridge.BroadcastMessage(new TargetSelected(message.CardId));
            End();
        }
    }
}
