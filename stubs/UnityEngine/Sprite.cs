// Stand-in for UnityEngine.Sprite (Unity engine): a named image placeholder with its rect and 9-slice border; no pixels.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		private Rect _rect;
		private Vector4 _border;

		// Not in Unity (sprites come from imported textures there): lets example/ and tests make placeholder sprites.
		public Sprite(string name, Rect rect, Vector4 border)
		{
			this.name = name;
			_rect = rect;
			_border = border;
		}

		public Sprite(string name) : this(name, new Rect(0f, 0f, 100f, 100f), Vector4.zero)
		{
		}

		public Rect rect => _rect;
		public Vector4 border => _border;
	}
}
