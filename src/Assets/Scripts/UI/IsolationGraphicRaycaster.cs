using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace MIMELIO.UI
{
	/// <summary>
	/// This raycasting module respects the <c>GameObject.tag</c> property on each raycast-eligible Canvas object.
	/// If a tag has been specified on this component via the <c>IsolationTag</c> field, only objects with that tag
	/// will be reported as eligible hits. This can be used to essentially perform multiple batches of raycasting
	/// operations, each one being blocked by graphic objects specifically tagged for blocking with this component.
	/// </summary>
	[RequireComponent(typeof(Canvas))]
	public class IsolationGraphicRaycaster : BaseRaycaster
	{
		/// <summary>
		/// The tag name that an object must have to be recognized as a valid hit by this raycaster. If not specified,
		/// any object that is hit to is within view of this raycaster's camera will be reported.
		/// </summary>
		public string IsolationTag;
		
		
		/// <summary>
		/// Whether graphics facing away from the camera are ignored.
		/// </summary>
		[SerializeField] bool m_IgnoreReversedGraphics = true;


		/// <summary>
		/// Protected so the component is only created through AddComponent or scene loading, as
		/// with other Unity components.
		/// </summary>
		protected IsolationGraphicRaycaster()
		{
		}
		
		
		/// <summary>
		/// Sort order priority of this raycaster.
		/// </summary>
		/// <value>Returns the canvas sorting order in screen space overlay mode, or the base priority if not.</value>
		public override int sortOrderPriority
		{
			get
			{
				// We need to return the sorting order here as raycast results from different sorting layers can be
				// compared.
				if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
					return canvas.sortingOrder;

				return base.sortOrderPriority;
			}
		}


		/// <summary>
		/// Render order priority of this raycaster.
		/// </summary>
		/// <value>Returns the root canvas render order in screen space overlay mode, or the base priority if not.</value>
		public override int renderOrderPriority
		{
			get
			{
				// We need to return the sorting order here as raycast results from different sorting layers can be
				// compared.
				if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
					return canvas.rootCanvas.renderOrder;

				return base.renderOrderPriority;
			}
		}
		

		/// <summary>
		/// Whether graphics facing away from the camera are ignored.
		/// </summary>
		public bool ignoreReversedGraphics
		{
			get { return m_IgnoreReversedGraphics; }
			set { m_IgnoreReversedGraphics = value; }
		}


		/// <summary>
		/// The canvas this raycaster belongs to.
		/// </summary>
		/// <value>Returns the canvas.</value>
		private Canvas canvas
		{
			// Fetched on first use so it also works before Awake. If the cached Canvas was
			// destroyed, Unity's overloaded null check fails and the lookup runs again.
			get
			{
				// ReSharper disable ConditionIsAlwaysTrueOrFalse
				if (m_Canvas != null)
					return m_Canvas;
				// ReSharper restore ConditionIsAlwaysTrueOrFalse

				m_Canvas = GetComponent<Canvas>();

				return m_Canvas;
			}
		}


		/// <summary>
		/// Raycast against the graphics of the canvas, keeping only hits that carry the isolation tag if one is set.
		/// </summary>
		/// <param name="eventData">PointerEventData.</param>
		/// <param name="resultAppendList">Result append list.</param>
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			// If there is no canvas, return.
			// ReSharper disable ConditionIsAlwaysTrueOrFalse
			if (canvas == null)
				return;
			// ReSharper restore ConditionIsAlwaysTrueOrFalse

			IList<Graphic> allGraphics = GraphicRegistry.GetGraphicsForCanvas(canvas);
			// ReSharper disable ConditionIsAlwaysTrueOrFalse
			if (allGraphics == null || allGraphics.Count == 0)
				return;
			// ReSharper restore ConditionIsAlwaysTrueOrFalse

			int displayIndex;

			var currentEventCamera = eventCamera; // Property can call Camera.main, so cache the reference.
			var renderMode = canvas.renderMode;

			// An overlay canvas, or one with no event camera, has no camera display to go by, so
			// the canvas's own target display decides which events belong here.
			if (renderMode == RenderMode.ScreenSpaceOverlay || currentEventCamera == null)
				displayIndex = canvas.targetDisplay;
			else
				displayIndex = currentEventCamera.targetDisplay;

			// On platforms with multiple display support, x and y are relative to the display
			// under the pointer and z carries that display's index.
			var eventPosition = Display.RelativeMouseAt(eventData.position);

			if (eventPosition != Vector3.zero)
			{
				// We support multiple display and display identification based on event position.
				var eventDisplayIndex = (int) eventPosition.z;

				// Discard events that are not part of this display so the user does not interact with multiple displays at once.
				if (eventDisplayIndex != displayIndex)
					return;
			}
			else
			{
				// The multiple display system is not supported on all platforms, when it is not supported the returned position
				// will be all zeros so when the returned index is 0 we will default to the event data to be safe.
				eventPosition = eventData.position;
			}

			// Always use the main camera on non-overlay modes.
			Vector2 pos;

			if (currentEventCamera == null)
			{
				// Multiple display support only when not the main display. For display 0 the reported
				// resolution is always the desktops resolution since its part of the display API,
				// so we use the standard none multiple display method. (case 741751)
				var screenWidth = (float) Screen.width;
				var screenHeight = (float) Screen.height;

				// Display 0 and out-of-range indices keep the Screen size. On display 1 at
				// 1920x1080, a pointer at (960, 540) gives a viewport position of (0.5, 0.5).
				if (displayIndex > 0 && displayIndex < Display.displays.Length)
				{
					screenWidth = Display.displays[displayIndex].systemWidth;
					screenHeight = Display.displays[displayIndex].systemHeight;
				}

				pos = new Vector2(eventPosition.x / screenWidth, eventPosition.y / screenHeight);
			}
			else
				pos = currentEventCamera.ScreenToViewportPoint(eventPosition);

			// If it's outside the camera's viewport, ignore.
			if (pos.x < 0.0 || pos.x > 1.0 || pos.y < 0.0 || pos.y > 1.0)
				return;

			var hitDistance = float.MaxValue;

			// ReSharper disable once EqualExpressionComparison
			var ray = new Ray();

			// Without a camera the ray stays default. It is only read for the distance, which is
			// fixed at 0 when there is no camera.
			if (currentEventCamera != null)
				ray = currentEventCamera.ScreenPointToRay(eventPosition);

			// The buffer is reused on every call and the static Raycast only appends, so it must
			// start empty.
			m_RaycastResults.Clear();

			// Hits come back sorted front to back by graphic depth.
			Raycast(canvas, currentEventCamera, eventPosition, allGraphics, m_RaycastResults);

			// ReSharper disable once ForCanBeConvertedToForeach
			for (int index = 0, count = m_RaycastResults.Count; index < count; ++index)
			{
				// The tag test runs after the hit test, so untagged graphics are left out of the
				// results rather than blocking tagged graphics behind them.
				var go = m_RaycastResults[index].gameObject;

				// Require the hit to be tagged with the isolation tag if one is set.
				if (!string.IsNullOrEmpty(IsolationTag) && !go.CompareTag(IsolationTag))
					continue;

				if (ignoreReversedGraphics)
				{
					if (currentEventCamera == null)
					{
						// If we don't have a camera we know that we should always be facing forward.
						var dir = go.transform.rotation * Vector3.forward;

						// ReSharper disable once CompareOfFloatsByEqualityOperator
						if (Vector3.Dot(Vector3.forward, dir) <= 0.0f)
							continue;
					}
					else
					{
						// If we have a camera compare the direction against the cameras forward.
						var cameraForward = currentEventCamera.transform.rotation * Vector3.forward;
						var dir = go.transform.rotation * Vector3.forward;

						// ReSharper disable once CompareOfFloatsByEqualityOperator
						if (Vector3.Dot(cameraForward, dir) <= 0.0f)
							continue;
					}
				}

				float distance;

				if (currentEventCamera == null || renderMode == RenderMode.ScreenSpaceOverlay)
					distance = 0.0f;
				else
				{
					var trans = go.transform;
					var transForward = trans.forward;

					// Distance along the ray to the graphic's plane: dot(n, p - o) / dot(n, d).
					// With the camera at the origin looking along +z and the graphic at z = 10
					// facing +z, this gives 10 / 1 = 10. A graphic seen edge-on makes the divisor
					// 0.
					distance = Vector3.Dot(transForward, trans.position - currentEventCamera.transform.position) / Vector3.Dot(transForward, ray.direction);

					// Check to see if the go is behind the camera.
					if (distance < 0.0f)
						continue;
				}

				if (distance >= hitDistance)
					continue;
				
				// index is read before Add, so it is this hit's position in the shared list, which
				// may already hold results from other raycasters.
				var castResult = new RaycastResult
				{
					gameObject = go,
					module = this,
					distance = distance,
					screenPosition = eventPosition,
					index = resultAppendList.Count,
					depth = m_RaycastResults[index].depth,
					sortingLayer = canvas.sortingLayerID,
					sortingOrder = canvas.sortingOrder
				};

				resultAppendList.Add(castResult);
			}
		}


		/// <summary>
		/// The camera used for raycasting, or null in screen space overlay mode.
		/// </summary>
		/// <value>Returns the event camera.</value>
		public override Camera eventCamera
		{
			get
			{
				// A screen space camera canvas without a camera behaves like an overlay here. A
				// world space canvas without one falls back to Camera.main.
				if (canvas.renderMode == RenderMode.ScreenSpaceOverlay ||
					canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null)
					return null;

				return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
			}
		}


		/// <summary>
		/// Collects the graphics hit at the pointer position, sorted by depth from front to back.
		/// </summary>
		/// <param name="canvas">Our canvas.</param>
		/// <param name="eventCamera">Our event camera.</param>
		/// <param name="pointerPosition">Position of the pointer event.</param>
		/// <param name="foundGraphics">The list of graphics to test hits against.</param>
		/// <param name="results">The results of the test.</param>
		private static void Raycast(Canvas canvas, Camera eventCamera, Vector2 pointerPosition, IList<Graphic> foundGraphics, List<Graphic> results)
		{
			var canvasGraphicCount = foundGraphics.Count;

			for (var i = 0; i < canvasGraphicCount; ++i)
			{
				var graphic = foundGraphics[i];

				// -1 means it hasn't been processed by the canvas, which means it isn't actually drawn.
				if (graphic.depth == -1 || !graphic.raycastTarget || graphic.canvasRenderer.cull)
					continue;

				// The rectangle test runs first. Graphic.Raycast then applies the graphic's own
				// filters, such as masks up its hierarchy.
				if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, pointerPosition, eventCamera))
					continue;

				if (graphic.Raycast(pointerPosition, eventCamera))
					s_SortedGraphics.Add(graphic);
			}

			// Sorts by descending depth, so the graphic drawn on top comes first. The buffer is
			// static and shared by all instances, and it is cleared below so the next call starts
			// empty.
			s_SortedGraphics.Sort((g1, g2) => g2.depth.CompareTo(g1.depth));
			canvasGraphicCount = s_SortedGraphics.Count;

			for (var i = 0; i < canvasGraphicCount; ++i)
				results.Add(s_SortedGraphics[i]);

			s_SortedGraphics.Clear();
		}

		/// <summary>
		/// Cached reference to the our Canvas component.
		/// </summary>
		private Canvas m_Canvas;


		/// <summary>
		/// Shared buffer for sorting graphics hits.
		/// </summary>
		[NonSerialized] private static readonly List<Graphic> s_SortedGraphics = new List<Graphic>();


		/// <summary>
		/// Graphics hit by the current raycast.
		/// </summary>
		[NonSerialized] private readonly List<Graphic> m_RaycastResults = new List<Graphic>();
	}
}
