/*
 * Supplies the log-in's consumer key and secret, its token and token secret, and the protocol it
 * is encoded with.
 */
using Aries.Http;

namespace Aries.Login
{
    public interface ILoginConfig
    {
        string GetConsumerKey();

        string GetConsumerSecret();

        string GetToken();

        string GetTokenSecret();

        IProtocol GetLoginProtocol();
    }
}
