// Stand-in for UnityEngine.Camera, Canvas, CanvasGroup, Animator and Ray (Unity engine): components as plain state; nothing is drawn.
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay,
		ScreenSpaceCamera,
		WorldSpace
	}

	public struct Ray
	{
		private Vector3 _direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			_direction = direction.normalized;
		}

		public Vector3 origin { get; set; }

		public Vector3 direction
		{
			get { return _direction; }
			set { _direction = value.normalized; }
		}
	}

	public class Camera : Behaviour
	{
		public int targetDisplay { get; set; }

		// The first enabled camera tagged MainCamera, as in Unity.
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (camera.CompareTag("MainCamera"))
					{
						return camera;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// This divides by the whole screen, while Unity divides by the camera's pixel rect.
		/// </summary>
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
		}

		/// <summary>
		/// The pos argument is ignored: the ray runs from the camera along its forward axis, while
		/// Unity aims it through that screen point.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 pos)
		{
			return new Ray(transform.position, transform.rotation * Vector3.forward);
		}
	}

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public int targetDisplay { get; set; }
		public Camera worldCamera { get; set; }

		public int renderOrder => sortingOrder;

		// The top-most canvas above this one (itself when it has none above).
		public Canvas rootCanvas
		{
			get
			{
				Canvas root = this;
				for (Transform t = transform.parent; t != null; t = t.parent)
				{
					Canvas c = t.GetComponent<Canvas>();
					if (c != null)
					{
						root = c;
					}
				}
				return root;
			}
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		private float _alpha = 1f;

		public float alpha
		{
			get { return _alpha; }
			set { _alpha = Mathf.Clamp01(value); }
		}

		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public class Animator : Behaviour
	{
	}
}
