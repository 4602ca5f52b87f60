using System;
using System.Collections.Generic;
using UnityEngine;

namespace MIMELIO.Gameplay
{
	/// <summary>
	/// Runs one state at a time: the deque holds what runs next, the stack holds states staged
	/// during the current one.
	/// </summary>
	public class StateSequencer<T> where T : State<T>
	{
		protected T _currentState;
		protected Deque<T> _sequenceDeque = new Deque<T>();
		protected Stack<T> _stagingStack = new Stack<T>();
		protected List<Action<string, string>> _stateObservers = new List<Action<string, string>>();

		public Deque<T> CurrentQueue
		{
			get { return _sequenceDeque; }
		}

		public Stack<T> CurrentStack
		{
			get { return _stagingStack; }
		}

		public T CurrentState
		{
			get { return _currentState; }
			set { _currentState = value; }
		}

		// this needs to be called before appropriate changes of state in all paths
		public void NotifyObservers(T state, string msg)
		{
			string stateName = state.StateName;
			for (int i = 0; i < _stateObservers.Count; ++i)
			{
				_stateObservers[i](stateName, msg);
			}
		}

		public virtual void ActivateAndRestart()
		{
			if (_currentState != null)
			{
				// Kept in a local because restarting may end the state and null _currentState
				// before observers are told.
				var currentState = _currentState;
				_currentState.ActivateAndRestart();
				NotifyObservers(currentState, string.Empty);
			}
		}

		public virtual void StageState(T state)
		{
			// Staged states go ahead of the queue in staging order: stage A then B and the deque
			// starts A, B.
			state.Sequencer = this;
			_stagingStack.Push(state);
		}

		public virtual void EnqueueState(T state)
		{
			state.Sequencer = this;
			_sequenceDeque.AddBack(state);
		}

		// void cur state
		public virtual void EndCurrentState()
		{
			if (_currentState != null)
			{
				_currentState.End();
			}
		}

        // void cur state
        public virtual void LockState( string reason )
        {
            if (_currentState != null)
            {
                _currentState.Lock(reason);
            }
        }

        // void cur state
        public virtual void UnlockState()
        {
            if (_currentState != null)
            {
                _currentState.Unlock();
            }
        }

		/// <summary>
		/// Ends the current state.
		/// </summary>
		public virtual void ClearState(State<T> stateToClear)
		{
			// Clearing a state that is not current does nothing.
			if (_currentState == stateToClear)
			{
				_currentState = null;

				// need to stage states in queue
				while (_stagingStack.Count > 0)
				{
					var state = _stagingStack.Pop();
					if (state == null)
					{
						Debug.LogError("Front of non-empty staging stack was null?!?");
					}

					_sequenceDeque.AddFront(state);
				}
			}
		}

		public virtual T PeekState()
		{
			// Returns null when empty; staged states are not visible here.
			return (_sequenceDeque.Count > 0) ? _sequenceDeque.Get(0) : null;
		}

		/// <summary>
		/// Checks if the states should advance. If the current state is null, and sequenced states remain, the next
		/// state is started. If a state fails to start, it is discarded and the next one tried until all enqueued
		/// states have been tried.
		/// </summary>
		public virtual void AdvanceIfReady()
		{
			// Staged states are flushed here only when nothing runs and the deque is empty.
			if (_currentState == null && _sequenceDeque.IsEmpty )
			{
				while (_stagingStack.Count > 0)
				{
					var state = _stagingStack.Pop();
					if (state == null)
					{
						Debug.LogError("Front of non-empty staging stack was null?!?");
					}

					_sequenceDeque.AddFront(state);
				}
			}

			// try to start states until one works or we run out of states
			while (_currentState == null && !_sequenceDeque.IsEmpty)
			{
				_currentState = _sequenceDeque.RemoveFront();
				if (_currentState == null)
				{
					Debug.LogError("Current state is null!");
				}
				// Local copy, since TryStart can end the state and null _currentState before the
				// notification.
				var currentState = _currentState;

				if (!_currentState.TryStart())
				{
					NotifyObservers(currentState, "not started");
					_currentState = null;
				}
				else
				{
					NotifyObservers(currentState, string.Empty);
				}
			}
		}

		public void AddObserver(Action<string, string> func)
		{
			_stateObservers.Add(func);
		}

		public void RemoveObserver(Action<string, string> func)
		{
			_stateObservers.Remove(func);
		}
	}
}
