// Stand-in for Unity's player loop (not a Unity API): example/ and tests drive frames with Tick/RunUntil and clear the world with Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		private static readonly List<GameObject> _gameObjects = new List<GameObject>();
		private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		private static readonly List<Object> _pendingDestroy = new List<Object>();
		private static readonly List<KeyValuePair<Object, float>> _timedDestroy = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

		// Exceptions thrown by scripts during messages, coroutines and invokes; Unity logs them and carries on, so do we.
		public static readonly List<Exception> Exceptions = new List<Exception>();

		public static void Tick(float deltaTime = 1f / 60f)
		{
			FlushDestroys();
			Time.Advance(deltaTime);
			for (int i = _timedDestroy.Count - 1; i >= 0; i--)
			{
				if (_timedDestroy[i].Value <= Time.time)
				{
					ScheduleDestroy(_timedDestroy[i].Key, 0f);
					_timedDestroy.RemoveAt(i);
				}
			}
			bool started = true;
			for (int pass = 0; started && pass < 10; pass++)
			{
				started = false;
				foreach (MonoBehaviour mb in _behaviours.ToArray())
				{
					if (mb._awoken && !mb._started && mb.isActiveAndEnabled)
					{
						mb._started = true;
						started = true;
						if (SendMessage(mb, "Start") is IEnumerator routine && mb.isActiveAndEnabled)
						{
							mb.StartCoroutine(routine);
						}
					}
				}
			}
			// No FixedUpdate, physics, OnGUI or rendering step runs in this loop; Unity's frame
			// also runs FixedUpdate steps before Update.
			Broadcast("Update", true);
			Coroutines.Step(false);
			Invoker.Step();
			Broadcast("LateUpdate", true);
			FlushDestroys();
			Coroutines.Step(true);
			FlushDestroys();
		}

		public static int RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int frames = 0; ; frames++)
			{
				if (condition())
				{
					return frames;
				}
				if (frames >= maxFrames)
				{
					return -1;
				}
				Tick();
			}
		}

		public static void Reset()
		{
			_pendingDestroy.Clear();
			_timedDestroy.Clear();
			// Scripts may make new objects while being destroyed (OnDisable/OnDestroy), so go round a few times.
			for (int pass = 0; pass < 5 && _gameObjects.Count > 0; pass++)
			{
				foreach (GameObject go in _gameObjects.ToArray())
				{
					if (go && go.transform.parent == null)
					{
						DestroyNow(go);
					}
				}
			}
			_gameObjects.Clear();
			_behaviours.Clear();
			_pendingDestroy.Clear();
			Coroutines.Clear();
			Invoker.Clear();
			Time.Reset();
			UnityEngine.SceneManagement.SceneManager.Reset();
			Exceptions.Clear();
		}

		// Not in Unity: marks a GameObject as a prefab asset. It and its children never wake or update, FindObjectsOfType
		// skips them, and Instantiate makes live copies. Mark it first, then add components, set fields and Instantiate it.
		public static GameObject MarkAsPrefab(GameObject go)
		{
			bool was = go.activeInHierarchy;
			go._isPrefab = true;
			if (was)
			{
				Lifecycle.HierarchyActivationChanged(go, false);
			}
			return go;
		}

		// Sends a message to every awake, active MonoBehaviour (e.g. "OnApplicationQuit").
		public static void SendToAll(string message, params object[] args)
		{
			foreach (MonoBehaviour mb in _behaviours.ToArray())
			{
				if (mb._awoken && mb && mb.gameObject.activeInHierarchy)
				{
					SendMessage(mb, message, args);
				}
			}
		}

		// Destroys every live scene object not marked DontDestroyOnLoad (used when a scene is loaded in single mode).
		internal static void DestroySceneObjects()
		{
			foreach (GameObject go in _gameObjects.ToArray())
			{
				if (go && go.transform.parent == null && !go._dontDestroyOnLoad && !go._isPrefab)
				{
					DestroyNow(go);
				}
			}
		}

		private static void Broadcast(string message, bool startedOnly)
		{
			foreach (MonoBehaviour mb in _behaviours.ToArray())
			{
				if ((!startedOnly || mb._started) && mb.isActiveAndEnabled)
				{
					SendMessage(mb, message);
				}
			}
		}

		internal static void Register(GameObject go) => _gameObjects.Add(go);

		internal static void Register(MonoBehaviour mb) => _behaviours.Add(mb);

		internal static IEnumerable<GameObject> LiveGameObjects()
		{
			foreach (GameObject go in _gameObjects.ToArray())
			{
				if (!go._destroyed)
				{
					yield return go;
				}
			}
		}

		internal static void Report(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogException(e);
		}

		// Calls a method by name on the target (any access level, declared on its type or a base), as Unity does for messages.
		internal static object SendMessage(object target, string method, params object[] args)
		{
			MethodInfo m = FindMethod(target.GetType(), method, args.Length);
			if (m == null)
			{
				return null;
			}
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException ?? e);
				return null;
			}
		}

		internal static MethodInfo FindMethod(Type type, string method, int argCount)
		{
			(Type, string, int) key = (type, method, argCount);
			if (_methods.TryGetValue(key, out MethodInfo found))
			{
				return found;
			}
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(flags))
				{
					if (m.Name == method && m.GetParameters().Length == argCount && !m.IsAbstract)
					{
						found = m;
						break;
					}
				}
			}
			_methods[key] = found;
			return found;
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (delay > 0f)
			{
				_timedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
			}
			else if (!_pendingDestroy.Contains(obj))
			{
				_pendingDestroy.Add(obj);
			}
		}

		private static void FlushDestroys()
		{
			while (_pendingDestroy.Count > 0)
			{
				Object obj = _pendingDestroy[0];
				_pendingDestroy.RemoveAt(0);
				if (obj)
				{
					DestroyNow(obj);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is GameObject go)
			{
				Lifecycle.DisableHierarchy(go);
				DestroyHierarchy(go);
				go.transform._parent?._children.Remove(go.transform);
			}
			else if (obj is Transform t)
			{
				Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead (" + t.name + ").");
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					Lifecycle.Disable(mb);
					Coroutines.StopAll(mb);
					Invoker.Cancel(mb, null);
					if (mb._awoken)
					{
						SendMessage(mb, "OnDestroy");
					}
					_behaviours.Remove(mb);
				}
				c._destroyed = true;
				c.gameObject?._components.Remove(c);
			}
			else
			{
				obj._destroyed = true;
			}
		}

		private static void DestroyHierarchy(GameObject go)
		{
			foreach (Component c in go._components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					Coroutines.StopAll(mb);
					Invoker.Cancel(mb, null);
					if (mb._awoken && !mb._destroyed)
					{
						SendMessage(mb, "OnDestroy");
					}
					_behaviours.Remove(mb);
				}
			}
			foreach (Transform child in go.transform._children.ToArray())
			{
				DestroyHierarchy(child.gameObject);
			}
			foreach (Component c in go._components)
			{
				c._destroyed = true;
			}
			go._destroyed = true;
			_gameObjects.Remove(go);
		}
	}

	// Awake / OnEnable / OnDisable bookkeeping, as Unity sends them.
	internal static class Lifecycle
	{
		internal static void ComponentAdded(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				EngineLoop.Register(mb);
				if (c.gameObject.activeInHierarchy)
				{
					Wake(mb);
				}
			}
		}

		private static void Wake(MonoBehaviour mb)
		{
			if (!mb._awoken)
			{
				mb._awoken = true;
				EngineLoop.SendMessage(mb, "Awake");
			}
			if (mb._enabled && !mb._destroyed && mb.gameObject.activeInHierarchy)
			{
				Enable(mb);
			}
		}

		internal static void Enable(MonoBehaviour mb)
		{
			if (!mb._onEnableCalled)
			{
				mb._onEnableCalled = true;
				EngineLoop.SendMessage(mb, "OnEnable");
			}
		}

		internal static void Disable(MonoBehaviour mb)
		{
			if (mb._onEnableCalled)
			{
				mb._onEnableCalled = false;
				EngineLoop.SendMessage(mb, "OnDisable");
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b is MonoBehaviour mb && mb._awoken && !mb._destroyed && mb.gameObject.activeInHierarchy)
			{
				if (mb._enabled)
				{
					Enable(mb);
				}
				else
				{
					Disable(mb);
				}
			}
		}

		// OnDisable for everything enabled in the hierarchy, before it is destroyed.
		internal static void DisableHierarchy(GameObject go)
		{
			foreach (Component c in go._components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					Disable(mb);
					Coroutines.StopAll(mb);
				}
			}
			foreach (Transform child in go.transform._children.ToArray())
			{
				DisableHierarchy(child.gameObject);
			}
		}

		internal static void HierarchyActivationChanged(GameObject go, bool active)
		{
			foreach (Component c in go._components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb._destroyed || go.activeInHierarchy != active)
				{
					continue;
				}
				if (active)
				{
					Wake(mb);
				}
				else
				{
					Disable(mb);
					Coroutines.StopAll(mb);
				}
			}
			foreach (Transform child in go.transform._children.ToArray())
			{
				if (child.gameObject._activeSelf && child.gameObject.activeInHierarchy == active)
				{
					HierarchyActivationChanged(child.gameObject, active);
				}
			}
		}
	}

	// MonoBehaviour.Invoke / InvokeRepeating timers (scaled time).
	internal static class Invoker
	{
		private sealed class Entry
		{
			public MonoBehaviour Target;
			public string Method;
			public float Due;
			public float Repeat;
		}

		private static readonly List<Entry> _entries = new List<Entry>();

		internal static void Add(MonoBehaviour target, string method, float delay, float repeat) => _entries.Add(new Entry { Target = target, Method = method, Due = Time.time + delay, Repeat = repeat });

		internal static void Cancel(MonoBehaviour target, string method) => _entries.RemoveAll(e => ReferenceEquals(e.Target, target) && (method == null || e.Method == method));

		internal static void Step()
		{
			foreach (Entry e in _entries.ToArray())
			{
				if (!_entries.Contains(e) || Time.time < e.Due)
				{
					continue;
				}
				if (e.Repeat < 0f)
				{
					_entries.Remove(e);
				}
				else
				{
					e.Due = e.Repeat > 0f ? e.Due + e.Repeat : Time.time + 0.0001f;
				}
				if (e.Target)
				{
					EngineLoop.SendMessage(e.Target, e.Method);
				}
				else
				{
					_entries.Remove(e);
				}
			}
		}

		internal static void Clear() => _entries.Clear();
	}
}
