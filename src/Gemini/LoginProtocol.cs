using Aries.Login;

namespace Gemini
{
    /// <summary>
    /// The log-in protocol: the default msgpack container with the device's uuid and the session id.
    /// </summary>
    public class LoginProtocol : TelvonexMsgPackProtocolDefatult
    {
    }
}
