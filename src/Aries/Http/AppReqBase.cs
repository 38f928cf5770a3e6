/*
 * Base of the app's request data classes; it adds nothing to ReqBase.
 */
namespace Aries.Http
{
    public class AppReqBase : ReqBase
    {
    }
}
