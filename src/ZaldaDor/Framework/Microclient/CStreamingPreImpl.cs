using System;
using System.IO;
using System.Threading;
using UnityEngine;
using ZaldaDor.Framework.IO;

namespace ZaldaDor.Framework.Microclient
{
    /// <summary>
    /// Copies every file of the streaming assets into the user root on a worker thread, once:
    /// StreamingEnd.txt in the user root marks the copy as done and makes later starts skip it.
    /// </summary>
    public class CStreamingPreImpl : MonoBehaviour
    {
        const string c_endFileName = "StreamingEnd.txt";

        volatile bool m_bDone = false;
        volatile int m_nTotal = 0;
        volatile int m_nCopied = 0;

        public void OnInit()
        {
            m_bDone = false;
            m_nTotal = 0;
            m_nCopied = 0;

            string rootPath = CIOVar.GetUserRootPath();
            if (File.Exists(rootPath + "/" + c_endFileName))
            {
                m_bDone = true;
                return;
            }

            string srcPath = Application.streamingAssetsPath;
            Thread worker = new Thread(() => OnCopy(srcPath, rootPath));
            worker.IsBackground = true;
            worker.Start();
        }

        public bool IfDone()
        {
            return m_bDone;
        }

        /// <summary>
        /// The share of files copied, 0..1; 1 once done.
        /// </summary>
        public float GetProgress()
        {
            if (m_bDone)
            {
                return 1.0f;
            }
            int total = m_nTotal;
            return (0 < total) ? (float)m_nCopied / total : 0.0f;
        }

        void OnCopy(string srcPath, string rootPath)
        {
            try
            {
                // A missing streaming folder has nothing to copy.
                if (Directory.Exists(srcPath))
                {
                    string[] files = Directory.GetFiles(srcPath, "*", SearchOption.AllDirectories);
                    m_nTotal = files.Length;
                    for (int i = 0; i < files.Length; ++i)
                    {
                        string destPath = Path.Combine(rootPath, Path.GetRelativePath(srcPath, files[i]));
                        string dir = Path.GetDirectoryName(destPath);
                        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                        File.Copy(files[i], destPath, true);
                        m_nCopied = i + 1;
                    }
                }

                Directory.CreateDirectory(rootPath);
                File.WriteAllText(rootPath + "/" + c_endFileName, m_nCopied.ToString());
            }
            catch (Exception e)
            {
                // No end mark is written, so the next start copies again; this one goes on.
                Debug.LogError("[CStreamingPreImpl] " + e.Message);
            }

            m_bDone = true;
        }
    }
}
