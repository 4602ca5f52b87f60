using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MIMELIO.Gameplay
{
	/// <summary>
	/// A type for a generic state with messages that can be processed by commands.
	/// </summary>
	/// <typeparam name="T">The class of the state.</typeparam>
	public abstract class State<T> where T : State<T>
	{
		/// <summary>
		/// Collection of all methods that are defined as inner-handlers in the class matching the current delegate.
		/// Methods are stored using the type of the method payload as the mapping.
		/// </summary>
		protected Dictionary<Type, MethodInfo> _messageHandlers;

		public Stack<string> _lockReasons = new Stack<string>();

		public StateSequencer<T> Sequencer
		{
			get; set;
		}

		private object[] _arg;
		private int _lockers;
		private bool _endRequested;
		private bool _isActiveState;

		public int Lockers
		{
			get { return _lockers; }
		}

		public Stack<string> LockReasons
		{
			get { return _lockReasons; }
		}

		/// <summary>
		/// Uses reflection to discover the handlers of the provided message node and add them
		/// to the collection of handlable messages for this state.
		/// </summary>
		public void RegisterHandlers<N>(N node) where N : State<T>
		{
			var messageHandlers = typeof(N).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
			_messageHandlers = new Dictionary<Type, MethodInfo>();
			_arg = new object[1];

			for (int i = 0; i < messageHandlers.Length; ++i)
			{
				if (messageHandlers[i].Name == "HandleMessage")
				{
					var parameters = messageHandlers[i].GetParameters();
					_messageHandlers[parameters[0].ParameterType] = messageHandlers[i];
				}
			}
		}

		/// <summary>
		/// Indirectly handles the provided message payload, casting it and invoking the registered handler if possible.
		/// </summary>
		/// <param name="payload">The payload to handle.</param>
		public bool HandleMessage(object payload)
		{
			// Nothing is handled until RegisterHandlers has run.
			if (_messageHandlers == null)
			{
				return false;
			}

			var payloadType = payload.GetType();
			MethodInfo handler;

			// Lookup is by exact runtime type, so a subclass of a handled payload type is not
			// matched.
			if (_messageHandlers.TryGetValue(payloadType, out handler))
			{
				// One array is reused for every call to avoid an allocation per message.
				_arg[0] = payload;
				handler.Invoke(this, _arg);
				return true;
			}

			return false;
		}

		public abstract void Start();

		protected virtual void Restart()
		{
			Start();
		}

		/// <summary>
		/// Unlike TryStart, this ignores IsCanceled.
		/// </summary>
		public void ActivateAndRestart()
		{
			_isActiveState = true;
			Restart();
		}

		public bool TryStart()
		{
			// A state ended before activation is canceled and refuses to start; the sequencer then
			// drops it.
			if (!IsCanceled)
			{
				_isActiveState = true;
				Start();
				return true;
			}

			return false;
		}

		public bool IsCanceled
		{
			get; private set;
		}

		public bool IsBlocking
		{
			get; private set;
		}

		protected virtual void StageState(T state)
		{
			Sequencer.StageState(state);
		}

		protected virtual void EnqueueState(T state)
		{
            Sequencer.EnqueueState(state);
        }

		protected virtual void Cleanup()
		{

		}

        public virtual void End()
		{
			// don't both clearing out as current if we are being called when like the other node of we are syncing across games
			if (_isActiveState)
			{
				// Locked states defer the end until the last Unlock.
				if (_lockers > 0)
				{
					_endRequested = true;
				}
				else
				{
					// Cleanup runs while the state is still current, so any states it stages are
					// moved into the queue by ClearState.
					Cleanup();
					Sequencer.ClearState(this);
				}
			}
			else
			{
				// if we haven't been activated yet, cancel this node.
				IsCanceled = true;
			}
		}

        /// <summary>
        /// Every Lock needs one Unlock; reasons form a stack, so Unlock drops the newest reason.
        /// </summary>
        public virtual void Lock(string reason)
        {
            _lockers++;
            _lockReasons.Push(reason);
        }

        public virtual void Unlock()
        {
            if (_lockers > 0)
            {
                _lockers--;
                _lockReasons.Pop();
                if (_lockers == 0 && _endRequested)
                {
                    Cleanup();
                    Sequencer.ClearState(this);
                }
            }
            else
            {
                // An extra Unlock only logs; the count stays at zero.
                Debug.LogErrorFormat("unlocking state {0} when lock count is {1}", StateName, _lockers);
            }
        }

        public virtual string StateName
        {
            get { return LogUtil.GetShortName(this); }
        }
	}
}
