/*
 * Client-side staging role that hands itself to the base RegisterHandlers when constructed and
 * answers every listed payload type with true. Only two payloads do any work: a disconnect notice
 * is logged and forwarded to DisconnectedHandler, and a resignation shows the play screen's
 * resigned overlay for that player index. The remaining overloads accept their message without
 * acting.
 */
using System;
using UnityEngine;

using MIMELIO.Data;
using MIMELIO.Net.Payload;
using MIMELIO.UI;

namespace MIMELIO.Net
{
	public class Guest : StagingRole
	{
		public Action<int,string> DisconnectedHandler;

		private int _localPlayerIdx;
		
		public Guest ()
		{
			RegisterHandlers(this);
		}

		public bool HandleMessage(PlayerDisconnected payload)
		{
			// A disconnect that names the local player's own index means this client lost the
			// host, not that another player left.
			if (payload.PlayerIdx == Session.Instance.CurrentLocalPlayerIdx)
			{
				Debug.LogFormat("Lost connection to server.");
			}
			else
			{
				Debug.LogFormat("Player {0} [{1}] disconnected.", payload.PlayerIdx, payload.Name);
			}

		    // The callback is optional; when set it gets the index and name in both branches
		    // above.
		    if (DisconnectedHandler != null)
		        DisconnectedHandler(payload.PlayerIdx, payload.Name);

			return true;
		}

		public bool HandleMessage(PlayerResigned payload)
		{
		    PlayScreenManager.Instance.ShowResignedOverlay(payload.PlayerIdx);
		    return true;
		}

		public override bool HandleMessage(CancelJoin payload) { return true; }
		public override bool HandleMessage(CancelReadyToStart payload) { return true; }
		public override bool HandleMessage(PlayerCanceledJoin payload) { return true; }
		public override bool HandleMessage(PlayerSelectedCharacter payload) { return true; }
		public override bool HandleMessage(ReadyToStart payload) { return true; }
		public override bool HandleMessage(StartGame startGame) { return true; }
		public override bool HandleMessage(Join payload) { return true; }
		public override bool HandleMessage(PlayerSelectedCharacterVariants payload) { return true;	}
		public override bool HandleMessage(SelectCharacter payload) { return true; }
		public override bool HandleMessage(SelectCharacterVariants payload) { return true; }

		public bool HandleMessage(GameCanceled payload) => true;
		public bool HandleMessage(JoinSuccess payload) => true;
		public bool HandleMessage(JoinFailed payload) => true;
		public bool HandleMessage(PlayerJoinedGame payload) { return true; }

	}
}
