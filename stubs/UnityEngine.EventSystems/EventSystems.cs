// Stand-in for UnityEngine.EventSystems (Unity UI package): event data, handler interfaces, selection and raycaster base.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnRectTransformDimensionsChange()
		{
		}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	public interface IEventSystemHandler
	{
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}

	public interface IScrollHandler : IEventSystemHandler
	{
		void OnScroll(PointerEventData eventData);
	}

	public interface ISelectHandler : IEventSystemHandler
	{
		void OnSelect(BaseEventData eventData);
	}

	public interface IDeselectHandler : IEventSystemHandler
	{
		void OnDeselect(BaseEventData eventData);
	}

	public interface ISubmitHandler : IEventSystemHandler
	{
		void OnSubmit(BaseEventData eventData);
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
			// Holds the EventSystem itself, unlike Unity, where currentInputModule gives that
			// event system's active BaseInputModule.
			currentInputModule = eventSystem;
		}

		internal EventSystem currentInputModule { get; }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 scrollDelta { get; set; }

		public bool IsScrolling()
		{
			return scrollDelta.sqrMagnitude > 0f;
		}
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
		public BaseRaycaster module;
		public float distance;
		public float index;
		public int depth;
		public int sortingLayer;
		public int sortingOrder;
		public Vector2 screenPosition;
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

		public abstract Camera eventCamera { get; }

		public virtual int sortOrderPriority => int.MinValue;

		public virtual int renderOrderPriority => int.MinValue;
	}

	// Keeps the selected object; selecting sends OnDeselect to the old one and OnSelect to the new one.
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> _systems = new List<EventSystem>();
		private GameObject _selected;
		private bool _selecting;

		public static EventSystem current
		{
			get { return _systems.Count > 0 ? _systems[0] : null; }
		}

		/// <summary>
		/// Only stored: this stub has no Update and no input module, so no pointer events are ever
		/// raised. Unity's EventSystem processes input every frame.
		/// </summary>
		public int pixelDragThreshold { get; set; } = 10;

		public GameObject currentSelectedGameObject => _selected;

		protected override void OnEnable()
		{
			base.OnEnable();
			_systems.Add(this);
		}

		protected override void OnDisable()
		{
			_systems.Remove(this);
			base.OnDisable();
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			if (_selecting)
			{
				Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
				return;
			}
			if (selected == _selected)
			{
				return;
			}
			_selecting = true;
			try
			{
				BaseEventData data = new BaseEventData(this);
				if (_selected != null)
				{
					foreach (IDeselectHandler h in _selected.GetComponents<IDeselectHandler>())
					{
						if (Receives(h))
						{
							h.OnDeselect(data);
						}
					}
				}
				_selected = selected;
				if (_selected != null)
				{
					foreach (ISelectHandler h in _selected.GetComponents<ISelectHandler>())
					{
						if (Receives(h))
						{
							h.OnSelect(data);
						}
					}
				}
			}
			finally
			{
				_selecting = false;
			}
		}

		private static bool Receives(object handler)
		{
			return !(handler is Behaviour b) || b.isActiveAndEnabled;
		}
	}
}
