/*
 * A serializable Effect that adds a dice-roll type, a dice count and two die sides, named original
 * and replacement, to the base effect fields. The constructor stores these values without checking
 * them.
 */
namespace MIMELIO.Gameplay.CardEffect
{
    [System.Serializable]
    public class DiceReplacer : Effect
    {
        public DiceRollType TypeOfDiceRoll;
        public int NumberOfDice;
        public DieSide OriginalDie;
        public DieSide ReplacementDie;

        public DiceReplacer(DeckType deckType, int deckIndex, int cardIndex, int instigator, EffectDuration duration, DiceRollType typeOfDiceRoll, int numberOfDice, DieSide originalDie, DieSide replacementDie) 
            : base(deckType, deckIndex, cardIndex, instigator, duration) 
        {
            TypeOfDiceRoll = typeOfDiceRoll;
            NumberOfDice  = numberOfDice;
            OriginalDie = originalDie;
            ReplacementDie = replacementDie;
        }

    }
}
