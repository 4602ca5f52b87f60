// Stand-in for UnityEngine.Mathf and UnityEngine.Random (Unity engine): float maths and a seedable random source.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float Epsilon = float.Epsilon;
		public const float Deg2Rad = (float)Math.PI / 180f;
		public const float Rad2Deg = 180f / (float)Math.PI;

		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int value) => Math.Abs(value);
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Sign(float f) => f >= 0f ? 1f : -1f;
		public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
		public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
	}

	public static class Random
	{
		private static System.Random _random = new System.Random();

		public static void InitState(int seed) => _random = new System.Random(seed);

		/// <summary>
		/// NextDouble never returns 1, so this value and the float Range stay below their upper
		/// end, whereas Unity's Random.value and float Range can return the maximum itself.
		/// </summary>
		public static float value => (float)_random.NextDouble();

		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)_random.NextDouble() * (maxInclusive - minInclusive);

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (maxExclusive <= minInclusive)
			{
				return minInclusive;
			}
			return _random.Next(minInclusive, maxExclusive);
		}
	}
}
