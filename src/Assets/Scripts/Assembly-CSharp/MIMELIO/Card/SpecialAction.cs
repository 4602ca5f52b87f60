// What an ActAfter* action special does after the action: collect fate points, add hits, add clues or draw cards.
namespace MIMELIO
{
	public enum SpecialAction
	{
		CollectFPs,
		AddHits,
		AddClues,
		DrawCards
	}
}
