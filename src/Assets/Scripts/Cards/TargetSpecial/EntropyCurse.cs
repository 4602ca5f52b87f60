/*
 * Target special with no fields or overrides of its own.
 */
using UnityEngine;


namespace MIMELIO.Card
{
	public class EntropyCurse : TargetSpecial
	{
		public EntropyCurse()
		{
		}
	}
}
