/*
 * A serializable Effect subclass with no fields of its own; only its type sets it apart.
 */
namespace MIMELIO.Gameplay.CardEffect
{
    [System.Serializable]
    public class RangeBlocker : Effect
    {
        public RangeBlocker(DeckType deckType, int deckIndex, int cardIndex, int instigator, EffectDuration duration) 
            : base(deckType, deckIndex, cardIndex, instigator, duration) 
        {}
    }
}
