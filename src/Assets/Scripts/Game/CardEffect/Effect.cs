/*
 * Serializable base for card effects. It records the source card as deck type, deck index and card
 * index, plus an integer instigator and a duration.
 */
namespace MIMELIO.Gameplay.CardEffect
{
    [System.Serializable]
    public class Effect
    {
        public DeckType DeckType;
        public int DeckIndex;
        public int CardIndex;
        public int Instigator;
        public EffectDuration Duration;

        public Effect(DeckType deckType, int deckIndex, int cardIndex, int instigator, EffectDuration duration)
        {
            DeckType = deckType;
            DeckIndex = deckIndex;
            CardIndex = cardIndex;
            Instigator = instigator;
            Duration = duration;
        }
    }
}
