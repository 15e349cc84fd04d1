/*
 * Forwards audio recording and playback to static methods of an Android Java recorder class held
 * by a lazily created shared instance. Each call returns false or -1 instead of calling Java when
 * the handle is null.
 */
using UnityEngine;

namespace ZaldaDor.Framework.Plugin
{
    public class CRecorder
    {
        AndroidJavaClass m_recorder = null;
        CRecorder()
        {
			this.m_recorder = new AndroidJavaClass("com.plugin.recorder.Recorder");
        }

        static CRecorder s_instance = null;
        public static CRecorder GetInstance()
        {
            if (s_instance == null)
            {
                s_instance = new CRecorder();
            }
            return s_instance;
        }

        public bool StartRecord(string fileFullPath)
        {
            if(this.m_recorder != null)
            {
                return this.m_recorder.CallStatic<bool>("StartRecord", fileFullPath);
            }
            return false;
        }

        public float StopRecord()
        {
			if(this.m_recorder != null)
			{
				// Java's float is returned unchanged, and -1 comes only from the missing-handle
				// branch.
				return this.m_recorder.CallStatic<float>("StopRecord");
			}
			return -1.0f;
        }

        public bool PlayRecAudio(string fileFullPath, string listenerName, string completedCallback)
        {
			if(this.m_recorder != null)
			{
				// The path and both name strings go to Java exactly as given.
				return this.m_recorder.CallStatic<bool>("PlayRecAudio", fileFullPath, listenerName, completedCallback);
			}
			return false;
        }
		
		public void StopRecAudio()
		{
			if(this.m_recorder != null)
			{
				this.m_recorder.CallStatic("StopRecAudio");
			}
		}
    }
}
