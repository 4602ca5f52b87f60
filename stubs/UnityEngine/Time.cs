// Stand-in for UnityEngine.Time (Unity engine): simulated clock advanced by EngineLoop.Tick.
namespace UnityEngine
{
	public static class Time
	{
		private static float _timeScale = 1f;

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static int frameCount { get; internal set; }

		// Simulated too (the unscaled time of the loop), so runs are repeatable.
		public static float realtimeSinceStartup => unscaledTime;

		public static float timeScale
		{
			get { return _timeScale; }
			set { _timeScale = value < 0f ? 0f : value; }
		}

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			deltaTime = dt * _timeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			time = 0f;
			deltaTime = 0f;
			unscaledTime = 0f;
			unscaledDeltaTime = 0f;
			frameCount = 0;
			_timeScale = 1f;
		}
	}
}
