/*
 * Sets each axis of the RectTransform to its content's minimum or preferred layout size, capped at
 * maxWidth or maxHeight. The layout rebuilder calls SetLayoutHorizontal and then
 * SetLayoutVertical, and each call drives its own size axis through a DrivenRectTransformTracker.
 * Property setters, enabling and dimension changes mark the layout for rebuild.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MIMELIO.UI
{
	/// <summary>
	/// Resizes a RectTransform to fit the size of its content.
	/// </summary>

	[RequireComponent(typeof(RectTransform))]
	[AddComponentMenu("Layout/Multi-Axis Content Size Fitter")]
	[ExecuteInEditMode]
	public class MultiAxisContentSizeFitter : UIBehaviour, ILayoutSelfController
	{

		/// <summary>
		/// Unconstrained leaves the axis alone; MinSize and PreferredSize choose which layout size
		/// the axis takes.
		/// </summary>
		public enum FitMode
		{
			Unconstrained,
			MinSize,
			PreferredSize,
		}

		[SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get { return m_HorizontalFit; } set { if (SetStruct(ref m_HorizontalFit, value)) SetDirty(); } }

        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode verticalFit { get { return m_VerticalFit; } set { if (SetStruct(ref m_VerticalFit, value)) SetDirty(); } }

        /// <summary>
        /// A value of 0 means no cap on that axis.
        /// </summary>
        [SerializeField] protected float m_maxWidth;
        [SerializeField] protected float m_maxHeight;
        public float maxWidth { get { return m_maxWidth; } set { if (SetStruct(ref m_maxWidth, value)) SetDirty(); } }
        public float maxHeight { get { return m_maxHeight; } set { if (SetStruct(ref m_maxHeight, value)) SetDirty(); } }

		[System.NonSerialized] private RectTransform m_Rect;
        private RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = GetComponent<RectTransform>();
                return m_Rect;
            }
        }

		private DrivenRectTransformTracker m_Tracker;

        protected MultiAxisContentSizeFitter() {}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetDirty();
		}

		/// <summary>
		/// Clearing the tracker releases the driven size, and the rebuild lets the layout recompute
		/// without this fitter.
		/// </summary>
		protected override void OnDisable()
		{
			m_Tracker.Clear();
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			base.OnDisable();
		}

		protected override void OnRectTransformDimensionsChange()
		{
			SetDirty();
		}

		private void HandleSelfFittingAlongAxis(int axis)
		{
			// Axis 0 is horizontal and 1 is vertical, matching RectTransform.Axis.
			FitMode fitting = (axis == 0 ? horizontalFit : verticalFit);
			if (fitting == FitMode.Unconstrained)
			{
				// Keep a reference to the tracked transform, but don't control its properties:
				m_Tracker.Add(this, rectTransform, DrivenTransformProperties.None);
				return;
			}
			float m;
			m = (axis == 0 ? m_maxWidth : m_maxHeight);
			// A cap of 0 becomes float.MaxValue. With maxWidth 300 and a preferred width of 420
			// the width is 300; with maxWidth 0 it is 420.
			m = m == 0 ? float.MaxValue : m;
			// Reading rectTransform here fills m_Rect, so the size calls below can use the field
			// directly.
			m_Tracker.Add(this, rectTransform, (axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY));

			// Set size to min or preferred size
			if (fitting == FitMode.MinSize)
				rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, Mathf.Min(LayoutUtility.GetMinSize(m_Rect, axis),m));
			else
				rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, Mathf.Min(LayoutUtility.GetPreferredSize(m_Rect, axis), m));
		}

		public virtual void SetLayoutHorizontal()
		{
			// Only the horizontal pass clears the tracker, since the vertical pass follows it and
			// adds its axis to the same tracker.
			m_Tracker.Clear();
			HandleSelfFittingAlongAxis(0);
		}

		public virtual void SetLayoutVertical()
		{
			HandleSelfFittingAlongAxis(1);
		}

		/// <summary>
		/// Inactive fitters skip the rebuild; OnEnable marks the layout again on activation.
		/// </summary>
		protected void SetDirty()
		{
			if (!IsActive())
				return;

			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
		}

        /// <summary>
        /// Returns true only when the value changed, so the setters mark the layout dirty only on a
        /// real change.
        /// </summary>
        public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
        {
            if (currentValue.Equals(newValue))
                return false;

            currentValue = newValue;
            return true;
        }
	}
}
