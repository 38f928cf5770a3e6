/*
 * Default login configuration that returns fixed credential strings. GetLoginProtocol builds a new
 * protocol instance on every call, so each request gets its own.
 */
using Aries.Http;
using UnityEngine;

namespace Aries.Login
{
    public class LoginDefaultConfig : ILoginConfig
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
            return new TelvonexMsgPackProtocolDefatult();
        }
    }
}
