/*
 * Returns the text after the last dot of an object's ToString, or "(null)" for null.
 */
using System;
using UnityEngine;

namespace MIMELIO
{
	class LogUtil
	{
		public LogUtil ()
		{
		}

		public static string GetShortName<V>(V clss)
		{
			if (clss != null)
			{
				var chunks = clss.ToString().Split('.');
				return chunks[chunks.Length - 1];
			}

			return "(null)";			
		}
	}
}
