using UnityEngine;

namespace Aries.FileManager
{
    /// <summary>
    /// Paths and files under the app's persistent data folder.
    /// </summary>
    public class FileManager
    {
        public static string GetPersistentDataPath(string path)
        {
            return Application.persistentDataPath + "/" + path.TrimStart('/');
        }
    }
}
