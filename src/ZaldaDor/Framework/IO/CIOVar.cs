using System.IO;
using UnityEngine;

namespace ZaldaDor.Framework.IO
{
    /// <summary>
    /// The user root: the writable folder that every relative path of the IO classes is under.
    /// </summary>
    public class CIOVar
    {
        public static string GetUserRootPath()
        {
            return Application.persistentDataPath;
        }

        /// <summary>
        /// Deletes a folder under the user root with everything in it; a missing folder is left
        /// as it is.
        /// </summary>
        public static void RemoveDirectory(string relativePath)
        {
            string path = GetUserRootPath() + "/" + relativePath;
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }
}
