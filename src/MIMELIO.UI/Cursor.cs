/*
 * Serializable cursor setting that applies its texture and hotspot as the system cursor, or the
 * default cursor when no texture is set.
 */
using UnityEngine;

namespace MIMELIO.UI
{
	[System.Serializable]
	public class Cursor
	{
		[SerializeField] Texture2D _texture;
		[SerializeField] Vector2 _hotspot;

		public void Activate()
		{
			if (_texture == null)
			{
				UnityEngine.Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
			}
			else
			{
				UnityEngine.Cursor.SetCursor(_texture, _hotspot, CursorMode.Auto);
			}
		}
	}
}
