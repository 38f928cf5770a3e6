/*
 * Empty base type that request payloads derive from to satisfy the SerializeRequest constraint.
 */
namespace Aries.Http
{
    public class ReqBase
    {
    }
}
