/*
 * Thin wrappers over System.IO.File that read, write, delete and test for a text file by its path;
 * writing first creates any missing parent folder, so the caller needs no setup.
 */
using System.IO;

namespace ElsaRen.Helpers
{
    public static class FileFunctions
    {
        public static string ReadFile(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Creates the folder when it is missing.
        /// </summary>
        public static void WriteFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public static void RemoveFile(string path)
        {
            // File.Delete does nothing when the file is already missing, so removing twice is
            // harmless.
            File.Delete(path);
        }

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }
    }
}
