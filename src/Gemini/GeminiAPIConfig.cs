/*
 * Takes the HTTP user agent from WWWClient.GetUserAgent.
 */
using UnityEngine;
using Aries.Http;
using Gemini;

namespace Gemini
{
	public class GeminiAPIConfig : Aries.Http.APIDefaultConfig
	{
		public override string GetUserAgent()
		{
			return WWWClient.GetUserAgent();
		}
	}
}
