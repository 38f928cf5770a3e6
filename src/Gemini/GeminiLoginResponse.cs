using Aries.Login;

namespace Gemini
{
    /// <summary>
    /// The log-in answer with the login JSON that LoginDataStore reads.
    /// </summary>
    public class GeminiLoginResponse : LoginResponse
    {
        public string responseString;
    }
}
