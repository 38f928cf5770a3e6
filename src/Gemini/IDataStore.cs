/*
 * Marker interface for data stores; it declares no members.
 */
namespace Gemini
{
    public interface IDataStore
    {
    }
}
