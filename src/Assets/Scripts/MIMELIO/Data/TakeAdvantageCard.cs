using MIMELIO.Card;

namespace MIMELIO.Data
{
    /// <summary>
    /// Code instantiation of a TakeAdvantage action card
    /// </summary>
    public class TakeAdvantageCard : ActionCard
    {
        public TakeAdvantageCard(int id, int fps, int fpDice, int range, int rangeDice, ActionSpecial special = null, SpecialSlot type = SpecialSlot.None)
            : base(id, ActionType.TakeAdvantage, fps, fpDice, range, rangeDice, special, type)
        {
        }
    }
}
