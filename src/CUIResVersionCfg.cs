/*
 * Keeps the local code version, local resource version and a download target with its step in one
 * lazily created instance, persisted as a root/state XML element in localVer.bytes under the
 * resource path. Construction runs OnInit, which first compares the plugin's stream version with
 * belterio.ver. On a mismatch it deletes the cached UI resources, records the stream version and
 * returns without reading the XML; otherwise it loads the saved attributes. Each property setter
 * and SetDownState rewrites the whole file through Save, and load or save errors are swallowed,
 * leaving the defaults or current values.
 */
#region 命名空间

using System;
using ZaldaDor.Framework;
using ZaldaDor.Framework.Plugin;
using ZaldaDor.Framework.IO;
using System.Xml;
using System.Text;
using System.IO;

#endregion

/// <summary>
/// 版本状态
/// </summary>
public class CUIResVersionCfg
{
    #region 成员

    /// <summary>
    /// Null until loaded; Save leaves out the localCode attribute while this is null or empty.
    /// </summary>
    private string m_localCodeVer;
    /// <summary>
    /// Save writes localRes only when this is positive, so 0 or a negative value reads back as 0 on
    /// the next launch.
    /// </summary>
    private int m_localResVer;

    private int m_downStep;//0:未下载，1：开始下载，2：下载结束
    /// <summary>
    /// Also gates persisting the step: Save writes downStep only next to a non-empty downVersion,
    /// so a step set with a null version is lost on reload.
    /// </summary>
    private string m_downVersion;
    #endregion
   

    #region 构造

    private CUIResVersionCfg()
    {
        OnInit();
    }

    /// <summary>
    /// The first call constructs the instance, which runs OnInit and reads disk; later calls return
    /// that same object.
    /// </summary>
    public static CUIResVersionCfg GetInstance()
    {
        if (s_instance != null)
        {
            return s_instance;
        }
        s_instance = new CUIResVersionCfg();
        return s_instance;
    }
    #endregion


    #region 属性

    /// <summary>
    /// 本地代码版本号
    /// </summary>
    public string LocalCodeVersion
    {
        get
        {
            return m_localCodeVer;
        }
        set
        {
            m_localCodeVer = value;
            // Every assignment rewrites the file, even when the value is unchanged.
            Save();
        }
    }

    /// <summary>
    /// 本地资源版本号
    /// </summary>
    public int LocalResVersion
    {
        get
        {
            return m_localResVer;
        }

        set
        {
            m_localResVer = value;
            Save();
        }
    }


    /// <summary>
    ///下载中产生或的新版本的名称（目标版本号）
    /// </summary>
    public string DownVersion
    {
        get
        {
            return m_downVersion;
        }
    }

    /// <summary>
    /// 下载状态：0:未下载，1：既将下载或下载中，2：下载结束
    /// </summary>
    public int DownStep
    {
        get
        {
            return m_downStep;
        }
    }

    /// <summary>
    /// 置下载状态
    /// </summary>
    /// <param name="strDownVersion">目标下载版本号</param>
    /// <param name="nDownStep">状态0，1，2</param>
    public void SetDownState(string strDownVersion, int nDownStep)
    {
        // nDownStep is not range-checked; any int is stored and saved.
        m_downVersion = strDownVersion;
        m_downStep = nDownStep;
        Save();

    }
    #endregion


    #region 方法

    /// <summary>
    /// 初始化
    /// </summary>
    private void OnInit()
    {
        m_downStep = 0;
        m_downVersion = null;
        m_localCodeVer = null;
        m_localResVer = 0;

        // A non-numeric or empty result parses to 0, which skips the reset branch and goes
        // straight to the saved XML.
        string strStreamVer = CBelterioApiPlugin.GetInstance().BelterioGetAny("BelterioGetStreamVersion", "0");
        int nStreamVer = ToInt32(strStreamVer, 0);

        if (0 < nStreamVer)
        {
            //判断版本要不要更新
            int nLocalVer = 0;
			byte[] cont = CReadVar.ReadFile("belterio.ver");
            // A missing or empty belterio.ver counts as 0, so any positive stream version forces a
            // reset.
            if (null != cont && cont.Length > 0)
            {
                // The file text is parsed as a decimal number; for example, a stored 12 against a
                // stream version of 13 triggers the reset.
                string strLocalVer = Encoding.UTF8.GetString(cont);
                nLocalVer = ToInt32(strLocalVer, 0);
            }

            if (nStreamVer != nLocalVer)
            {
                // The early return skips localVer.bytes, so the code version and download state
                // stay at their defaults, and the Save run by the setter below writes a file
                // holding only localRes.
                CIOVar.RemoveDirectory("fitfunres/UI/");
                LocalResVersion = nStreamVer;
				// Recording the stream version makes the next launch with the same stream version
				// take the normal load path.
				CWriteVar.WriteFile("belterio.ver", nStreamVer.ToString(), true);
                return;
            }
        }
        

        //读本地保存的
        string filename = CModuleManager.GetBelterioResPath() + "/localVer.bytes";
        if (!File.Exists(filename))
        {
            return;
        }

        // Any failure while loading or parsing is ignored; fields assigned before the failure keep
        // their values.
        try
        {
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities.
            xmldoc.XmlResolver = null;
            xmldoc.Load(filename);
            XmlNode xmlRoot = (null == xmldoc) ? null : xmldoc.FirstChild;
            XmlNodeList xmlChildList = (null == xmlRoot) ? null : xmlRoot.ChildNodes;

            if (null == xmlChildList || 0 == xmlChildList.Count)
            {
                return;
            }

            XmlElement xmlStateElement = xmlChildList.Item(0) as XmlElement;
            if (null == xmlStateElement)
            {
                return;
            }

            // GetAttribute returns an empty string for a missing attribute, so this field becomes
            // empty rather than null.
            m_localCodeVer = xmlStateElement.GetAttribute("localCode");            

            string strResVer = xmlStateElement.GetAttribute("localRes");
            if (!string.IsNullOrEmpty(strResVer))
            {
                try
                {
                    // Unparseable text falls back to 0 without stopping the remaining attributes
                    // from loading.
                    m_localResVer = Convert.ToInt32(strResVer);
                }
                catch
                {
                    m_localResVer = 0;
                }
            }

            m_downVersion = xmlStateElement.GetAttribute("downVersion");
            string strDownStep = xmlStateElement.GetAttribute("downStep");
            if (!string.IsNullOrEmpty(strDownStep))
            {
                try
                {
                    m_downStep = Convert.ToInt32(strDownStep);
                }
                catch
                {
                    m_downStep = 0;
                }
            }

            xmlStateElement = null;
            xmlChildList = null;
            xmlRoot = null;
            xmldoc = null;

        }
        catch
        {
        }
        finally
        {
        }
    }

    /// <summary>
    /// The file is deleted and then rebuilt from the current fields; exceptions are swallowed, so
    /// callers never learn whether the write succeeded.
    /// </summary>
    private void Save()
    {
        try
        {
            string filename = CModuleManager.GetBelterioResPath() + "/localVer.bytes";
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            XmlDocument xmldoc = new XmlDocument();
            XmlElement xmlRoot = xmldoc.CreateElement("root");
            xmldoc.AppendChild(xmlRoot);

            XmlElement xmlElement = xmldoc.CreateElement("state");
            xmlRoot.AppendChild(xmlElement);

            if (!string.IsNullOrEmpty(m_localCodeVer))
            {
                xmlElement.SetAttribute("localCode", m_localCodeVer);
            }

            if (0 < m_localResVer)
            {
                xmlElement.SetAttribute("localRes", m_localResVer.ToString());
            }

            if (!string.IsNullOrEmpty(m_downVersion))
            {
                xmlElement.SetAttribute("downVersion", m_downVersion);
                xmlElement.SetAttribute("downStep", m_downStep.ToString());
            }


            xmldoc.Save(filename);
        }
        catch
        {
        }
        finally
        {
        }
    }

	/// <summary>
	/// 字符串转换为Int32
	/// </summary>
	/// <param name="textVal">字符</param>
	/// <param name="defaultVal">转换出现异常时返回该默认值</param>
	/// <returns>Int32</returns>
	private static int ToInt32(string textVal, int defaultVal)
	{
		// Returns defaultVal for null, empty, non-numeric or out-of-range text; for example, "abc"
		// with a default of 0 gives 0.
		if (string.IsNullOrEmpty(textVal))
			return defaultVal;
		int toVal = defaultVal;
		try
		{
			toVal = Convert.ToInt32(textVal);
		}
		catch
		{
			toVal = defaultVal;
		}
		return toVal;
	}
    #endregion


    #region 实例

    /// <summary>
    /// Assigned only by GetInstance.
    /// </summary>
    private static CUIResVersionCfg s_instance = null;
    #endregion
}
