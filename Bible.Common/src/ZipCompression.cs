#region

using System.IO.Compression;

#endregion

namespace Bible.Common
{
    public static class ZipCompression
    {
        /// <summary>
        /// Unpacks every entry of the archive into the folder, creating sub-folders and replacing
        /// files that exist. Archives with a password are not read.
        /// </summary>
        public static void ExtractZipFile(string archivePath, string password, string outFolder)
        {
            ZipFile.ExtractToDirectory(archivePath, outFolder, true);
        }
    }
}
