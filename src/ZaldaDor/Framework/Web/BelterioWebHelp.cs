/*
 * Downloads a URL to a local file on a background thread while the caller polls the public fields.
 * Download resets the fields and starts OnDownload, which learns the length, streams the body
 * through CopyToFile in 64 KB chunks and records the result. FTP URLs go through FtpWebRequest,
 * with a separate size request; all others go through one shared HttpClient. The caller should
 * wait for progress to reach 100 and only then read Successed. A second Download on the same
 * instance resets fields that an unfinished worker still writes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using UnityEngine;

namespace ZaldaDor.Framework.Web
{
    /// <summary>
    /// Downloads one file (http, https or ftp) on a worker thread. progress runs 0..99 while the
    /// data comes in and is set to 100 when the download has ended, whether or not it
    /// succeeded; Successed is set before that.
    /// </summary>
    public class BelterioWebHelp
    {
        /// <summary>
        /// Shared by GetLength and by the downloads of every instance.
        /// </summary>
        static readonly HttpClient s_client = new HttpClient();

        /// <summary>
        /// Volatile, so the polling thread sees what the worker writes.
        /// </summary>
        public volatile int progress;
        public volatile bool Successed;
        /// <summary>
        /// Total length of the file being downloaded, 0 while it is not known.
        /// </summary>
        public long curTaskLen;

        public BelterioWebHelp()
        {
            progress = 0;
            Successed = false;
            curTaskLen = 0;
        }

        public void Download(string url, string localPath)
        {
            // Reset before the thread starts, so a caller polling right away sees 0 and false and
            // not the previous run's 100.
            progress = 0;
            Successed = false;
            curTaskLen = 0;

            Thread worker = new Thread(() => OnDownload(url, localPath));
            // A background thread does not keep the process alive.
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// The size of the file at url, 0 when it cannot be had.
        /// </summary>
        public static long GetLength(string url)
        {
            try
            {
                // FTP asks for the file size directly; a negative ContentLength is clamped to 0.
                if (IsFtp(url))
                {
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
                    request.Method = WebRequestMethods.Ftp.GetFileSize;
                    using (WebResponse response = request.GetResponse())
                    {
                        return Math.Max(response.ContentLength, 0);
                    }
                }

                // A HEAD request reads only the headers; a failed status or a missing
                // Content-Length gives 0.
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Head, url))
                using (HttpResponseMessage response = s_client.Send(request))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return 0;
                    }
                    long? len = response.Content.Headers.ContentLength;
                    return len.HasValue ? len.Value : 0;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[BelterioWebHelp] GetLength " + url + " : " + e.Message);
                return 0;
            }
        }

        static bool IsFtp(string url)
        {
            return url.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase);
        }

        void OnDownload(string url, string localPath)
        {
            // Set only once the response stream is open, so a failure before that leaves any
            // existing file at localPath alone.
            bool bFileOpened = false;
            try
            {
                string dir = Path.GetDirectoryName(localPath);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                if (IsFtp(url))
                {
                    // A separate size request; when it gives 0, progress stays at 0 until the
                    // final 100.
                    curTaskLen = GetLength(url);
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
                    request.Method = WebRequestMethods.Ftp.DownloadFile;
                    using (WebResponse response = request.GetResponse())
                    using (Stream src = response.GetResponseStream())
                    {
                        bFileOpened = true;
                        CopyToFile(src, localPath);
                    }
                }
                else
                {
                    using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url))
                    using (HttpResponseMessage response = s_client.Send(request, HttpCompletionOption.ResponseHeadersRead))
                    {
                        // A failed status throws here, before the file is touched.
                        response.EnsureSuccessStatusCode();
                        long? len = response.Content.Headers.ContentLength;
                        curTaskLen = len.HasValue ? len.Value : 0;
                        using (Stream src = response.Content.ReadAsStream())
                        {
                            bFileOpened = true;
                            CopyToFile(src, localPath);
                        }
                    }
                }

                // Set before progress becomes 100, so a caller that waits for 100 reads the
                // result.
                Successed = true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("[BelterioWebHelp] Download " + url + " : " + e.Message);
                Successed = false;
                try
                {
                    // Removes the partial file; a failure to delete is ignored.
                    if (bFileOpened && File.Exists(localPath))
                    {
                        File.Delete(localPath);
                    }
                }
                catch (Exception)
                {
                }
            }

            progress = 100;
        }

        void CopyToFile(Stream src, string localPath)
        {
            byte[] buffer = new byte[64 * 1024];
            long done = 0;
            // FileMode.Create truncates a file that is already there.
            using (FileStream dest = new FileStream(localPath, FileMode.Create, FileAccess.Write))
            {
                int read;
                while ((read = src.Read(buffer, 0, buffer.Length)) > 0)
                {
                    dest.Write(buffer, 0, read);
                    done += read;
                    // With curTaskLen 1,000,000, 655,360 bytes read give 65; an unknown length
                    // leaves progress at 0.
                    if (0 < curTaskLen)
                    {
                        // 100 is kept for the end, so a full read still shows 99 until then.
                        progress = (int)Math.Min(done * 100 / curTaskLen, 99);
                    }
                }
            }
        }
    }
}
