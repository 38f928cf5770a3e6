/*
 * Kinds of ban on a user; None is the only value.
 */
namespace Aries.Login
{
    public enum BanType
    {
        None,
    }
}
