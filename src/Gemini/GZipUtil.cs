/*
 * Decompresses a gzip file into another file: Decomporess streams srcPath through a GZipStream
 * into dstPath, which File.Create makes or overwrites. EXT holds the gzip file extension.
 */
using System.IO;
using System.IO.Compression;

namespace Gemini
{
    public static class GZipUtil
    {
        public static readonly string EXT = ".gz";

        public static void Decomporess(string srcPath, string dstPath)
        {
            using (var src = File.OpenRead(srcPath))
            using (var gzip = new GZipStream(src, CompressionMode.Decompress))
            using (var dst = File.Create(dstPath))
            {
                gzip.CopyTo(dst);
            }
        }
    }
}
