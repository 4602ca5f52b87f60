/*
 * Message classes implementing IMessage for selecting or cancelling hand and target cards,
 * requesting a stunt or showdown, skipping and finishing. Most carry no data; the rest only store
 * the deck, card or character id passed to their constructors.
 */
using MIMELIO.Flow;
namespace MIMELIO.Local
{
	public class SelectHandCard : IMessage
	{
		public CharacterId DeckId;
		public int CardId;

		public SelectHandCard(CharacterId deckId, int cardId)
		{
			DeckId = deckId;
			CardId = cardId;
		}
	}

	public class CancelBack : IMessage
	{
	}

	public class SelectTargetCard : IMessage
	{
		public int CardId;

		public SelectTargetCard(int cardId)
		{
			CardId = cardId;
		}
	}

	public class CancelTargetCard : IMessage
	{
	}

	public class CancelHandCard : IMessage
	{
	}

    public class RequestUseStunt : IMessage
    {
        public CharacterId CharacterId;

        public RequestUseStunt(CharacterId characterId)
        {
            CharacterId = characterId;
		}
    }

	public class SkipOptional : IMessage
	{
	}

	public class Done : IMessage
	{
	}

	public class RequestShowdown : IMessage
	{
	}
}
