/*
 * Returns fixed consumer key, consumer secret, token and token secret strings, and a new
 * LoginProtocol on each call. Every member is virtual, so a subclass can override it.
 */
using UnityEngine;
using Aries.Http;
using Aries.Login;

namespace Gemini
{
	public class LoginConfig : ILoginConfig
	{
		public virtual string GetConsumerKey()
		{
			return "YOUR_CONSUMER_KEY";
		}

		public virtual string GetConsumerSecret()
		{
			return "YOUR_CONSUMER_SECRET";
		}

		public virtual string GetToken()
		{
			return "YOUR_TOKEN";
		}

		public virtual string GetTokenSecret()
		{
			return "YOUR_TOKEN_SECRET";
		}

		public virtual IProtocol GetLoginProtocol()
		{
			return new LoginProtocol();
		}
	}
}
