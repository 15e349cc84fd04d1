/*
 * Lets the player pick a distribution channel before the game starts. Start reads the last chosen
 * channel id from LocalChannel.txt and, once per process (the static s_inited), downloads a
 * channel list to a temp file. Update waits for that download, then parses the XML into the static
 * channel list or falls back to choosing no channel. OnGUI draws one button per channel, plus a
 * DeleteAll button that wipes cached resources. Picking a channel saves its id, points CUIResWWW
 * at the channel's hot-update URLs and enables UIGameStarter; OnLoadedEnd later copies the
 * channel's resource-server settings into a network config object found by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;
using ZaldaDor.Net;
using ZaldaDor.Framework.Web;
using ZaldaDor.Framework.IO;

#region CDebugInv
public class CDebugInv : MonoBehaviour
{
    #region stChannelVal
    private class stChannelVal
    {
        public string m_id;
        public string m_name;
        public string m_hot_version;
        public string m_hot_res;
        public string m_hot_code;
        public string m_resServer;
        public string m_resServerVersionCfg;
    }
    #endregion

    /// <summary>
    /// Set by ChooseChannel; once true, OnGUI draws nothing more for this instance.
    /// </summary>
    private bool m_bChooseChannel = false;
    private BelterioWebHelp m_webHelp = null;

    /// <summary>
    /// These are static, so a later instance skips the download and shows the list already held in
    /// memory.
    /// </summary>
    static private bool s_inited = false;
    static private List<stChannelVal> s_listChannel = new List<stChannelVal>();
    static private string s_strLastChannel = string.Empty;

    void Start()
    {
        LoadChannelFlag();

        if (!s_inited)
        {
            //先删除临时下载文件
            string strVerTempPath = CIOVar.GetUserRootPath() + "/tempChannelCfg.bytes";
            // Removes any copy left by an earlier run before the download writes the same path
            // that Update reads.
            if (File.Exists(strVerTempPath))
            {
                File.Delete(strVerTempPath);
            }

            //下载配置文件
            m_webHelp = new BelterioWebHelp();
            // The URL is looked up under the config key channelCfg; the result lands in the temp
            // file read by Update.
            m_webHelp.Download(ZaldaDor.Framework.Plugin.CPluginConfig.getInstance().GetConfigString("channelCfg", "ftp://192.168.1.200/VERSION_CN/android/cfg_channel.html"), strVerTempPath);
        }
    }
    void Update()
    {
        // Nothing happens until a download exists and its progress has reached 100.
        if (null == m_webHelp || 100 != m_webHelp.progress)
        {
            return;
        }

        // A failed download drops the helper and goes on with no channel, so the game still
        // starts.
        if (!m_webHelp.Successed)
        {
            m_webHelp = null;
            ChooseChannel(null);
            return;
        }

        byte[] bytes = CReadVar.ReadFileFullPath(CIOVar.GetUserRootPath() + "/tempChannelCfg.bytes");
        // A missing or empty file counts as no config and is treated like a failed download.
        string strVal = (null != bytes && 0 < bytes.Length) ? Encoding.UTF8.GetString(bytes, 0, bytes.Length) : string.Empty;
        if (string.IsNullOrEmpty(strVal))
        {
            ChooseChannel(null);
        }
        else
        {
            ParseChannelCfg(strVal);
        }
    }
    /// <summary>
    /// Finds the list entry whose id equals the saved id and, if there is one, adds its
    /// resource-server values through reflection. Each break leaves at the first missing type,
    /// instance, field or method, so nothing is added in that case.
    /// </summary>
    public void OnLoadedEnd()
    {
        for (int i = 0; i < s_listChannel.Count; i++)
        {
            stChannelVal val = s_listChannel[i];
            if (s_strLastChannel.CompareTo(val.m_id) == 0)
            {
                System.Type typeNetServer = ZaldaDor.Framework.CModuleManager.GetInstance().GetScriptType("ZaldaDor.Net.CNetServerConfig");
                if (null == typeNetServer)
                {
                    break;
                }

                object ret = ZaldaDor.Framework.CModuleManager.GetInstance().CallStaticFun("ZaldaDor.Net.CNetServerConfig", "GetInstance");
                if (null == ret)
                {
                    break;
                }

                // Reads the public instance field m_prop of the object returned by GetInstance.
                object objProperty = typeNetServer.GetField("m_prop", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).GetValue(ret);
                if (null == objProperty)
                {
                    break;
                }

                System.Type typeProperty = ZaldaDor.Framework.CModuleManager.GetInstance().GetScriptType("ZaldaDor.CDataProperty");
                if (null == typeProperty)
                {
                    break;
                }
                // Looks for the Add overload taking two strings.
                System.Reflection.MethodInfo callFunc = typeProperty.GetMethod("Add", new System.Type[] { typeof(string), typeof(string) });
                if (null == callFunc)
                {
                    break;
                }

                // Only attributes that are present are added, under the keys resServerVersionCfg
                // and resServerAndroid.
                if (!string.IsNullOrEmpty(val.m_resServerVersionCfg))
                {
                    callFunc.Invoke(objProperty, new object[] { "resServerVersionCfg", val.m_resServerVersionCfg });
                }
                if (!string.IsNullOrEmpty(val.m_resServer))
                {
                    callFunc.Invoke(objProperty, new object[] { "resServerAndroid", val.m_resServer });
                }

                break;
            }
        }
    }
    void OnGUI()
    {
        if (m_bChooseChannel)
        {
            return;
        }

        // Scale is never below 1, so small screens keep the 960x640 layout size. At 1920x1080,
        // xscale is 2 and yscale is 1.6875, giving a font size of 24.
        float xscale = Mathf.Max(1.0f, (Screen.width / 960.0f));
        float yscale = Mathf.Max(1.0f, (Screen.height / 640.0f));
        GUI.skin.button.fontSize = Mathf.RoundToInt(Mathf.Max(xscale, yscale) * 12);

        Color color = GUI.backgroundColor;
        GUI.backgroundColor = Color.red;
        // The button sits 20 scaled units from the right edge and 2 from the bottom; at 960x640
        // its rect is (740, 580, 200, 58).
        if (GUI.Button(new Rect(Screen.width - xscale * 220, Screen.height - yscale * 60, xscale * 200, yscale * 58), "DeleteAll"))
        {
            ClearAllCache();
        }
        GUI.backgroundColor = color;

        // DeleteAll is still usable while the list loads.
        if (!s_inited)
        {
            GUI.Label(new Rect(0 * yscale, 0 * yscale, 180 * yscale, 48 * yscale), "Loading...");
            return;
        }

        int lastIndex = -1;
        float x = 0;
        float y = 0;
        stChannelVal val = null;
        // Every channel except the last chosen one is stacked in a left column, 60 scaled units
        // apart; with three channels where the second was chosen last, buttons sit at y 0 and 60
        // times yscale.
        for (int i = 0; i < s_listChannel.Count; i++)
        {
            val = s_listChannel[i];
            if (s_strLastChannel.CompareTo(val.m_id) == 0)
            {
                lastIndex = i;
                continue;
            }
            if (GUI.Button(new Rect(x, y, xscale * 180, yscale * 48), val.m_name))
            {
                ChooseChannel(val);
            }
            y += 60 * yscale;
        }

        if (0 <= lastIndex)
        {
            val = s_listChannel[lastIndex];
            GUI.backgroundColor = Color.green;
            // The last chosen channel is drawn in green and centred; at 960x640 its rect is (380,
            // 290, 200, 60).
            if (GUI.Button(new Rect(0.5f * Screen.width - 100 * xscale, 0.5f * Screen.height - 30 * yscale, xscale * 200, yscale * 60), val.m_name))
            {
                ChooseChannel(val);
            }
        }
        GUI.backgroundColor = color;
    }

    /// <summary>
    /// Marks the list as loaded first, so the GUI leaves its Loading state even if parsing fails,
    /// and clears the list so a second parse does not add duplicates.
    /// </summary>
    private void ParseChannelCfg(string cfgVal)
    {
        s_inited = true;
        s_listChannel.Clear();

        try
        {
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(cfgVal);

            // The first child of the document is taken as the channel container, so the config has
            // to begin directly with that element.
            XmlNode rootNode = xmlDocument != null ? xmlDocument.FirstChild : null;
            XmlNodeList childList = rootNode != null ? rootNode.ChildNodes : null;
            if (null == childList || 0 == childList.Count)
            {
                ChooseChannel(null);
                return;
            }

            for (int i = 0; i < childList.Count; ++i)
            {
                // A child that is not an element, such as a comment, makes this cast throw; the
                // catch then chooses no channel and keeps whatever entries were already added.
                XmlElement element = (XmlElement)childList.Item(i);

                stChannelVal val = new stChannelVal();
                // GetAttribute returns an empty string for a missing attribute, which the
                // IsNullOrEmpty checks elsewhere treat as not set.
                val.m_id = element.GetAttribute("id");
                val.m_name = element.GetAttribute("name");
                val.m_hot_version = element.GetAttribute("hot_version");
                val.m_hot_res = element.GetAttribute("hot_res");
                val.m_hot_code = element.GetAttribute("hot_code");
                val.m_resServer = element.GetAttribute("resServer");
                val.m_resServerVersionCfg = element.GetAttribute("resServerVersionCfg");

                s_listChannel.Add(val);
            }
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);
            ChooseChannel(null);
        }
    }
    /// <summary>
    /// Deletes both cached resource folders with their contents, the StreamingEnd.txt and
    /// LocalChannel.txt markers and every top-level uiResAll_full.* and uiResAll.* file. Because
    /// the saved id is also forgotten, the green button for the last channel disappears.
    /// </summary>
    private void ClearAllCache()
    {
        string filePath = CIOVar.GetUserRootPath() + "/fitfunres";
        if (Directory.Exists(filePath))
        {
            Directory.Delete(filePath, true);
        }

        filePath = CIOVar.GetUserRootPath() + "/fitfundata";
        if (Directory.Exists(filePath))
        {
            Directory.Delete(filePath, true);
        }

        filePath = CIOVar.GetUserRootPath() + "/" + "StreamingEnd.txt";
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }

        filePath = CIOVar.GetUserRootPath() + "/" + "LocalChannel.txt";
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }

        s_strLastChannel = string.Empty;

        string[] strArray = Directory.GetFiles(CIOVar.GetUserRootPath(), "uiResAll_full.*", SearchOption.TopDirectoryOnly);
        if (null != strArray)
        {
            for (int i = 0; i < strArray.Length; i++)
            {
                File.Delete(strArray[i]);
            }
        }

        strArray = Directory.GetFiles(CIOVar.GetUserRootPath(), "uiResAll.*", SearchOption.TopDirectoryOnly);
        if (null != strArray)
        {
            for (int i = 0; i < strArray.Length; i++)
            {
                File.Delete(strArray[i]);
            }
        }
    }
    /// <summary>
    /// Ends channel selection: hides the GUI and hands control to UIGameStarter. A null argument
    /// forgets the last id in memory only; LocalChannel.txt stays on disk.
    /// </summary>
    private void ChooseChannel(stChannelVal channelVal)
    {
        s_inited = true;
        m_bChooseChannel = true;
        if (null != channelVal)
        {
            // Switching to another channel clears cached resources. This has to run before
            // SaveChannelFlag, because ClearAllCache deletes LocalChannel.txt and empties the
            // saved id.
            if (s_strLastChannel.CompareTo(channelVal.m_id) != 0)
            {
                ClearAllCache();
            }

            SaveChannelFlag(channelVal.m_id);

            CUIResWWW gameResWeb = CUIResWWW.GetInstance();

            if (!string.IsNullOrEmpty(channelVal.m_hot_version))
            {
                // Each URL is replaced only when the channel gives one, so absent attributes keep
                // the current URLs.
                gameResWeb.m_urlVersionDownLoad.Parse(channelVal.m_hot_version);
            }
            if (!string.IsNullOrEmpty(channelVal.m_hot_res))
            {
                gameResWeb.m_urlResDownload.Parse(channelVal.m_hot_res);
            }

            if (!string.IsNullOrEmpty(channelVal.m_hot_code))
            {
                gameResWeb.m_urlCodeDownLoad.Parse(channelVal.m_hot_code);
            }
        }
        else
        {
            s_strLastChannel = string.Empty;
        }

        // The starter sits on the same GameObject and is enabled whether or not a channel was
        // picked.
        UIGameStarter uigameStarter = GetComponent<UIGameStarter>();
        if (null != uigameStarter)
        {
            uigameStarter.enabled = true;
        }
    }
    private void LoadChannelFlag()
    {
        // The saved id is written and read back as UTF-8.
        byte[] bytes = CReadVar.ReadFile("LocalChannel.txt");
        s_strLastChannel = (null != bytes && 0 < bytes.Length) ? Encoding.UTF8.GetString(bytes, 0, bytes.Length) : string.Empty;
    }
    private void SaveChannelFlag(string strChannelName)
    {
        // The id is kept in memory even when empty, but only a non-empty id is written to disk.
        s_strLastChannel = strChannelName;
        if (!string.IsNullOrEmpty(strChannelName))
        {
            string filePath = CIOVar.GetUserRootPath() + "/" + "LocalChannel.txt";
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            byte[] buf = System.Text.Encoding.UTF8.GetBytes(strChannelName);

            // The old file is already deleted and FileMode.Create truncates anyway, so the file
            // holds only this id.
            FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Write);
            file.Write(buf, 0, buf.Length);
            file.Flush();
            file.Close();
            file = null;
        }
    }
}
#endregion
