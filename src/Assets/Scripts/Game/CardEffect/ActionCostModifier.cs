/*
 * A serializable Effect that adds an action type and an integer fate adjustment to the base
 * effect's source card, instigator and duration.
 */
namespace MIMELIO.Gameplay.CardEffect
{
    [System.Serializable]
    public class ActionCostModifier : Effect
    {
        public ActionType ActionType;
        public int FateAdjustment;

        public ActionCostModifier(DeckType deckType, int deckIndex, int cardIndex, int instigator, EffectDuration duration, ActionType actionType, int fateAdjustment) 
            : base(deckType, deckIndex, cardIndex, instigator, duration) 
        {
            ActionType = actionType;
            FateAdjustment = fateAdjustment;
        }

    }
}
