// Stand-in for UnityEngine.GameObject (Unity engine): plain object model so the game's code can run outside Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal Transform _transform;
		internal bool _activeSelf = true;
		internal bool _dontDestroyOnLoad;
		internal bool _isPrefab;
		private string _tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, new Type[0])
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			_transform = new Transform();
			_transform._gameObject = this;
			_components.Add(_transform);
			EngineLoop.Register(this);
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		public Transform transform => _transform;
		public GameObject gameObject => this;
		public bool activeSelf => _activeSelf;

		public bool activeInHierarchy
		{
			get
			{
				if (!_activeSelf || _isPrefab || _destroyed)
				{
					return false;
				}
				Transform p = _transform._parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public string tag
		{
			get { return _tag; }
			// Any string is stored here, and null or empty becomes "Untagged", whereas Unity
			// throws when the tag is not defined in the tag manager.
			set { _tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool CompareTag(string tag) => _tag == tag;

		public void SetActive(bool value)
		{
			if (_activeSelf == value || _destroyed)
			{
				return;
			}
			bool was = activeInHierarchy;
			_activeSelf = value;
			bool now = activeInHierarchy;
			if (was != now)
			{
				Lifecycle.HierarchyActivationChanged(this, now);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				throw new ArgumentException("Cannot add component of type " + componentType);
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				return ReplaceTransform(componentType);
			}
			if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
			{
				Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + name + " because it disallows multiple instances.");
				return null;
			}
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (needed != null && GetComponent(needed) == null)
					{
						AddComponent(needed);
					}
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Cloner.InitSerializedFields(c, 0);
			c._gameObject = this;
			_components.Add(c);
			Lifecycle.ComponentAdded(c);
			return c;
		}

		private Transform ReplaceTransform(Type type)
		{
			if (type.IsInstanceOfType(_transform))
			{
				return _transform;
			}
			Transform old = _transform;
			Transform t = (Transform)Activator.CreateInstance(type, true);
			t._gameObject = this;
			t.CopyFrom(old);
			t.localPosition = old.localPosition;
			_components[_components.IndexOf(old)] = t;
			_transform = t;
			old._destroyed = true;
			return t;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(Type type)
		{
			foreach (Component c in _components)
			{
				if (type.IsInstanceOfType(c) && !c._destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			CollectComponents(this, list, false, true);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> list = new List<T>();
			CollectComponents(this, list, true, includeInactive);
			return list.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = _transform; t != null; t = t._parent)
			{
				if (t.gameObject.activeInHierarchy)
				{
					T c = t.gameObject.GetComponent<T>();
					if (c != null)
					{
						return c;
					}
				}
			}
			return default(T);
		}

		private static void CollectComponents<T>(GameObject go, List<T> list, bool recurse, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go._components)
			{
				if (c is T t && !c._destroyed)
				{
					list.Add(t);
				}
			}
			if (recurse)
			{
				foreach (Transform child in go._transform._children)
				{
					CollectComponents(child.gameObject, list, true, includeInactive);
				}
			}
		}
	}
}
