// Stand-in for Unity's Instantiate copying (Unity engine): clones a hierarchy and its serialized fields, remapping inner references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private static readonly MethodInfo _memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Clone(Object original, Transform parent, bool worldSpace)
		{
			if (!original)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			if (original is GameObject go)
			{
				return CloneGameObject(go, parent, worldSpace, null);
			}
			if (original is Component c)
			{
				Component clone = null;
				CloneGameObject(c.gameObject, parent, worldSpace, map => clone = (Component)map[c]);
				return clone;
			}
			Object copy;
			if (IsStubType(original.GetType()))
			{
				// Objects of the engine's own types are copied with MemberwiseClone, so any
				// reference-type field they hold, such as an array, is shared by the original and
				// the copy; Unity's Instantiate gives the copy its own data.
				copy = (Object)_memberwiseClone.Invoke(original, null);
			}
			else
			{
				copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
			}
			copy.name = original.name + "(Clone)";
			return copy;
		}

		private static GameObject CloneGameObject(GameObject original, Transform parent, bool worldSpace, Action<Dictionary<object, object>> mapped)
		{
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = Build(original, map, pairs);
			root.name = original.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> pair in pairs)
			{
				if (pair.Key is Behaviour b)
				{
					((Behaviour)pair.Value)._enabled = b._enabled;
				}
				CopyFields(pair.Key, pair.Value, map, 0);
			}
			mapped?.Invoke(map);
			root.transform.SetParent(parent, false);
			if (worldSpace)
			{
				root.transform.position = original.transform.position;
				root.transform.rotation = original.transform.rotation;
			}
			if (original._activeSelf)
			{
				root.SetActive(true);
			}
			return root;
		}

		// Makes the objects inactive (the root is left inactive so nothing wakes before the fields are copied).
		private static GameObject Build(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.name);
			go._activeSelf = false;
			go.tag = src.tag;
			map[src] = go;
			foreach (Component c in src._components)
			{
				if (c._destroyed)
				{
					continue;
				}
				if (c is Transform t)
				{
					Transform nt = (Transform)go.AddComponent(t.GetType());
					nt.CopyLocalState(t);
					map[t] = nt;
					continue;
				}
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy._gameObject = go;
				go._components.Add(copy);
				Lifecycle.ComponentAdded(copy);
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in src.transform._children)
			{
				GameObject childCopy = Build(child.gameObject, map, pairs);
				childCopy.transform._parent = go.transform;
				go.transform._children.Add(childCopy.transform);
				childCopy._activeSelf = child.gameObject._activeSelf;
			}
			return go;
		}

		private static bool IsStubType(Type t) => t.Assembly == typeof(Object).Assembly;

		private static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);
		}

		// Unity's rule: public or [SerializeField], not static/readonly/[NonSerialized]. Stand-in types (this assembly) copy all their fields but [NonSerialized] ones.
		private static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			for (Type t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
			{
				bool stub = IsStubType(t);
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsNotSerialized || f.IsDefined(typeof(CompilerGeneratedAttribute), false) && !stub)
					{
						continue;
					}
					if (!stub && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))))
					{
						continue;
					}
					if (!IsSerializable(f.FieldType, 0))
					{
						continue;
					}
					f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
				}
			}
		}

		// Unity's serializer leaves no serialized string, array, list or [Serializable] class field of a new component null.
		internal static void InitSerializedFields(object obj, int depth)
		{
			for (Type t = obj.GetType(); t != null && !IsEngineBase(t) && !IsStubType(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					Type ft = f.FieldType;
					if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))
						|| f.GetValue(obj) != null || typeof(Object).IsAssignableFrom(ft) || !IsSerializable(ft, 0) || ft.IsValueType)
					{
						continue;
					}
					object value = ft == typeof(string) ? "" : ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : depth < 7 ? CreateInstance(ft) : null;
					f.SetValue(obj, value);
					if (value != null && !ft.IsArray && !(value is IList) && !(value is string))
					{
						InitSerializedFields(value, depth + 1);
					}
				}
			}
		}

		private static bool IsSerializable(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && depth == 0 && IsSerializable(t.GetElementType(), 1);
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return depth == 0 && IsSerializable(t.GetGenericArguments()[0], 1);
			}
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericTypeDefinition)
			{
				return false;
			}
			return t.IsValueType ? (t.IsSerializable || IsStubType(t)) : (t.IsSerializable && !t.IsGenericType || IsStubType(t));
		}

		private static object CopyValue(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null)
			{
				return null;
			}
			Type t = value.GetType();
			if (value is Object o)
			{
				return map.TryGetValue(o, out object mapped) ? mapped : o;
			}
			if (t.IsPrimitive || t.IsEnum || value is string || t.IsValueType && IsStubType(t))
			{
				return value;
			}
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
				}
				return copy;
			}
			if (value is IList list && t.IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in list)
				{
					copy.Add(CopyValue(item, map, depth));
				}
				return copy;
			}
			if (depth >= 10 || !IsSerializable(t, 0))
			{
				return t.IsValueType ? value : null;
			}
			object instance = t.IsValueType ? Activator.CreateInstance(t) : CreateInstance(t);
			CopyFields(value, instance, map, depth + 1);
			return instance;
		}

		private static object CreateInstance(Type t)
		{
			ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
		}
	}
}
