/*
 * A history entry whose Go does nothing, used as a placeholder.
 */
using UnityEngine;
using Gemini;

namespace Gemini
{
	public class BlankHistoryInfo : HistoryInfo
	{
		public BlankHistoryInfo ()
		{
		}
		
		public override void Go ()
		{
		}
	}
}
