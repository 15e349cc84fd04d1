// Stand-in of the Java class com.plugin.recorder.Recorder (the voice recorder plug-in): a recording is timed
// and written as a WAV of silence of that length; playback lasts the file's length and then sends the
// completion message to the listener object on the main thread.
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

namespace com.plugin.recorder
{
    public class Recorder
    {
        const int c_sampleRate = 8000;
        const int c_bytesPerSample = 2;
        const int c_headerSize = 44;

        static object s_lock = new object();
        static string s_recordPath = null;
        static Stopwatch s_recordWatch = new Stopwatch();
        static System.Threading.Timer s_playTimer = null;
        // Raised by each play and stop, so a timer that fires late for an earlier play sends nothing.
        static int s_playId = 0;

        /// <summary>
        /// Begins a recording into fileFullPath; false while one is already running.
        /// </summary>
        public static bool StartRecord(string fileFullPath)
        {
            if (s_recordPath != null)
            {
                return false;
            }
            s_recordPath = fileFullPath;
            s_recordWatch.Restart();
            return true;
        }

        /// <summary>
        /// Ends the recording, writes its file and returns its length in seconds; 0 when none was
        /// running.
        /// </summary>
        public static float StopRecord()
        {
            if (s_recordPath == null)
            {
                return 0f;
            }
            s_recordWatch.Stop();
            float seconds = (float)s_recordWatch.Elapsed.TotalSeconds;
            _WriteSilentWav(s_recordPath, seconds);
            s_recordPath = null;
            return seconds;
        }

        /// <summary>
        /// Plays fileFullPath; when it ends, completedCallback is sent to the object named listenerName
        /// with the path. False when the file is missing or is no WAV.
        /// </summary>
        public static bool PlayRecAudio(string fileFullPath, string listenerName, string completedCallback)
        {
            if (!File.Exists(fileFullPath))
            {
                return false;
            }
            byte[] bytes = File.ReadAllBytes(fileFullPath);
            if (bytes.Length < c_headerSize)
            {
                return false;
            }
            int byteRate = System.BitConverter.ToInt32(bytes, 28);
            double seconds = (double)(bytes.Length - c_headerSize) / byteRate;

            lock (s_lock)
            {
                _StopPlay();
                int playId = s_playId;
                s_playTimer = new System.Threading.Timer(delegate(object state)
                {
                    lock (s_lock)
                    {
                        if (playId != s_playId)
                        {
                            return;
                        }
                        _StopPlay();
                    }
                    Host.RunOnMainThread(delegate()
                    {
                        GameObject listener = GameObject.Find(listenerName);
                        if (listener != null)
                        {
                            listener.SendMessage(completedCallback, fileFullPath);
                        }
                    });
                }, null, (long)(seconds * 1000.0), Timeout.Infinite);
            }
            return true;
        }

        /// <summary>
        /// Stops the playback; no completion message is sent.
        /// </summary>
        public static void StopRecAudio()
        {
            lock (s_lock)
            {
                _StopPlay();
            }
        }

        static void _StopPlay()
        {
            s_playId++;
            if (s_playTimer != null)
            {
                s_playTimer.Dispose();
                s_playTimer = null;
            }
        }

        // 16-bit mono PCM, all samples zero.
        static void _WriteSilentWav(string path, float seconds)
        {
            int dataSize = (int)(seconds * c_sampleRate) * c_bytesPerSample;
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(c_headerSize - 8 + dataSize);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVE"));
                writer.Write(System.Text.Encoding.ASCII.GetBytes("fmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(c_sampleRate);
                writer.Write(c_sampleRate * c_bytesPerSample);
                writer.Write((short)c_bytesPerSample);
                writer.Write((short)(8 * c_bytesPerSample));
                writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
                writer.Write(dataSize);
                writer.Write(new byte[dataSize]);
            }
        }
    }
}
