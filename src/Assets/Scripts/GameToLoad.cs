// Which saved game AppManager.ResumeGame loads: the player's game in progress or the tutorial's showdown.
namespace MIMELIO.Core
{
	public enum GameToLoad
	{
		Resume,
		TutShowdown
	}
}
