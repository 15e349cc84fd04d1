/*
 * Reads whole files into byte arrays, by full path or relative to the user root; ReadFile only
 * puts the root and a "/" in front.
 */
using System.IO;

namespace ZaldaDor.Framework.IO
{
    /// <summary>
    /// Reads whole files; a missing file gives null.
    /// </summary>
    public class CReadVar
    {
        public static byte[] ReadFile(string relativePath)
        {
            return ReadFileFullPath(CIOVar.GetUserRootPath() + "/" + relativePath);
        }

        public static byte[] ReadFileFullPath(string fullPath)
        {
            // Checked first, so a missing file gives null and not an exception from ReadAllBytes.
            if (!File.Exists(fullPath))
            {
                return null;
            }
            return File.ReadAllBytes(fullPath);
        }
    }
}
