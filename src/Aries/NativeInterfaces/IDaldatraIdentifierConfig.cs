/*
 * Supplies the app id, the Android preference key, the two Android UUID URLs, and the uuid and
 * TTID used in the editor for debugging.
 */
namespace Aries.NativeInterfaces
{
    public interface IDaldatraIdentifierConfig
    {
        string GetAppID();

        string GetAndroidPreferenceKey();

        string GetAndroidUUIDInitURL();

        string GetAndroidUUIDRequestURL();

        string GetEditorDebugUUID();

        string GetEditorDebugTTID();
    }
}
