// Stand-in for UnityEngine.Transform (Unity engine): parent/child hierarchy with local position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		private Vector3 _localPosition;
		private Quaternion _localRotation = Quaternion.identity;
		private Vector3 _localScale = Vector3.one;

		internal Transform()
		{
		}

		public virtual Vector3 localPosition
		{
			get { return _localPosition; }
			set { _localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return _localRotation; }
			set { _localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return _localScale; }
			set { _localScale = value; }
		}

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return _localRotation.eulerAngles; }
			set { _localRotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = localPosition + _localRotation * Vector3.Scale(_localScale, point);
			return _parent == null ? p : _parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = _parent == null ? point : _parent.InverseTransformPoint(point);
			p = Quaternion.Inverse(_localRotation) * (p - localPosition);
			return new Vector3(Div(p.x, _localScale.x), Div(p.y, _localScale.y), Div(p.z, _localScale.z));
		}

		private static float Div(float a, float b) => b == 0f ? 0f : a / b;

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t._parent != null)
				{
					t = t._parent;
				}
				return t;
			}
		}

		public int childCount => _children.Count;

		public void SetParent(Transform parent) => SetParent(parent, true);

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == _parent)
			{
				return;
			}
			for (Transform p = parent; p != null; p = p._parent)
			{
				if (p == this)
				{
					throw new InvalidOperationException("Cannot make " + name + " a child of itself.");
				}
			}
			GameObject go = gameObject;
			bool wasActive = go.activeInHierarchy;
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			_parent?._children.Remove(this);
			_parent = parent;
			_parent?._children.Add(this);
			if (worldPositionStays)
			{
				rotation = worldRot;
				Vector3 ps = _parent == null ? Vector3.one : _parent.lossyScale;
				_localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
				position = worldPos;
			}
			bool nowActive = go.activeInHierarchy;
			if (wasActive != nowActive)
			{
				Lifecycle.HierarchyActivationChanged(go, nowActive);
			}
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= _children.Count)
			{
				throw new UnityException("Transform child out of bounds");
			}
			return _children[index];
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t._children)
				{
					if (c.name == part)
					{
						next = c;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				t = next;
			}
			return t;
		}

		/// <summary>
		/// A root always reports index 0 here and is ignored by SetSiblingIndex, whereas Unity
		/// orders root Transforms among the scene's roots.
		/// </summary>
		public int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);

		public void SetSiblingIndex(int index)
		{
			if (_parent == null)
			{
				return;
			}
			List<Transform> list = _parent._children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}

		public void SetAsFirstSibling() => SetSiblingIndex(0);

		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public IEnumerator GetEnumerator()
		{
			// Iterates by index, like Unity's enumerator, so children may be reparented while iterating.
			for (int i = 0; i < _children.Count; i++)
			{
				yield return _children[i];
			}
		}

		internal virtual void CopyLocalState(Transform src)
		{
			_localPosition = src._localPosition;
			_localRotation = src._localRotation;
			_localScale = src._localScale;
		}

		// Takes the place of the old transform (when a RectTransform replaces a GameObject's Transform).
		internal void CopyFrom(Transform old)
		{
			CopyLocalState(old);
			_parent = old._parent;
			if (_parent != null)
			{
				_parent._children[_parent._children.IndexOf(old)] = this;
			}
			foreach (Transform c in old._children)
			{
				c._parent = this;
				_children.Add(c);
			}
		}
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}
}
