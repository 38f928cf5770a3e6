/*
 * A request that can be told to start its connection.
 */
namespace Aries.Http
{
    public interface IAPIRequest
    {
        void StartConnection();
    }
}
