// Stand-in for UnityEngine.UI scrolling and layout (Unity UI package): ScrollRect, layout groups and the layout rebuilder.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	// Holds the scroll position (0..1 per axis) the game sets and reads; there is no content geometry to scroll.
	public class ScrollRect : UIBehaviour
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		[SerializeField] private RectTransform m_Content;
		[SerializeField] private RectTransform m_Viewport;
		[SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		private Vector2 _position = new Vector2(0f, 1f);

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public RectTransform viewport
		{
			get { return m_Viewport; }
			set { m_Viewport = value; }
		}

		public ScrollRectEvent onValueChanged => m_OnValueChanged;

		public Vector2 normalizedPosition
		{
			get { return _position; }
			set
			{
				Vector2 v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
				if (v != _position)
				{
					_position = v;
					m_OnValueChanged.Invoke(v);
				}
			}
		}

		public float horizontalNormalizedPosition
		{
			get { return _position.x; }
			set { normalizedPosition = new Vector2(value, _position.y); }
		}

		public float verticalNormalizedPosition
		{
			get { return _position.y; }
			set { normalizedPosition = new Vector2(_position.x, value); }
		}
	}

	public interface ILayoutController
	{
		void SetLayoutHorizontal();
		void SetLayoutVertical();
	}

	public interface ILayoutSelfController : ILayoutController
	{
	}

	/// <summary>
	/// These groups do not implement ILayoutController here, so a rebuild never moves their
	/// children, while Unity's layout groups size and place them.
	/// </summary>
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();

		public RectOffset padding
		{
			get { return m_Padding; }
			set { m_Padding = value; }
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;

		public float spacing
		{
			get { return m_Spacing; }
			set { m_Spacing = value; }
		}
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);

		public Vector2 cellSize
		{
			get { return m_CellSize; }
			set { m_CellSize = value; }
		}
	}

	// Runs the ILayoutController components of a subtree: horizontal pass, then vertical, as Unity's rebuild does.
	public static class LayoutRebuilder
	{
		private static readonly List<RectTransform> _pending = new List<RectTransform>();
		private static LayoutRebuildRunner _runner;

		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			if (layoutRoot == null)
			{
				return;
			}
			// Only the SetLayout calls run here, while Unity first computes each ILayoutElement's
			// sizes per axis and calls ILayoutSelfController components before the other
			// controllers.
			List<ILayoutController> controllers = new List<ILayoutController>();
			foreach (ILayoutController c in layoutRoot.GetComponentsInChildren<ILayoutController>())
			{
				if (!(c is Behaviour b) || b.isActiveAndEnabled)
				{
					controllers.Add(c);
				}
			}
			foreach (ILayoutController c in controllers)
			{
				c.SetLayoutHorizontal();
			}
			foreach (ILayoutController c in controllers)
			{
				c.SetLayoutVertical();
			}
		}

		// Rebuilt at the end of the frame, like Unity's canvas update.
		public static void MarkLayoutForRebuild(RectTransform rect)
		{
			// The rect itself is queued, while Unity climbs to the highest parent layout group and
			// rebuilds from there.
			if (rect == null || _pending.Contains(rect))
			{
				return;
			}
			_pending.Add(rect);
			if (_runner == null)
			{
				GameObject go = new GameObject("~LayoutRebuilder");
				Object.DontDestroyOnLoad(go);
				_runner = go.AddComponent<LayoutRebuildRunner>();
			}
		}

		internal static void RebuildPending()
		{
			RectTransform[] pending = _pending.ToArray();
			_pending.Clear();
			foreach (RectTransform rect in pending)
			{
				if (rect != null && rect.gameObject.activeInHierarchy)
				{
					ForceRebuildLayoutImmediate(rect);
				}
			}
		}
	}

	internal class LayoutRebuildRunner : MonoBehaviour
	{
		private void LateUpdate()
		{
			LayoutRebuilder.RebuildPending();
		}
	}

	// No text or sprite metrics exist here, so a rect's minimum and preferred sizes are its current size.
	public static class LayoutUtility
	{
		/// <summary>
		/// Unity takes the largest minimum from the rect's ILayoutElement components and gives 0
		/// when it has none, rather than the rect's size.
		/// </summary>
		public static float GetMinSize(RectTransform rect, int axis)
		{
			return rect.rect.size[axis];
		}

		public static float GetPreferredSize(RectTransform rect, int axis)
		{
			return rect.rect.size[axis];
		}
	}
}

namespace UnityEngine
{
	// Stand-in for UnityEngine.RectOffset: padding of a layout group.
	[Serializable]
	public class RectOffset
	{
		public int left;
		public int right;
		public int top;
		public int bottom;
	}
}
