// Stand-in for UnityEngine.Rect and Vector4 (Unity engine): plain value types.
using System;

namespace UnityEngine
{
	public struct Rect : IEquatable<Rect>
	{
		private float _x;
		private float _y;
		private float _width;
		private float _height;

		public Rect(float x, float y, float width, float height)
		{
			_x = x;
			_y = y;
			_width = width;
			_height = height;
		}

		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y)
		{
		}

		public float x { get { return _x; } set { _x = value; } }
		public float y { get { return _y; } set { _y = value; } }
		public float width { get { return _width; } set { _width = value; } }
		public float height { get { return _height; } set { _height = value; } }
		public Vector2 position { get { return new Vector2(_x, _y); } set { _x = value.x; _y = value.y; } }
		public Vector2 size { get { return new Vector2(_width, _height); } set { _width = value.x; _height = value.y; } }
		/// <summary>
		/// Negative sizes are put in order here: x 5 with width -10 gives xMin -5 and xMax 5,
		/// whereas Unity returns x and x + width as they stand (5 and -5). Unlike Unity's, these
		/// four have no setter.
		/// </summary>
		public float xMin => Math.Min(_x, _x + _width);
		public float xMax => Math.Max(_x, _x + _width);
		public float yMin => Math.Min(_y, _y + _height);
		public float yMax => Math.Max(_y, _y + _height);

		public static bool operator ==(Rect a, Rect b) => a.Equals(b);
		public static bool operator !=(Rect a, Rect b) => !a.Equals(b);
		public bool Equals(Rect o) => _x.Equals(o._x) && _y.Equals(o._y) && _width.Equals(o._width) && _height.Equals(o._height);
		public override bool Equals(object other) => other is Rect r && Equals(r);
		public override int GetHashCode() => _x.GetHashCode() ^ (_width.GetHashCode() << 2) ^ (_y.GetHashCode() >> 2) ^ (_height.GetHashCode() >> 1);
		public override string ToString() => "(x:" + _x.ToString("F2") + ", y:" + _y.ToString("F2") + ", width:" + _width.ToString("F2") + ", height:" + _height.ToString("F2") + ")";
	}

	public struct Vector4
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Vector4 zero => new Vector4(0f, 0f, 0f, 0f);

		public override string ToString() => "(" + x.ToString("F1") + ", " + y.ToString("F1") + ", " + z.ToString("F1") + ", " + w.ToString("F1") + ")";
	}
}
