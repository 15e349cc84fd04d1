using System.IO;

namespace ZaldaDor.Framework.IO
{
    /// <summary>
    /// Writes text files under the user root (UTF-8 without a byte order mark).
    /// </summary>
    public class CWriteVar
    {
        /// <summary>
        /// An existing file is replaced only when bOverwrite is set; otherwise it is kept.
        /// </summary>
        public static void WriteFile(string relativePath, string text, bool bOverwrite)
        {
            string path = CIOVar.GetUserRootPath() + "/" + relativePath;
            if (File.Exists(path) && !bOverwrite)
            {
                return;
            }

            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(path, text);
        }
    }
}
