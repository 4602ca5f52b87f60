/*
 * On removal, stages a two-card draw for the active player and character, followed by 2 effect
 * damage to the stored _whichWolfIsWhich value. There is no showdown check.
 */
namespace MIMELIO.Card
{
    public class SavedByTeraWest : TargetSpecial
    {
        private readonly int _whichWolfIsWhich;

        public SavedByTeraWest(int whichWolfIsWhich)
        {
            _whichWolfIsWhich = whichWolfIsWhich;
        }

        public override void OnRemove()
        {
            Data.GameState gameState = Session.Instance.GameState;
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.DrawCards(gameState.ActivePlayerIdx, gameState.ActiveCharacterIdx, 2));
            Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ApplyEffectDamage(_whichWolfIsWhich, 2));
        }
    }
}
