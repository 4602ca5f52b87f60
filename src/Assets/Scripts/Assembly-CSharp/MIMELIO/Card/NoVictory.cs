/*
 * Action special with no overrides, so every hook keeps its default behavior.
 */
namespace MIMELIO.Card
{
	public class NoVictory : ActionSpecial
	{
		public NoVictory()
		{
		}
	}
}
