/*
 * Holds the settings passed at construction: a dice roll type, a number of dice, an original and a
 * replacement die side, and a CostOnly flag that defaults to false. All are behind private
 * setters, and the class adds no removal behaviour.
 */
namespace MIMELIO.Card
{
    public class ReplaceDice : TargetSpecial
    {
        public ReplaceDice(DiceRollType type, int numberOfDice, DieSide originalDie, DieSide replacementDie, bool costOnly = false)
        {
            DiceRollType = type;
            NumberOfDice = numberOfDice;
            OriginalDie = originalDie;
            ReplacementDie = replacementDie;
            CostOnly = costOnly;
        }

        public DiceRollType DiceRollType
        {
            get;
            private set;
        }

        public int NumberOfDice
        {
            get;
            private set;
        }

        public DieSide OriginalDie
        {
            get;
            private set;
        }

        public DieSide ReplacementDie
        {
            get;
            private set;
        }

        public bool CostOnly
        {
            get;
            private set;
        }
    }
}
