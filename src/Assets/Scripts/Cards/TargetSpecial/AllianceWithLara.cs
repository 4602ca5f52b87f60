/*
 * Target special that, on removal, stages a draw of two cards for the active player's active
 * character, then two effect damage using the stored LordRaithsWeakness value.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class AllianceWithLara : TargetSpecial
	{
		public AllianceWithLara(int lordRaithsWeakness)
		{ 
			LordRaithsWeakness = lordRaithsWeakness;
		}
		
		public int LordRaithsWeakness { private get; set; }
		
		public override void OnRemove()
		{
			Session global = Session.Instance;
			Data.GameState gameState = global.GameState;
			
			Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.DrawCards(gameState.ActivePlayerIdx, gameState.ActiveCharacterIdx, 2));
			Flow.PlaySequencer.Instance.StageState(new Flow.PlayState.ApplyEffectDamage(LordRaithsWeakness, 2));
		}
	}
}
