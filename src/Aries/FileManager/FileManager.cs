/*
 * Builds persistent-data paths and reads, writes and deletes files through System.IO.
 */
using System;
using System.IO;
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
            // Leading slashes are trimmed, so "/a/b" and "a/b" both give the persistent data path
            // followed by "/a/b".
            return Application.persistentDataPath + "/" + path.TrimStart('/');
        }

        public static bool IsFileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Unix time of the file's last write; 0 when there is no file.
        /// </summary>
        public static double GetTimeStamp(string path)
        {
            if (!File.Exists(path))
            {
                return 0;
            }
            // Fractional seconds since the Unix epoch, taken from the UTC write time.
            return (File.GetLastWriteTimeUtc(path) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        public static void WriteBinary(string path, byte[] data)
        {
            // Missing parent folders are created first; File.WriteAllBytes then replaces any
            // existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        public static void DeleteAllFilesInDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            // Deletes files in all subfolders but leaves every folder in place.
            foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                File.Delete(file);
            }
        }
    }
}
