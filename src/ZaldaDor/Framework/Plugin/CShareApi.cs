/*
 * Shares a screenshot with text through an Android Java share class in two steps. ScreenShotShare
 * hides an optional object, deletes any old capture, requests a new one and raises a pending flag.
 * OnUpdate then polls for the file under persistentDataPath; once the file appears, it clears the
 * flag, shows the object again and passes the path and text to Java.
 */
using System.IO;
using UnityEngine;

namespace ZaldaDor.Framework.Plugin
{
	public class CShareApi : ILogicBase
	{
		bool b_task = false;
		GameObject m_obj = null;
		string m_strText = null;
		
		AndroidJavaClass m_ShareSDK = null;
		CShareApi()
		{
			m_ShareSDK = new AndroidJavaClass("cn.sharesdk.onekeyshare.ShareMgr");  
			if (m_ShareSDK == null) 
			{
				Debug.Log("can't create instance of cn.sharesdk.onekeyshare.ShareMgr");
			}
		}
		
		static CShareApi s_instance = null;
		public static CShareApi GetInstance() 
		{
			if(s_instance == null)
			{
				s_instance = new CShareApi();
				// The instance is registered under the root only when first created, so later
				// calls don't add it again.
				DMGameInterface.AddRootChild(s_instance);
			}
			return s_instance;
		}
		
		protected override void OnUpdate()
		{
			if(b_task)
			{
				string s = Application.persistentDataPath + "/screencapture.png";
				if(System.IO.File.Exists(s))
				{
					// Clearing the flag first makes each capture shared only once.
					b_task = false;
					if(m_obj != null)
					{
						m_obj.SetActive(true);
						m_obj = null;
					}
					
					//上传到分享sdk
					if(m_ShareSDK != null) 
					{
						m_ShareSDK.CallStatic("ScreenShotShare", s, m_strText);
					}
				}
			}
		}

		public void ScreenShotShare(GameObject obj,string text)
		{
			//截图
			// An object hidden for a capture that is still pending is shown again.
			if(m_obj != null)
			{
				m_obj.SetActive(true);
			}
			m_obj = obj;
			b_task = true;
			if(m_obj !=  null)
			{
				m_obj.SetActive(false);
			}
			m_strText = text;
			//处理旧文件
			string path = Application.persistentDataPath + "/screencapture.png";
			// Deleting before capturing keeps OnUpdate from sharing a file left by an earlier
			// capture.
			if(System.IO.File.Exists(path))
			{
                System.IO.File.Delete(path);
			}
			Application.CaptureScreenshot("screencapture.png");
		}
	}
}
