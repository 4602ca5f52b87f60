/*
 * On Awake, additively loads the Core module scene unless a scene with that name is already
 * loaded, then disables itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MIMELIO
{
	public sealed class Bootstrap : MonoBehaviour
	{
		private void Awake()
		{
			string sceneName = GameModule.GetName(GameModule.Id.Core);
			if (!SceneManager.GetSceneByName(sceneName).IsValid())
			{
				SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
			}
			base.enabled = false;
		}

		private const string CORE_MODULE = "Core";
	}
}
