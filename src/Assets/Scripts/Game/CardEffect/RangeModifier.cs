/*
 * Like RangeBlocker, an Effect subclass that adds nothing to the base fields; its type is the only
 * distinction.
 */
namespace MIMELIO.Gameplay.CardEffect
{
    [System.Serializable]
    public class RangeModifier : Effect
    {
        public RangeModifier(DeckType deckType, int deckIndex, int cardIndex, int instigator, EffectDuration duration) 
            : base(deckType, deckIndex, cardIndex, instigator, duration) 
        {}
    }
}
