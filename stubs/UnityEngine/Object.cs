// Stand-in for UnityEngine.Object and ScriptableObject (Unity engine): engine objects whose destroyed instances compare equal to null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private string _name = "";
		internal bool _destroyed;

		public virtual string name
		{
			get { return _name; }
			set { _name = value ?? ""; }
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a._destroyed;
			bool bNull = (object)b == null || b._destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o) => (object)o != null && !o._destroyed;

		public override bool Equals(object other)
		{
			if (other == null)
			{
				return _destroyed;
			}
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode() => base.GetHashCode();

		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, null, false);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, parent, false);
		}

		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
		{
			return (T)Cloner.Clone(original, parent, instantiateInWorldSpace);
		}

		public static void Destroy(Object obj) => Destroy(obj, 0f);

		public static void Destroy(Object obj, float t)
		{
			if (obj)
			{
				EngineLoop.ScheduleDestroy(obj, t);
			}
		}

		[Obsolete("use Object.Destroy instead.")]
		public static void DestroyObject(Object obj) => Destroy(obj, 0f);

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = (target as GameObject) ?? (target as Component)?.gameObject;
			if (go)
			{
				// The root of a child is marked here, whereas Unity warns that DontDestroyOnLoad
				// works only for root GameObjects or components on them.
				go.transform.root.gameObject._dontDestroyOnLoad = true;
			}
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in EngineLoop.LiveGameObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				foreach (Component c in go._components)
				{
					if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled))
					{
						found.Add(c);
					}
				}
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				result.SetValue(found[i], i);
			}
			return (Object[])result;
		}
	}

	// Asset objects; example/ and tests make them with new.
	public class ScriptableObject : Object
	{
	}
}
