/*
 * Error values handed to login callbacks. The subclass adds identifier fetch details, and
 * LoginExampleScene casts to it when ErrorCode is UuidFetchError.
 */
using Aries.Http;
using Aries.Login;

namespace Aries.Login
{
    public class LoginConnectionError
    {
        public string ErrorResponse;
        public ELoginConnectionError ErrorCode;
        public LoginConnectionError(string errRes, ELoginConnectionError errCode)
        {
            ErrorResponse = errRes;
            ErrorCode = errCode;
        }
    }

    public class LoginConnectionUuidFetchError : LoginConnectionError
    {
        public NativeInterfaces.DaldatraIdentifierFetchErrorInfo UuidFetchErrorInfo;

        public LoginConnectionUuidFetchError( string errRes, ELoginConnectionError errCode, NativeInterfaces.DaldatraIdentifierFetchErrorInfo errFetchInfo )
            : base( errRes, errCode )
        {
            UuidFetchErrorInfo = errFetchInfo;
        }
    }
}
