// Stand-in for UnityEngine.Events (Unity engine): UnityEvent and UnityAction, events that call their listeners in order,
// and the persistent calls a scene or prefab file saves (UnityEditor.Events.UnityEventTools adds them).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	// Listeners held in order; Invoke calls a snapshot so listeners may add or remove others while it runs.
	[Serializable]
	public abstract class UnityEventBase
	{
		private readonly List<Delegate> _listeners = new List<Delegate>();

		// Saved with the object, so Instantiate copies them with their target remapped to the copy.
		[SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		internal void AddPersistentCall(Delegate call, object argument)
		{
			m_PersistentCalls.Add(new PersistentCall { Target = (Object)call.Target, MethodName = call.Method.Name, HasIntArgument = argument != null, IntArgument = argument as int? ?? 0 });
		}

		// A persistent call runs before the runtime listeners, on a target that still exists.
		protected void InvokePersistentCalls()
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
			{
				if (call.Target)
				{
					Type[] parameters = call.HasIntArgument ? new[] { typeof(int) } : Type.EmptyTypes;
					MethodInfo method = call.Target.GetType().GetMethod(call.MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, parameters, null);
					method.Invoke(call.Target, call.HasIntArgument ? new object[] { call.IntArgument } : null);
				}
			}
		}

		protected void Add(Delegate call)
		{
			if (call != null)
			{
				_listeners.Add(call);
			}
		}

		protected void Remove(Delegate call)
		{
			int i = _listeners.FindIndex(d => Equals(d, call));
			if (i >= 0)
			{
				_listeners.RemoveAt(i);
			}
		}

		protected Delegate[] Snapshot()
		{
			return _listeners.ToArray();
		}

		public void RemoveAllListeners()
		{
			_listeners.Clear();
		}

		public int GetListenerCount()
		{
			return _listeners.Count;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }

		public void Invoke()
		{
			InvokePersistentCalls();
			foreach (Delegate d in Snapshot())
			{
				((UnityAction)d)();
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }

		public void Invoke(T0 arg0)
		{
			InvokePersistentCalls();
			foreach (Delegate d in Snapshot())
			{
				((UnityAction<T0>)d)(arg0);
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }

		public void Invoke(T0 arg0, T1 arg1)
		{
			InvokePersistentCalls();
			foreach (Delegate d in Snapshot())
			{
				((UnityAction<T0, T1>)d)(arg0, arg1);
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
		public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }

		public void Invoke(T0 arg0, T1 arg1, T2 arg2)
		{
			InvokePersistentCalls();
			foreach (Delegate d in Snapshot())
			{
				((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2, T3> call) { Add(call); }
		public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { Remove(call); }

		public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
		{
			InvokePersistentCalls();
			foreach (Delegate d in Snapshot())
			{
				((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
			}
		}
	}

	[Serializable]
	internal class PersistentCall
	{
		public Object Target;
		public string MethodName;
		public bool HasIntArgument;
		public int IntArgument;
	}
}

namespace UnityEditor.Events
{
	using UnityEngine.Events;

	// What the editor does when a scene or prefab wires an event in the inspector: a call to a method of a scene object.
	public static class UnityEventTools
	{
		public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
		{
			unityEvent.AddPersistentCall(call, null);
		}

		public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
		{
			unityEvent.AddPersistentCall(call, argument);
		}
	}
}
