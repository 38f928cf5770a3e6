/*
 * Operating systems the log-in knows; Android is the only value.
 */
namespace Aries.Login
{
    public enum OsType
    {
        Android,
    }
}
