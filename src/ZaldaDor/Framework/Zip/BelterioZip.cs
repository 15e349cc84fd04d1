using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using UnityEngine;

namespace ZaldaDor.Framework.Zip
{
    /// <summary>
    /// Unpacks a zip file on a worker thread. progress counts the entries done (0..99) and is set
    /// to 100 when the unpacking has ended, whether or not it succeeded.
    /// </summary>
    public class BelterioZip
    {
        public volatile int progress;

        public BelterioZip()
        {
            progress = 0;
        }

        /// <summary>
        /// Entries go below destDir by their path in the zip; an existing file is replaced only
        /// when bOverwrite is set.
        /// </summary>
        public void UnZipFile(string zipPath, string destDir, bool bOverwrite)
        {
            progress = 0;

            Thread worker = new Thread(() => OnUnZip(zipPath, destDir, bOverwrite));
            worker.IsBackground = true;
            worker.Start();
        }

        void OnUnZip(string zipPath, string destDir, bool bOverwrite)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    int count = archive.Entries.Count;
                    for (int i = 0; i < count; ++i)
                    {
                        ZipArchiveEntry entry = archive.Entries[i];
                        string destPath = Path.Combine(destDir, entry.FullName);
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            // A folder entry.
                            Directory.CreateDirectory(destPath);
                        }
                        else
                        {
                            string dir = Path.GetDirectoryName(destPath);
                            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }
                            if (bOverwrite || !File.Exists(destPath))
                            {
                                entry.ExtractToFile(destPath, bOverwrite);
                            }
                        }

                        progress = Math.Min((i + 1) * 100 / count, 99);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[BelterioZip] UnZipFile " + zipPath + " : " + e.Message);
            }

            progress = 100;
        }
    }
}
