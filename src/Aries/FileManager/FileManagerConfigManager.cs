namespace Aries.FileManager
{
    /// <summary>
    /// Holds one shared config for the file manager.
    /// </summary>
    public class FileManagerConfigManager
    {
        private static IFileManagerConfig config;

        public static void SetConfig(IFileManagerConfig _config)
        {
            config = _config;
        }
    }
}
