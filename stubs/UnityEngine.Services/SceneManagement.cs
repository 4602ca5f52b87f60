// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes recorded by name; their content is made by SceneManager.BuildScene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene : IEquatable<Scene>
	{
		internal readonly int _handle;

		internal Scene(int handle)
		{
			_handle = handle;
		}

		private SceneManager.Record Record => SceneManager.Find(_handle);

		public int handle => _handle;
		public string name => Record?.Name;
		public int buildIndex => Record?.BuildIndex ?? -1;
		public bool isLoaded => Record != null;
		public bool IsValid() => Record != null;

		// The live root objects made while the scene loaded.
		public GameObject[] GetRootGameObjects()
		{
			return Record?.Roots.Where(go => go != null).ToArray() ?? new GameObject[0];
		}

		public bool Equals(Scene other) => _handle == other._handle;
		public override bool Equals(object obj) => obj is Scene s && Equals(s);
		public override int GetHashCode() => _handle;
		public static bool operator ==(Scene a, Scene b) => a._handle == b._handle;
		public static bool operator !=(Scene a, Scene b) => a._handle != b._handle;
	}

	// Loading records the scene, calls BuildScene to make its objects, then raises sceneLoaded; it happens at once (the async
	// forms return an operation that is already done). Unloading raises sceneUnloaded.
	// A Single load first unloads every loaded scene and destroys all objects not under DontDestroyOnLoad. A scene's objects are the root objects made while BuildScene ran for it;
	// unloading destroys them (at the end of the frame) except those under DontDestroyOnLoad.
	public static class SceneManager
	{
		internal sealed class Record
		{
			public int Handle;
			public string Name;
			public int BuildIndex;
			public readonly List<GameObject> Roots = new List<GameObject>();
		}

		private static readonly List<Record> s_loaded = new List<Record>();
		private static readonly List<string> s_buildOrder = new List<string>();
		private static int s_nextHandle = 1;
		private static int s_active;

		// Not in Unity: the example sets this to make a scene's objects when it loads (Unity reads them from the scene file).
		public static Action<Scene, LoadSceneMode> BuildScene;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;

		public static Scene GetActiveScene() => new Scene(s_active);

		public static Scene GetSceneByName(string name)
		{
			Record r = s_loaded.FirstOrDefault(s => s.Name == name);
			return new Scene(r?.Handle ?? 0);
		}

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.IsValid())
			{
				return false;
			}
			s_active = scene.handle;
			return true;
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (Record r in s_loaded.ToList())
				{
					Unload(r);
				}
				EngineLoop.DestroySceneObjects();
			}
			if (!s_buildOrder.Contains(sceneName))
			{
				s_buildOrder.Add(sceneName);
			}
			Record record = new Record { Handle = s_nextHandle++, Name = sceneName, BuildIndex = s_buildOrder.IndexOf(sceneName) };
			s_loaded.Add(record);
			Scene scene = new Scene(record.Handle);
			if (mode == LoadSceneMode.Single || !GetActiveScene().IsValid())
			{
				SetActiveScene(scene);
			}
			HashSet<GameObject> before = new HashSet<GameObject>(EngineLoop.LiveGameObjects());
			BuildScene?.Invoke(scene, mode);
			record.Roots.AddRange(EngineLoop.LiveGameObjects().Where(go => !before.Contains(go) && go.transform.parent == null));
			sceneLoaded?.Invoke(scene, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			LoadScene(sceneName, mode);
			return Done();
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			Record r = s_loaded.FirstOrDefault(s => s.Name == sceneName);
			if (r == null)
			{
				throw new ArgumentException("Scene to unload is invalid");
			}
			Unload(r);
			return Done();
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			return UnloadSceneAsync(scene.name);
		}

		// Forgets every scene (for EngineLoop.Reset).
		internal static void Reset()
		{
			s_loaded.Clear();
			s_active = 0;
		}

		internal static Record Find(int handle)
		{
			return handle == 0 ? null : s_loaded.FirstOrDefault(s => s.Handle == handle);
		}

		private static void Unload(Record record)
		{
			foreach (GameObject go in record.Roots)
			{
				if (go != null && !go._dontDestroyOnLoad)
				{
					Object.Destroy(go);
				}
			}
			Scene scene = new Scene(record.Handle);
			sceneUnloaded?.Invoke(scene);
			s_loaded.Remove(record);
			if (s_active == record.Handle)
			{
				s_active = s_loaded.Count > 0 ? s_loaded[0].Handle : 0;
			}
		}

		private static AsyncOperation Done()
		{
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}
}
