/*
 * Talent that can be played only when the captain talent's target search for Anastasia Luccio
 * returns one or more targets; playing it starts that talent for her.
 */
using UnityEngine;

using System.Collections.Generic;

namespace MIMELIO.Card
{
	public class CaptainOfTheWardens : Talent
	{
		public CaptainOfTheWardens()
		{
			// n/a
		}
		
		public bool RequiresReady
		{
			get { return false; }
		}
		
		public bool CanBePlayed
		{
			get
			{
				// result starts true, so the target search below always runs.
				bool result = true;
				
				if (result)
				{
					List<Data.TargetState> targetStates = new List<Data.TargetState>();
					Flow.PlayState.UseCaptainOfTheWardensTalent.FindTargets(CharacterId.AnastasiaLuccio, ref targetStates);
					result = targetStates.Count > 0;
				}
				
				return result;
			}
		}
		
		public Flow.PlayStateNode CreatePlayState()
		{
			return new Flow.PlayState.UseCaptainOfTheWardensTalent(CharacterId.AnastasiaLuccio);
		}
	}
}
