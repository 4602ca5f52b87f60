// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine): scripts driven by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject _gameObject;

		public GameObject gameObject => _gameObject;

		public override string name
		{
			get { return _gameObject != null ? _gameObject.name : base.name; }
			set { if (_gameObject != null) _gameObject.name = value; else base.name = value; }
		}

		public Transform transform => _gameObject?._transform;
		public bool CompareTag(string tag) => _gameObject.CompareTag(tag);
		public T GetComponent<T>() => _gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => _gameObject.GetComponent(type);
		public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();

		// Calls the method on every MonoBehaviour of this GameObject and of its ancestors; an error if none has it.
		public void SendMessageUpwards(string methodName, object value)
		{
			bool received = false;
			for (Transform t = transform; t != null; t = t._parent)
			{
				if (!t.gameObject.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in t.gameObject._components.ToArray())
				{
					if (!(c is MonoBehaviour) || c._destroyed)
					{
						continue;
					}
					if (EngineLoop.FindMethod(c.GetType(), methodName, 1) != null)
					{
						received = true;
						EngineLoop.SendMessage(c, methodName, value);
					}
					else if (EngineLoop.FindMethod(c.GetType(), methodName, 0) != null)
					{
						received = true;
						EngineLoop.SendMessage(c, methodName);
					}
				}
			}
			if (!received)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
				{
					return;
				}
				_enabled = value;
				Lifecycle.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled => _enabled && _gameObject != null && _gameObject.activeInHierarchy && !_destroyed;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken;
		internal bool _started;
		internal bool _onEnableCalled;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (_destroyed || !_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine);
		}

		public Coroutine StartCoroutine(string methodName) => StartCoroutineByName(methodName, new object[0]);

		public Coroutine StartCoroutine(string methodName, object value) => StartCoroutineByName(methodName, new[] { value });

		private Coroutine StartCoroutineByName(string methodName, object[] args)
		{
			if (EngineLoop.FindMethod(GetType(), methodName, args.Length) == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			if (!(EngineLoop.SendMessage(this, methodName, args) is IEnumerator routine))
			{
				return null;
			}
			Coroutine c = StartCoroutine(routine);
			if (c != null)
			{
				c._methodName = methodName;
			}
			return c;
		}

		public void StopCoroutine(string methodName) => Coroutines.Stop(this, methodName);

		public void StopCoroutine(Coroutine routine) => routine?.Stop();

		public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);

		public void StopAllCoroutines() => Coroutines.StopAll(this);

		/// <summary>
		/// A method name that does not exist fails silently here, since SendMessage returns null;
		/// Unity logs an error for it.
		/// </summary>
		public void Invoke(string methodName, float time) => Invoker.Add(this, methodName, time, -1f);

		public void InvokeRepeating(string methodName, float time, float repeatRate) => Invoker.Add(this, methodName, time, repeatRate);

		public void CancelInvoke() => Invoker.Cancel(this, null);

		public void CancelInvoke(string methodName) => Invoker.Cancel(this, methodName);

	}
}
