/*
 * Tells the file manager whether Android must force internal storage.
 */
namespace Aries.FileManager
{
    public interface IFileManagerConfig
    {
        bool GetAndroidUseForceInternalStorage();
    }
}
