using System.Collections.Generic;
using MIMELIO.Gameplay;
using UnityEngine;

namespace MIMELIO.Flow
{
    /// <summary>
    /// Extends the base state sequencer to provide per-frame update with the current node and
    /// a message handling system which can inject messages directly into the state machine.
    /// </summary>
    public class ViewSequencer : StateSequencer<ViewStateNode>
    {
        public static ViewSequencer Instance { get; private set; }

        protected Queue<IMessage> _incomingMessages = new Queue<IMessage>();

        public ViewSequencer()
        {
            // The most recently constructed sequencer becomes the shared Instance.
            Instance = this;
        }

        public void DiscardInstance()
        {
            Instance = null;
        }

        public void DispatchMessage(IMessage message)
        {
            _incomingMessages.Enqueue(message);
        }

        /// <summary>
        /// Messages stay queued while there is no current state. Once one exists, the whole queue
        /// is drained in order, and messages the state does not handle are logged and dropped.
        /// </summary>
        public void HandleIncomingMessages()
        {
            if (CurrentState == null)
            {
                return;
            }

            while (_incomingMessages.Count > 0)
            {
                IMessage message = _incomingMessages.Dequeue();
                if (!CurrentState.HandleMessage(message))
                {
                    Debug.Log("Unhandled message: " + message);
                }
            }
        }
    }
}
