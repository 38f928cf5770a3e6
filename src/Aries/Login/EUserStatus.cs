/*
 * A user's standing at log-in: new, normal or banned.
 */
namespace Aries.Login
{
    public enum EUserStatus
    {
        NewUserStatus,
        NormalUserStatus,
        BannedUserStatus,
    }
}
