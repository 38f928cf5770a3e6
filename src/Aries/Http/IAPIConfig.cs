/*
 * Supplies an encryption key and a user agent string to API code.
 */
namespace Aries.Http
{
    public interface IAPIConfig
    {
        string GetCryptKey();

        string GetUserAgent();
    }
}
