/*
 * Why a log-in connection failed: the network, or fetching the uuid.
 */
namespace Aries.Login
{
    public enum ELoginConnectionError
    {
        NetworkConnectionError,
        UuidFetchError,
    }
}
