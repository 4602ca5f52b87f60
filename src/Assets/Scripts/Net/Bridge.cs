/*
 * Base for payload transport between a Host and a Guest. Subclasses fill _incomingPayloads by
 * overriding UnpackMessages and implement BroadcastMessage, and HandleIncomingMessages drains the
 * queue. Each payload goes to every observer, then to the host, the guest and the PlaySequencer's
 * current state in that order, stopping at the first that reports it handled. InitializeHost and
 * InitializeGuest create and remember the endpoints, and Shutdown drops both and clears the
 * observers. MIMELIOServerAdvertisementInfo is a separate serializable record of table settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MIMELIO.Net.Payload;
using MIMELIO.Flow;
using UnityEngine;

namespace MIMELIO.Net
{
	/// <summary>
	/// Abstract class that serves as the base-case functionality of a simulated connection between Hosts and Guests.
	/// </summary>
	public abstract class Bridge
	{
		protected Host _host;
		protected Guest _guest;
		protected Queue<IPayload> _incomingPayloads = new Queue<IPayload>();
		protected List<Action<IPayload>> _messageObservers = new List<Action<IPayload>>();

		protected Bridge()
		{

		}

		public Host Host
		{
			get { return _host; }
		}

		public Guest Guest
		{
			get { return _guest; }
		}

		public bool LogMessages { get; set; }

		protected virtual void UnpackMessages()
		{

		}

		public Host InitializeHost()
		{
			var host = new Host();
			_host = host;
			return host;
		}

		public Guest InitializeGuest()
		{
			var guest = new Guest();
			_guest = guest;
			return guest;
		}

		public virtual void Shutdown()
		{
			_host = null;
			_guest = null;
			_messageObservers.Clear();
		}

		public abstract uint BroadcastMessage(IPayload payload);

		public void AddObserver(Action<IPayload> func)
		{
			_messageObservers.Add(func);
		}

		public void RemoveObserver(Action<IPayload> func)
		{
			_messageObservers.Remove(func);
		}

		public void HandleIncomingMessages()
		{
			UnpackMessages();

			while (_incomingPayloads.Count > 0)
			{
				var payload = _incomingPayloads.Dequeue();
				if (LogMessages)
				{
					Debug.Log("[MESSAGE]: " + payload.GetType());
				}

				// Observers see every dequeued payload, whether or not an endpoint handles it
				// afterwards.
				for (int i = 0; i < _messageObservers.Count; ++i)
				{
					_messageObservers[i](payload);
				}

				var messageHandled = false;

				if (_host != null)
				{
					messageHandled = _host.HandleMessage(payload);
				}

				if (messageHandled)
				{
					// Returning here, and at the two later returns, exits the whole method, so
					// queued payloads after a handled one wait for the next HandleIncomingMessages
					// call. Unhandled payloads only log a warning, and the loop moves on to the
					// next one.
					return;
				}

				if (_guest != null)
				{
					messageHandled = _guest.HandleMessage(payload);
				}

				if (messageHandled)
				{
					return;
				}

				if ( PlaySequencer.Instance != null )
				{
					messageHandled = PlaySequencer.Instance.CurrentState.HandleMessage(payload);
				}

				if (messageHandled)
				{
					return;
				}

				Debug.LogWarning("Unhandled message: " + payload);
			}
		}
	}

	[Serializable]
	public class MIMELIOServerAdvertisementInfo
	{
		public BookId Book;
		public int NumberOfPlayers;
		public int CurrentPlayers;
		public System.Collections.Generic.List<CharacterId> CharacterIds;
		public Difficulty Difficulty;
		public TableTalkMode TableTalkMode;
		public bool AllowsSpectators;
	}
}
