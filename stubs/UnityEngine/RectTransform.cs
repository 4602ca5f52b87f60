// Stand-in for UnityEngine.RectTransform (Unity engine): anchors, pivot and size laid out against the parent rect, as in Unity.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
		private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
		private Vector2 _anchoredPosition;
		private Vector2 _sizeDelta = new Vector2(100f, 100f);
		private Vector2 _pivot = new Vector2(0.5f, 0.5f);
		private float _z;

		internal RectTransform()
		{
		}

		public Vector2 anchorMin
		{
			get { return _anchorMin; }
			set { Change(ref _anchorMin, value); }
		}

		public Vector2 anchorMax
		{
			get { return _anchorMax; }
			set { Change(ref _anchorMax, value); }
		}

		public Vector2 anchoredPosition
		{
			get { return _anchoredPosition; }
			set { _anchoredPosition = value; }
		}

		public Vector3 anchoredPosition3D
		{
			get { return new Vector3(_anchoredPosition.x, _anchoredPosition.y, _z); }
			set
			{
				_anchoredPosition = value;
				_z = value.z;
			}
		}

		public Vector2 sizeDelta
		{
			get { return _sizeDelta; }
			set { Change(ref _sizeDelta, value); }
		}

		public Vector2 pivot
		{
			get { return _pivot; }
			set { Change(ref _pivot, value); }
		}

		public Rect rect
		{
			get
			{
				Vector2 size = Vector2.Scale(ParentRect().size, _anchorMax - _anchorMin) + _sizeDelta;
				return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
			}
		}

		public override Vector3 localPosition
		{
			get
			{
				Vector2 p = AnchorReference() + _anchoredPosition;
				return new Vector3(p.x, p.y, _z);
			}
			set
			{
				_anchoredPosition = (Vector2)value - AnchorReference();
				_z = value.z;
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			Vector2 d = _sizeDelta;
			d[i] = size - ParentRect().size[i] * (_anchorMax[i] - _anchorMin[i]);
			sizeDelta = d;
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++)
			{
				fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
			}
		}

		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			// A null array or one shorter than four elements throws here; Unity logs an error and
			// returns without writing anything.
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		private Rect ParentRect() => _parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

		private Vector2 AnchorReference()
		{
			Rect pr = ParentRect();
			Vector2 anchor = _anchorMin + Vector2.Scale(_anchorMax - _anchorMin, _pivot);
			return pr.position + Vector2.Scale(pr.size, anchor);
		}

		private void Change(ref Vector2 field, Vector2 value)
		{
			if (field == value)
			{
				return;
			}
			field = value;
			// Only the MonoBehaviours on this same object are told of the change, and child rects
			// that change along with this one send nothing; Unity also notifies the children whose
			// rect changes.
			if (gameObject != null && gameObject.activeInHierarchy)
			{
				foreach (Component c in gameObject._components)
				{
					if (c is MonoBehaviour mb && mb._awoken)
					{
						EngineLoop.SendMessage(mb, "OnRectTransformDimensionsChange");
					}
				}
			}
		}

		internal override void CopyLocalState(Transform src)
		{
			base.CopyLocalState(src);
			if (src is RectTransform r)
			{
				_anchorMin = r._anchorMin;
				_anchorMax = r._anchorMax;
				_anchoredPosition = r._anchoredPosition;
				_sizeDelta = r._sizeDelta;
				_pivot = r._pivot;
				_z = r._z;
			}
		}
	}
}

namespace UnityEngine
{
	public static class RectTransformUtility
	{
		// Screen space is taken as the overlay canvas' world space (no perspective projection), whatever the camera.
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			Rect r = rect.rect;
			return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
		}
	}
}
