/*
 * Base of the app's response data classes; it adds nothing to ResBase.
 */
namespace Aries.Http
{
    public class AppResBase : ResBase
    {
    }
}
