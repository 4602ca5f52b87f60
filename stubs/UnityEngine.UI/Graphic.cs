// Stand-in for UnityEngine.UI graphics (Unity UI package): Graphic, Image and Text as plain state; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;
		private LTDescr _fade;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public virtual bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		public RectTransform rectTransform => transform as RectTransform;

		public Canvas canvas => GetComponentInParent<Canvas>();

		public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

		// Draw order on the canvas; -1 means not drawn, which is always so here.
		public int depth => -1;

		public virtual bool Raycast(Vector2 sp, Camera eventCamera)
		{
			return isActiveAndEnabled;
		}

		// Fades the renderer's alpha (not color) over duration seconds of the player loop.
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			if (_fade != null)
			{
				LeanTween.cancel(_fade.id);
				_fade = null;
			}
			CanvasRenderer r = canvasRenderer;
			if (duration <= 0f || !gameObject.activeInHierarchy)
			{
				r.SetAlpha(alpha);
				return;
			}
			_fade = LeanTween.value(null, r.GetAlpha(), alpha, duration).setOnUpdate(v => r.SetAlpha(v));
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple,
			Sliced,
			Tiled,
			Filled
		}

		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private Type m_Type;
		[SerializeField] private float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public Type type
		{
			get { return m_Type; }
			set { m_Type = value; }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] private string m_Text = "";

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}
	}

	public static class GraphicRegistry
	{
		// The active graphics whose nearest canvas is the given one.
		public static IList<Graphic> GetGraphicsForCanvas(Canvas canvas)
		{
			List<Graphic> list = new List<Graphic>();
			foreach (Graphic g in canvas.GetComponentsInChildren<Graphic>())
			{
				if (g.isActiveAndEnabled && g.canvas == canvas)
				{
					list.Add(g);
				}
			}
			return list;
		}
	}
}

namespace UnityEngine
{
	// Stand-in for UnityEngine.CanvasRenderer: holds the alpha that Graphic.CrossFadeAlpha fades.
	public sealed class CanvasRenderer : Component
	{
		private float _alpha = 1f;

		public bool cull { get; set; }

		public float GetAlpha()
		{
			return _alpha;
		}

		public void SetAlpha(float alpha)
		{
			_alpha = alpha;
		}
	}
}
