// Stand-in for UnityEngine.Coroutine and the yield instructions (Unity engine): coroutines stepped by EngineLoop.Tick.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
		// A coroutine that yields this instruction waits while it is true (AsyncOperation overrides it).
		internal virtual bool KeepWaiting => false;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;

		public WaitForSeconds(float seconds) => _seconds = seconds;
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current => null;

		public bool MoveNext() => keepWaiting;

		public virtual void Reset()
		{
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private float _waitUntil = -1f;

		public WaitForSecondsRealtime(float time) => waitTime = time;

		public float waitTime { get; set; }

		public override bool keepWaiting
		{
			get
			{
				if (_waitUntil < 0f)
				{
					_waitUntil = Time.realtimeSinceStartup + waitTime;
				}
				bool waiting = Time.realtimeSinceStartup < _waitUntil;
				if (!waiting)
				{
					_waitUntil = -1f;
				}
				return waiting;
			}
		}

		public override void Reset() => _waitUntil = -1f;
	}

	public sealed class Coroutine : YieldInstruction
	{
		private enum Wait
		{
			NextFrame,
			Seconds,
			EndOfFrame,
			Instruction
		}

		internal readonly MonoBehaviour _owner;
		internal readonly IEnumerator _routine;
		private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal string _methodName;
		internal bool _done;
		private Wait _wait;
		private int _afterFrame;
		private float _until;
		private YieldInstruction _instruction;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			_owner = owner;
			_routine = routine;
			_stack.Push(routine);
		}

		internal override bool KeepWaiting => !_done;

		internal bool WaitsForEndOfFrame => _wait == Wait.EndOfFrame;

		internal bool WaitsFor(YieldInstruction instruction) => !_done && _wait == Wait.Instruction && ReferenceEquals(_instruction, instruction);

		internal void Stop()
		{
			_done = true;
			_stack.Clear();
		}

		internal bool Ready()
		{
			switch (_wait)
			{
				case Wait.NextFrame:
					return Time.frameCount > _afterFrame;
				case Wait.Seconds:
					return Time.frameCount > _afterFrame && Time.time >= _until;
				case Wait.Instruction:
					return !_instruction.KeepWaiting;
				default:
					return true;
			}
		}

		// Runs the routine until its next real wait or its end.
		internal void Advance()
		{
			while (!_done)
			{
				IEnumerator top = _stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (System.Exception e)
				{
					Stop();
					EngineLoop.Report(e);
					return;
				}
				if (_done)
				{
					return;
				}
				if (!moved)
				{
					_stack.Pop();
					if (_stack.Count == 0)
					{
						_done = true;
						Coroutines.ResumeWaiters(this);
						return;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					_stack.Push(nested);
					continue;
				}
				_afterFrame = Time.frameCount;
				if (current is WaitForSeconds ws)
				{
					_wait = Wait.Seconds;
					_until = Time.time + ws._seconds;
				}
				else if (current is WaitForEndOfFrame)
				{
					_wait = Wait.EndOfFrame;
				}
				else if (current is YieldInstruction yi)
				{
					_wait = Wait.Instruction;
					_instruction = yi;
				}
				else
				{
					_wait = Wait.NextFrame;
				}
				return;
			}
		}
	}

	internal static class Coroutines
	{
		private static readonly List<Coroutine> _all = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine);
			_all.Add(c);
			c.Advance();
			return c;
		}

		internal static void Step(bool endOfFrame)
		{
			foreach (Coroutine c in _all.ToArray())
			{
				if (c._done || c.WaitsForEndOfFrame != endOfFrame)
				{
					continue;
				}
				if (!c._owner)
				{
					c.Stop();
				}
				else if (c.Ready())
				{
					c.Advance();
				}
			}
			_all.RemoveAll(c => c._done);
		}

		// Unity resumes a coroutine waiting on another one as soon as that one ends.
		internal static void ResumeWaiters(Coroutine finished)
		{
			foreach (Coroutine c in _all.ToArray())
			{
				if (c.WaitsFor(finished) && c._owner)
				{
					c.Advance();
				}
			}
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in _all)
			{
				if (ReferenceEquals(c._owner, owner) && ReferenceEquals(c._routine, routine))
				{
					c.Stop();
				}
			}
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in _all)
			{
				if (ReferenceEquals(c._owner, owner) && c._methodName == methodName)
				{
					c.Stop();
				}
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in _all)
			{
				if (ReferenceEquals(c._owner, owner))
				{
					c.Stop();
				}
			}
		}

		internal static void Clear()
		{
			foreach (Coroutine c in _all)
			{
				c.Stop();
			}
			_all.Clear();
		}
	}
}
