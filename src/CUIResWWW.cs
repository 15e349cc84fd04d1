/*
 * Runs a startup update of a dynamic code file and of UI resource packages. It reads download URLs
 * and feature flags from a bundled XML config, fetches a remote version text of two
 * comma-separated values, and compares them with the versions held by CUIResVersionCfg. The work
 * is a state machine in m_ResWWWState: each OnTick call handles the current state once, polling
 * the single active BelterioWebHelp download or BelterioZip extraction until its progress reaches
 * 100. Each kind of download walks its own CUrlList and moves to the next mirror after a failure.
 * Until StartCheck runs, the state stays None and OnTick does nothing; the text helpers read the
 * same state to build display strings.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using System.Text;
using ZaldaDor.Framework;
using ZaldaDor.Framework.IO;
using ZaldaDor.Framework.Web;
using ZaldaDor.Framework.Plugin;
using ZaldaDor.Framework.Zip;
using System.Xml;

/// <summary>
/// Singleton reached through GetInstance; the private constructor loads the XML config and the
/// display texts, so both are ready before StartCheck is called.
/// </summary>
public class CUIResWWW
{
    #region member val

    /// <summary>
    /// Set only by LoadCfg when a non-empty "code" URL is configured; gates the code download and
    /// the code part of the version comparison.
    /// </summary>
    bool m_bIsEnableCode;
    /// <summary>
    /// Set only by LoadCfg when a non-empty "res" URL is configured; gates every resource download
    /// and unzip step.
    /// </summary>
    bool m_bIsEnableResource;

    /// <summary>
    /// Proxy mirrors from the config's "proxy" element; never used by the update flow itself, only
    /// handed out through PopProxyUrl and IfNextProxyUrl.
    /// </summary>
    CUrlList m_urlProxyURL;
    public CUrlList m_urlVersionDownLoad;
    public CUrlList m_urlCodeDownLoad;
    public CUrlList m_urlResDownload;    

    /// <summary>
    /// Remote versions parsed from the version text; a UI version that fails to parse becomes 0.
    /// </summary>
    string m_remoteCodeVersion;
    int m_remoteUIVersion;

    /// <summary>
    /// Versions already loaded into the running app, compared in OnCodeDone and OnResDone so the
    /// same version is not initialised twice.
    /// </summary>
    string m_lastLoadCodeVer;
    int m_lastLoadUIVer;

    CUIResWWWState m_ResWWWState;
    /// <summary>
    /// The one active download; OnTick polls its progress and Successed, and nulls it before
    /// starting a retry.
    /// </summary>
    BelterioWebHelp m_webHelp;
    /// <summary>
    /// The one active unzip; its progress is read both by OnTick and by GetCurStep.
    /// </summary>
    BelterioZip m_zipIns;
    Dictionary<string, string> m_textMap;
    bool m_bSkipComfirmBox;

    bool m_bUseProxy;
    bool m_bUseWWWType;

    /// <summary>
    /// Speed bookkeeping for GetSizeText: seconds accumulated since the last sample, bytes counted
    /// at that sample, and the resulting bytes per second.
    /// </summary>
    float m_curTime;
    Int64 m_lastDownLoaded;
    int speed;

    #endregion
    private CUIResWWW()
    {
        m_bUseWWWType = false;
        m_bUseProxy = false;
        m_GameStartInstance = null;
        m_urlVersionDownLoad = new CUrlList();
        m_urlCodeDownLoad = new CUrlList();
        m_urlResDownload = new CUrlList();
        m_urlProxyURL = new CUrlList();
		m_bSkipComfirmBox = false;

        // Called before anything reads local versions so the version config object already exists.
        CUIResVersionCfg.GetInstance();

        m_bIsEnableCode = false;
        m_bIsEnableResource = false;

        m_lastLoadCodeVer = string.Empty;
        m_lastLoadUIVer = 0;

        m_remoteCodeVersion = string.Empty;
        m_remoteUIVersion = 0;
        m_webHelp = null;
        m_ResWWWState = CUIResWWWState.CUIResWWWState_None;

        // LoadCfg sets the enable flags and URL lists that StartCheck relies on; LoadText fills
        // m_textMap, which every text lookup and message box uses.
        LoadCfg();
        LoadText();
    }

    #region static manager
    static CUIResWWW s_instance = null;
    public static CUIResWWW GetInstance()
    {
        if (null != s_instance)
        {
            return s_instance;
        }

        s_instance = new CUIResWWW();

        return s_instance;
    }
    #endregion static manager

    public bool IsEnableUIRes()
    {
        // True when at least one of the two update features was enabled by the config.
        return m_bIsEnableCode || m_bIsEnableResource;
    }

    #region get key
    public string GetCurText()
    {
        
        // The text key is the state's numeric value, e.g. ResStart gives "23", so the entries in
        // showtext are keyed by these numbers.
        string key = (int)m_ResWWWState + "";
        string res = string.Empty;
        if (m_textMap.TryGetValue(key, out res))
        {
            if (m_ResWWWState == CUIResWWWState.CUIResWWWState_ResStart)
            {
                // For an incremental download, {0} is the version being fetched (local + 1) and
                // {1} is the remote target. Example: local 3, remote 5 shows version 4 of 5.
                res = string.Format(res, CUIResVersionCfg.GetInstance().LocalResVersion + 1, m_remoteUIVersion);
                // Animated trailing dots: the time modulo 3 lies in [0,3), so its floor is 0 to 2
                // and iStep is 1 to 3. Example: 4.5 s gives 1.5, floor 1, so two dots.
                float timeStep = Time.timeSinceLevelLoad % 3;
                int iStep = Mathf.Clamp(Mathf.FloorToInt(timeStep), 0, 3) + 1;
                for (int i = 0; i < iStep; ++i)
                {
                    res += ".";
                }

                return res;
            }
            else if (m_ResWWWState == CUIResWWWState.CUIResWWWState_ResStart_Full)
            {
                float timeStep = Time.timeSinceLevelLoad % 3;
                int iStep = Mathf.Clamp(Mathf.FloorToInt(timeStep), 0, 3) + 1;
                for (int i = 0; i < iStep; ++i)
                {
                    res += ".";
                }

                return res;
            }

            return res;
        }

        // An unknown state, or one with no text entry, yields an empty string rather than null.
        return string.Empty;
    }

    public string GetKeyValue(string key)
    {
        string res = null;
        if (m_textMap.TryGetValue(key, out res))
        {
            return res;
        }

        return string.Empty;
    }
    #endregion


    public string GetSizeText()
    {
        string key = (int)m_ResWWWState + "";
        // While the full package is being extracted, only the unzip percentage is shown, since no
        // download is active then.
        if (key == ((int)CUIResWWWState.CUIResWWWState_UnZipStart_Full).ToString())
        {
            return CUIResWWW.GetInstance().GetCurStep() + "%";
        }
        if (null == m_webHelp)
        {
            return string.Empty;
        }
        // "twText" is a format string with {0} for the total size of the current task and {1} for
        // the speed.
        string res = GetKeyValue("twText");
        if (string.IsNullOrEmpty(res))
        {
            return string.Empty;
        }
        // Speed is sampled once more than a second of frame time has built up: the bytes gained
        // since the last sample divided by the elapsed seconds.
        m_curTime += Time.deltaTime;
        if (1 < m_curTime)
        {
            // Bytes done are estimated as percent × (length × 0.01, truncated). Example: progress
            // 50 and length 2000 give 50 × 20 = 1000 bytes.
            Int64 curDownload = m_webHelp.progress * (Int64)(m_webHelp.curTaskLen * 0.01);
            Int64 curSpeed = curDownload - m_lastDownLoaded;
            m_lastDownLoaded = curDownload;
            speed = (int)(curSpeed / m_curTime);
            m_curTime = 0;
        }
        Int64 downLoaded = m_webHelp.progress * (Int64)(m_webHelp.curTaskLen * 0.01);
        string speedStr = ToBytesFormat(speed) + "/S";
        // Until some bytes are counted, nothing is shown, so no zero size or speed is displayed.
        if (0 >= downLoaded)
        {
            return string.Empty;
        }
        string lastVerStr = CSystemToolPlugin.GetInstance().GetAppVersion();

        // The app version string is appended after the formatted size and speed.
        return string.Format(res, ToBytesFormat(m_webHelp.curTaskLen), speedStr) + lastVerStr;
    }

    /// <summary>
    /// Integer division truncates, so 1536 gives "1KB" and 1048575 gives "1023KB"; each unit is the
    /// largest one for which the value is at least 1.
    /// </summary>
    public static string ToBytesFormat(int bytes)
    {
        if (1024 > bytes)
        {
            return bytes.ToString() + "B";
        }
        if (1024 * 1024 > bytes)
        {
            return (bytes / 1024).ToString() + "KB";
        }
        if (1024 * 1024 * 1024 > bytes)
        {
            return (bytes / (1024 * 1024)).ToString() + "MB";
        }

        return (bytes / (1024 * 1024 * 1024)).ToString() + "GB";
    }

    /// <summary>
    /// Same thresholds as the int overload, with the limits computed as Int64 so content lengths
    /// larger than an int can be formatted.
    /// </summary>
    public static string ToBytesFormat(Int64 bytes)
    {
        if (1024 > bytes)
        {
            return bytes.ToString() + "B";
        }

        if ((Int64)1024 * 1024 > bytes)
        {
            return (bytes / 1024).ToString() + "KB";
        }
        if ((Int64)1024 * 1024 * 1024 > bytes)
        {
            return (bytes / ((Int64)1024 * 1024)).ToString() + "MB";
        }

        return (bytes / ((Int64)1024 * 1024 * 1024)).ToString() + "GB";
    }

    /// <summary>
    /// Callback for the download prompt; it only sets the state, and the next OnTick acts on it.
    /// </summary>
    void _OnSimpleMsgBoxClkCallBack(bool bConfirmed)
    {
        if (bConfirmed)
        {
            m_ResWWWState = CUIResWWWState.CUIResWWWState_UserConfirmOK;
        }
        else
        {
            m_ResWWWState = CUIResWWWState.CUIResWWWState_UserConfirmCancel;
        }
    }

    /// <summary>
    /// Dismissing the failure box, whatever the button, lets the flow finish with whatever was
    /// installed so far.
    /// </summary>
    void _OnMBClkCallBack_Failed(bool bConfirmed)
    {
        m_ResWWWState = CUIResWWWState.CUIResWWWState_BeforeAllDone;
    }

    public void OnTick()
    {
        // The state is read once, so the assignments made in one branch are acted on by the next
        // call, not by the rest of this one.
        CUIResWWWState curState = GetCheckState();
        if(curState == CUIResWWWState.CUIResWWWState_BeforeAllDone)
        {
            // Moving to End first keeps later ticks from running the finishing steps again;
            // OnCodeDone runs before OnResDone.
            m_ResWWWState = CUIResWWWState.CUIResWWWState_End;
            OnCodeDone();            
            OnResDone();
        }
        if(curState == CUIResWWWState.CUIResWWWState_CheckStart)
        {
            // A download counts as finished once progress reaches 100, whether or not it
            // succeeded.
            if (null != m_webHelp && 100 == m_webHelp.progress)
            {
                // After a failure the next version mirror is tried and the partly written file is
                // removed; when no mirror is left, CheckEnd still runs and finds the file missing
                // or unusable.
                if (!m_webHelp.Successed && m_urlVersionDownLoad.Next())
                {
                    m_webHelp = null;
                    string tmpDyn = CIOVar.GetUserRootPath() + "/tempver.bytes";
                    if (File.Exists(tmpDyn))
                    {
                        File.Delete(tmpDyn);
                    }
                    StartCheckVersion();
                }
                else
                {
                    m_ResWWWState = CUIResWWWState.CUIResWWWState_CheckEnd;
                }
            }
        }
        else if(curState == CUIResWWWState.CUIResWWWState_CheckEnd)
        {
            if(!m_bUseWWWType)
            {
                string tmpDyn = CIOVar.GetUserRootPath() + "/tempver.bytes";
                
                // No version file means the check failed, so updating is skipped and the game
                // continues.
                if (!File.Exists(tmpDyn))
                {
                    m_ResWWWState = CUIResWWWState.CUIResWWWState_BeforeAllDone;
                }
                else
                {
                    byte[] content = CReadVar.ReadFileFullPath(tmpDyn);
                    string strText = (null != content && 0 < content.Length) ? Encoding.UTF8.GetString(content) : string.Empty;
                    // The parser always moves the state out of CheckEnd, so this file is read only
                    // once.
                    _OnCheckVersionResultText(strText);
                }
            }
        }        
        else if(curState == CUIResWWWState.CUIResWWWState_UserConfirmOK)
        {
            m_ResWWWState = CUIResWWWState.CUIResWWWState_CodeStart;
            // StartCheckCode may set CodeDone right away when code updating is off or the local
            // code is already current.
            StartCheckCode(m_remoteCodeVersion);
        }
        else if(curState == CUIResWWWState.CUIResWWWState_UserConfirmCancel)
        {
            m_ResWWWState = CUIResWWWState.CUIResWWWState_BeforeAllDone;
        }
        else if(curState == CUIResWWWState.CUIResWWWState_CodeStart)
        {
            if (null != m_webHelp && 100 == m_webHelp.progress)
            {
                string tmpDyn = CIOVar.GetUserRootPath() + "/tmpDyn.bytes";
                if (!m_webHelp.Successed)
                {
                    // A code download that fails on every mirror is skipped, not fatal; the
                    // resource steps still run.
                    if(m_urlCodeDownLoad.Next())
                    {
                        m_webHelp = null;
                        if (File.Exists(tmpDyn))
                        {
                            File.Delete(tmpDyn);
                        }
                        m_ResWWWState = CUIResWWWState.CUIResWWWState_CodeStart;
                        StartCheckCode(m_remoteCodeVersion);
                    }
                    else
                    {
                        m_ResWWWState = CUIResWWWState.CUIResWWWState_CodeDone;
                    }
                }
                else
                {
                    m_ResWWWState = CUIResWWWState.CUIResWWWState_CodeDone;

                    // The download goes to a temporary file, and only a successful one replaces
                    // belterio_dyn.bytes in the resource path, so a failed download never leaves a
                    // partial code file in place.
                    if (m_webHelp.Successed && File.Exists(tmpDyn))
                    {
                        m_webHelp = null;
                        string resDyn = CModuleManager.GetBelterioResPath() + "/belterio_dyn.bytes";
                        if (File.Exists(resDyn))
                        {
                            File.Delete(resDyn);
                        }

                        File.Move(tmpDyn, resDyn);

                        // The local code version is recorded only after the file move, so
                        // OnCodeDone and later version checks see the new file.
                        CUIResVersionCfg.GetInstance().LocalCodeVersion = m_remoteCodeVersion;
                    }
                }
            }
        }
        else if(curState == CUIResWWWState.CUIResWWWState_CodeDone)
        {
            // A full package is used only when nothing is installed locally and more than one
            // remote version exists. Example: local 0 and remote 4 fetch the full package for 4;
            // local 0 and remote 1 fetch 1.zip incrementally.
            if(0 == CUIResVersionCfg.GetInstance().LocalResVersion && 1 < m_remoteUIVersion)
            {
                m_ResWWWState = CUIResWWWState.CUIResWWWState_ResStart_Full;
                CUIResWWW.GetInstance().StartCheckResFull();
            }
            else
            {
                m_ResWWWState = CUIResWWWState.CUIResWWWState_ResStart;
                CUIResWWW.GetInstance().StartCheckRes(CUIResVersionCfg.GetInstance().LocalResVersion + 1);
            }
        }
        else if(curState == CUIResWWWState.CUIResWWWState_ResStart_Full)
        {
            if (null != m_webHelp && 100 == m_webHelp.progress)
            {
                if (m_webHelp.Successed)
                {
                    m_webHelp = null;
                    m_ResWWWState = CUIResWWWState.CUIResWWWState_ResDone_Full;
                }
                else
                {
                    m_webHelp = null;
                    // Failure on one mirror retries the full package on the next; when none are
                    // left, it falls back to incremental zips starting at local + 1.
                    if (m_urlResDownload.Next())
                    {
                        m_ResWWWState = CUIResWWWState.CUIResWWWState_ResStart_Full;
                        CUIResWWW.GetInstance().StartCheckResFull();
                    }
                    else
                    {
                        Debug.LogError("m_webHelp.download_full.Failed");
                        m_ResWWWState = CUIResWWWState.CUIResWWWState_ResStart;
                        CUIResWWW.GetInstance().StartCheckRes(CUIResVersionCfg.GetInstance().LocalResVersion + 1);
                    }
                }
            }
        }
        else if(curState == CUIResWWWState.CUIResWWWState_ResStart)
        {
            if (null != m_webHelp && 100 == m_webHelp.progress)
            {
                if (m_webHelp.Successed)
                {
                    m_webHelp = null;
                    m_ResWWWState = CUIResWWWState.CUIResWWWState_ResDone;
                }
                else
                {
                    // A failed incremental download tries the same version on the next resource
                    // mirror.
                    if (m_urlResDownload.Next())
                    {
                        // try next
                        m_webHelp = null;

                        m_ResWWWState = CUIResWWWState.CUIResWWWState_ResStart;
                        CUIResWWW.GetInstance().StartCheckRes(CUIResVersionCfg.GetInstance().LocalResVersion + 1);
                    }
                    else
                    {
                        m_webHelp = null;
                        // With every mirror failed the state is set to finish; it stays there if
                        // the message box cannot be located or created.
                        m_ResWWWState = CUIResWWWState.CUIResWWWState_BeforeAllDone;
                        Debug.LogError("m_webHelp.Failed");

                        // The box is looked up under the update page's UI camera and, if absent,
                        // created from the WndMsgBox prefab and attached there.
                        GameObject root = GameObject.Find("updatePg");
                        Transform tRoot = (null != root) ? root.transform.Find("UI Root (2D)/Camera") : null;
                        Transform tTrans = null;
                        if (null != tRoot)
                        {

                            tTrans = tRoot.Find("msgBox");
                            if (null == tTrans)
                            {
                                UnityEngine.Object prefab = Resources.Load("Features/res/WndMsgBox");
                                GameObject instantiateMsgBox = GameObject.Instantiate(prefab) as GameObject;
                                instantiateMsgBox.name = "msgBox";
                                instantiateMsgBox.transform.parent = tRoot;
                                instantiateMsgBox.transform.localScale = Vector3.one;
                                tTrans = instantiateMsgBox.transform;
                            }
                        }

                        if (null != tTrans)
                        {
                            // While the box is open, OnTick has no branch for this state, so the
                            // flow waits until _OnMBClkCallBack_Failed sets BeforeAllDone.
                            m_ResWWWState = CUIResWWWState.CUIResWWWState_WaitConfirmFailed;
                            tTrans.gameObject.SetActive(true);
                            tTrans.GetComponent<UISimpleMsgBox>().ShowMsgBox(m_textMap["failedDownload"], _OnMBClkCallBack_Failed, m_textMap["confirm"]);
                        }
                    }
                }
            }
        }
        else if(curState == CUIResWWWState.CUIResWWWState_ResDone)
        {
            m_ResWWWState = CUIResWWWState.CUIResWWWState_UnZipStart;
            CUIResWWW.GetInstance().StartUnzip();            
        }
        else if(curState == CUIResWWWState.CUIResWWWState_UnZipStart)
        {
            if (null != m_zipIns && 100 == m_zipIns.progress)
            {
                // Zip names use local + 1, so the version is raised only after extraction reaches
                // 100; that keeps StartUnzip and the next download naming the same file.
                int iCurVer = CUIResVersionCfg.GetInstance().LocalResVersion + 1;
                GC.Collect();
                CUIResVersionCfg.GetInstance().LocalResVersion = iCurVer;
                m_ResWWWState = CUIResWWWState.CUIResWWWState_ResStart;
                // This loop continues version by version. Example: local 3 and remote 5 apply
                // 4.zip, then 5.zip, and StartCheckRes(6) ends the loop because 6 exceeds 5.
                CUIResWWW.GetInstance().StartCheckRes(iCurVer + 1);
            }
        }
        else if(curState == CUIResWWWState.CUIResWWWState_ResDone_Full)
        {
            m_ResWWWState = CUIResWWWState.CUIResWWWState_UnZipStart_Full;
            CUIResWWW.GetInstance().StartUnzipFull();
        }
        else if(curState == CUIResWWWState.CUIResWWWState_UnZipStart_Full)
        {
            if(null != m_zipIns && 100 == m_zipIns.progress)
            {
                GC.Collect();
                // One full package brings the local version straight to the remote one, skipping
                // all incremental steps.
                CUIResVersionCfg.GetInstance().LocalResVersion = m_remoteUIVersion;
                m_ResWWWState = CUIResWWWState.CUIResWWWState_BeforeAllDone;
            }
        }
    }

    UIGameStarter m_GameStartInstance;
    /// <summary>
    /// Only used by the WWW-type version path in StartCheckVersion.
    /// </summary>
    public void SetGameStartIns(UIGameStarter instance)
    {
        m_GameStartInstance = instance;
    }

    /// <summary>
    /// The proxy value is "versionUrls,resUrls[,codeUrls]", each part a ';' list for
    /// CUrlList.Parse. With fewer than two parts the configured lists are kept unchanged.
    /// </summary>
    public void StartCheck(string strProxyVal)
    {
        m_bUseProxy = false;
        if(!string.IsNullOrEmpty(strProxyVal))
        {
            string[] urlPair = strProxyVal.Split(',');
            if(2 <= urlPair.Length)
            {
                m_bUseProxy = true;
                string tmpUrls = urlPair[0];
                if (!string.IsNullOrEmpty(tmpUrls))
                {
                    m_urlVersionDownLoad.Parse(tmpUrls);
                }
                tmpUrls = urlPair[1];
                if (!string.IsNullOrEmpty(tmpUrls))
                {
                    // Only the resource and code parts have a trailing CR/LF removed, because the
                    // text can end after either of them.
                    char ch = tmpUrls[tmpUrls.Length - 1];
                    if (ch == '\r' || ch == '\n')
                    {
                        tmpUrls = tmpUrls.TrimEnd('\r', '\n');
                    }
                    m_urlResDownload.Parse(tmpUrls);
                }
                if (3 <= urlPair.Length)
                {
                    tmpUrls = urlPair[2];
                    if (!string.IsNullOrEmpty(tmpUrls))
                    {
                        char ch = tmpUrls[tmpUrls.Length - 1];
                        if (ch == '\r' || ch == '\n')
                        {
                            tmpUrls = tmpUrls.TrimEnd('\r', '\n');
                        }
                        m_urlCodeDownLoad.Parse(tmpUrls);
                    }
                }
            }
        }
        // With both features disabled, the flow goes straight to the finishing step without any
        // network access.
        if(!m_bIsEnableCode && !m_bIsEnableResource)
        {
            m_ResWWWState = CUIResWWWState.CUIResWWWState_BeforeAllDone;
            return;
        }
        StartCheckVersion();
    }

    /// <summary>
    /// Only the mirror positions go back to the first entry; the URL lists themselves are kept.
    /// </summary>
    public void OnResetCfg()
    {
        m_urlProxyURL.Reset();
        m_urlVersionDownLoad.Reset();
        m_urlCodeDownLoad.Reset();
        m_urlResDownload.Reset();
    }

    /// <summary>
    /// Returns the proxy mirror at the current position, or an empty string when the list is empty.
    /// </summary>
    public string PopProxyUrl()
    {
        return m_urlProxyURL.GetUrl();
    }

    /// <summary>
    /// False when already at the last proxy mirror; the position then stays on it.
    /// </summary>
    public bool IfNextProxyUrl()
    {
        return m_urlProxyURL.Next();
    }

    void StartCheckVersion()
    {
        // The state is set before the download starts, so OnTick polls the new request.
        m_ResWWWState = CUIResWWWState.CUIResWWWState_CheckStart;
        m_webHelp = null;
        m_bUseWWWType = false;
        if(m_bUseWWWType)
        {
            m_GameStartInstance.LoadVersionCfg(m_urlVersionDownLoad.GetUrl());
        }
        else
        {
            // Any old tempver.bytes is removed first, so CheckEnd can't read a file left from an
            // earlier run.
            string tmpDyn = CIOVar.GetUserRootPath() + "/tempver.bytes";
            if (File.Exists(tmpDyn))
            {
                File.Delete(tmpDyn);
            }
            m_webHelp = new BelterioWebHelp();
            m_lastDownLoaded = 0;
            m_webHelp.Download(m_urlVersionDownLoad.GetUrl(), tmpDyn);
        }
    }

    /// <summary>
    /// Takes version text fetched outside this class; empty text counts as a failed fetch and moves
    /// to the next mirror, or to CheckEnd when none are left.
    /// </summary>
    public void OnCheckVersionResult(string strFileText)
    {
        if (string.IsNullOrEmpty(strFileText))
        {
            if (m_urlVersionDownLoad.Next())
            {
                StartCheckVersion();
            }
            else
            {
                m_ResWWWState = CUIResWWWState.CUIResWWWState_CheckEnd;
            }
        }
        else
        {
            _OnCheckVersionResultText(strFileText);
        }
    }

    void _OnCheckVersionResultText(string strFileText)
    {        
        // CheckEnd is set first, and every branch below then overwrites it, so the parse never
        // leaves the flow waiting in CheckEnd.
        m_ResWWWState = CUIResWWWState.CUIResWWWState_CheckEnd;
        Debug.Log("Check Version Result =>" + strFileText);

        // check empty
        if(string.IsNullOrEmpty(strFileText) || 1 >= strFileText.Length)
        {
            m_ResWWWState = CUIResWWWState.CUIResWWWState_BeforeAllDone;
        }
        else
        {
            // Every trailing CR and LF is removed so the UI version number parses. Example:
            // "1.0.3,7\r\n" becomes "1.0.3,7", giving code version "1.0.3" and UI version 7.
            while (0 < strFileText.Length)
            {
                char lastCh = strFileText[strFileText.Length - 1];
                if (lastCh == '\r' || lastCh == '\n')
                {
                    strFileText = strFileText.Substring(0, strFileText.Length - 1);
                }
                else
                {
                    break;
                }
            }
            string[] vers = strFileText.Split(',');
            // Anything other than exactly two fields, including extra commas, skips updating.
            if (null == vers || 2 != vers.Length)
            {
                m_ResWWWState = CUIResWWWState.CUIResWWWState_BeforeAllDone;
            }
            else
            {
                string remoteCodeVersion = vers[0];
                int remoteUIVersion;
                try
                {
                    remoteUIVersion = Convert.ToInt32(vers[1]);
                }
                catch
                {
                    remoteUIVersion = 0;
                }

                this.m_remoteCodeVersion = remoteCodeVersion;
                this.m_remoteUIVersion = remoteUIVersion;

                bool bNeedCheckCode = false;
                bool bNeedCheckUI = false;

                if (m_bIsEnableCode)
                {
                    // Code needs fetching when no local version is recorded, the text differs, or
                    // the code file is missing from the resource path.
                    if (string.IsNullOrEmpty(CUIResVersionCfg.GetInstance().LocalCodeVersion) || remoteCodeVersion.CompareTo(CUIResVersionCfg.GetInstance().LocalCodeVersion) != 0 || !File.Exists(CModuleManager.GetBelterioResPath() + "/belterio_dyn.bytes"))
                    {
                        bNeedCheckCode = true;
                    }
                }
                if (m_bIsEnableResource)
                {
                    // Any difference counts, including a remote version below the local one.
                    // Example: local 5 and remote 3 still prompt, but StartCheckRes(6) then finds
                    // 6 > 3 and finishes without downloading.
                    if (CUIResVersionCfg.GetInstance().LocalResVersion != remoteUIVersion)
                    {
                        bNeedCheckUI = true;
                    }
                }
                if (bNeedCheckCode || bNeedCheckUI)
                {
                    m_ResWWWState = CUIResWWWState.CUIResWWWState_WaitUserConfirm;
                    // Without a prompt (skipped by config, or no UI root to show it in) the
                    // download starts as if the user had confirmed.
                    if(m_bSkipComfirmBox)
                    {
                        m_ResWWWState = CUIResWWWState.CUIResWWWState_UserConfirmOK;
                    }else
                    {
                        GameObject root = GameObject.Find("updatePg");
                        Transform tRoot = (null != root) ? root.transform.Find("UI Root (2D)/Camera") : null;
                        if (null == tRoot)
                        {
                            m_ResWWWState = CUIResWWWState.CUIResWWWState_UserConfirmOK;
                        }
                        else
                        {
                            Transform tTrans = tRoot.Find("msgBox");
                            if (null == tTrans)
                            {
                                UnityEngine.Object prefab = Resources.Load("Features/res/WndMsgBox");
                                GameObject instantiateMsgBox = GameObject.Instantiate(prefab) as GameObject;
                                instantiateMsgBox.name = "msgBox";
                                instantiateMsgBox.transform.parent = tRoot;
                                instantiateMsgBox.transform.localScale = Vector3.one;
                                tTrans = instantiateMsgBox.transform;
                            }
                            // Uses the same full-or-incremental test as the CodeDone step, so the
                            // size shown matches the file fetched first. In the incremental case
                            // only the next zip's size is shown, not the total of all versions.
                            if (0 == CUIResVersionCfg.GetInstance().LocalResVersion && 1 < m_remoteUIVersion)
                            {
                                // The full package lives at "<resUrl>full/<remote>_full.zip" on
                                // the current mirror; GetLength is called before the box is shown.
                                Int64 fullZipLength = BelterioWebHelp.GetLength(string.Format("{0}full/{1:D}_full.zip", m_urlResDownload.GetUrl(), m_remoteUIVersion));
                                tTrans.GetComponent<UISimpleMsgBox>().ShowMsgBox(string.Format(m_textMap["tipDownload"], ToBytesFormat(fullZipLength)), _OnSimpleMsgBoxClkCallBack, m_textMap["confirm"]);
                            }
                            else
                            {
                                Int64 localZipLength = BelterioWebHelp.GetLength(m_urlResDownload.GetUrl() + (CUIResVersionCfg.GetInstance().LocalResVersion + 1) + ".zip");
                                tTrans.GetComponent<UISimpleMsgBox>().ShowMsgBox(string.Format(m_textMap["tipDownload"], ToBytesFormat(localZipLength)), _OnSimpleMsgBoxClkCallBack, m_textMap["confirm"]);
                            }
                        }

                    }
                }
                else
                {
                    m_ResWWWState = CUIResWWWState.CUIResWWWState_BeforeAllDone;
                }
            }
        }
    }

    void StartCheckCode(string version)
    {
        // When code updating is off or no remote code version was given, the code step is passed
        // over.
        if (!m_bIsEnableCode || string.IsNullOrEmpty(version))
        {
            m_ResWWWState = CUIResWWWState.CUIResWWWState_CodeDone;
            return;
        }
        // This repeats the version check, so resuming after confirmation skips a download that is
        // already current.
        if (!string.IsNullOrEmpty(CUIResVersionCfg.GetInstance().LocalCodeVersion) && CUIResVersionCfg.GetInstance().LocalCodeVersion.CompareTo(version) == 0 && File.Exists(CModuleManager.GetBelterioResPath() + "/belterio_dyn.bytes"))
        {
            m_ResWWWState = CUIResWWWState.CUIResWWWState_CodeDone;
            return;
        }
        m_ResWWWState = CUIResWWWState.CUIResWWWState_CodeStart;

        string tmpDyn = CIOVar.GetUserRootPath() + "/tmpDyn.bytes";
        if(File.Exists(tmpDyn))
        {
            File.Delete(tmpDyn);
        }        
        m_webHelp = new BelterioWebHelp();
        m_lastDownLoaded = 0;
        // The code file is fetched from "<codeUrl><version>/belterio_dyn.bytes" into tmpDyn.bytes;
        // OnTick moves it into place on success.
        m_webHelp.Download(m_urlCodeDownLoad.GetUrl() + version + "/belterio_dyn.bytes", tmpDyn);
    }

    /// <summary>
    /// Downloads resource version `version` as "&lt;resUrl&gt;&lt;version&gt;.zip" into
    /// "uiResAll.&lt;version&gt;" under the user root. The caller must already have set ResStart,
    /// because this method sets a state only when it stops.
    /// </summary>
    void StartCheckRes(int version)
    {
        if (!m_bIsEnableResource)
        {
            m_ResWWWState = CUIResWWWState.CUIResWWWState_BeforeAllDone;
            return;
        }

        // A version past the remote target ends the incremental loop; this is the normal exit once
        // all zips are applied.
        if (m_remoteUIVersion < version)
        {
            m_ResWWWState = CUIResWWWState.CUIResWWWState_BeforeAllDone;
            Debug.Log("UI Res Update Done");
            return;
        }

        Debug.Log("LOAD UI VERSION:" + version);
        m_webHelp = new BelterioWebHelp();
        m_lastDownLoaded = 0;
        m_webHelp.Download(m_urlResDownload.GetUrl() + version + ".zip", CIOVar.GetUserRootPath() + "/uiResAll." + version.ToString());
    }

    void StartCheckResFull()
    {
        // A remote version of 0 or less (including an unparsable one) means there is no full
        // package to fetch.
        if (!m_bIsEnableResource || 0 >= m_remoteUIVersion)
        {
            m_ResWWWState = CUIResWWWState.CUIResWWWState_BeforeAllDone;
            return;
        }

        Debug.Log("LOAD UI VERSION FULL:" + m_remoteUIVersion);
        m_webHelp = new BelterioWebHelp();
        m_lastDownLoaded = 0;
        // It is saved as "uiResAll_full.<remote>", the same name StartUnzipFull reads back.
        m_webHelp.Download(string.Format("{0}full/{1:D}_full.zip", m_urlResDownload.GetUrl(), m_remoteUIVersion), string.Format("{0}/uiResAll_full.{1:D}", CIOVar.GetUserRootPath(), m_remoteUIVersion));
    }

    void StartUnzip()
    {
        if (!m_bIsEnableResource)
        {
            m_ResWWWState = CUIResWWWState.CUIResWWWState_BeforeAllDone;
            return;
        }

        m_zipIns = new BelterioZip();
        // It must match the name used by StartCheckRes, which OnTick always calls with local + 1
        // before the version is raised.
        int iCurVer = CUIResVersionCfg.GetInstance().LocalResVersion + 1;
        // Both unzip paths extract into the UI folder under the resource path, creating it first
        // if needed.
        string destPath = CModuleManager.GetBelterioResPath() + "/UI";
        if(!Directory.Exists(destPath))
        {
            Directory.CreateDirectory(destPath);
        }
        
        Debug.Log("Unzip UI RES");
        m_zipIns.UnZipFile(CIOVar.GetUserRootPath() + "/uiResAll." + iCurVer.ToString(), destPath, true);
        
    }

    void StartUnzipFull()
    {
        if (!m_bIsEnableResource)
        {
            m_ResWWWState = CUIResWWWState.CUIResWWWState_BeforeAllDone;
            return;
        }

        m_zipIns = new BelterioZip();
        string destPath = CModuleManager.GetBelterioResPath() + "/UI";
        if (!Directory.Exists(destPath))
        {
            Directory.CreateDirectory(destPath);
        }

        Debug.Log("Unzip UI RES Full");
        m_zipIns.UnZipFile(string.Format("{0}/uiResAll_full.{1:D}", CIOVar.GetUserRootPath(), m_remoteUIVersion), destPath, true);
        
    }

    /// <summary>
    /// Returns 0–100: unzip progress during either unzip state, otherwise the current download's
    /// progress, otherwise 0.
    /// </summary>
    public int GetCurStep()
    {
        if (null != m_zipIns && (GetCheckState() == CUIResWWWState.CUIResWWWState_UnZipStart || GetCheckState() == CUIResWWWState.CUIResWWWState_UnZipStart_Full))
        {
            return m_zipIns.progress;
        }
        else if(null != m_webHelp)
        {
            return m_webHelp.progress;
        }
        else
        {
            return 0;
        }
    }

    public CUIResWWWState GetCheckState()
    {
        return m_ResWWWState;
    }

    /// <summary>
    /// On the first completion this records the code version and initialises the dynamic code. On a
    /// later completion, a changed version restarts the app, since the code already loaded can't be
    /// swapped in place.
    /// </summary>
    void OnCodeDone()
    {
        if (string.IsNullOrEmpty(m_lastLoadCodeVer))
        {
            m_lastLoadCodeVer = CUIResVersionCfg.GetInstance().LocalCodeVersion;
            CModuleManager.GetInstance().OnInitDynamicDllSrc();
        }
        else
        {
            if(m_lastLoadCodeVer.CompareTo(CUIResVersionCfg.GetInstance().LocalCodeVersion) != 0)
            {
                CSystemToolPlugin.GetInstance().RestartApp();
            }
        }
        DMGameInterface.OnInitEnvironment();
    }

    void OnResDone()
    {
        // Package resources are loaded again only in UI package mode and only when the local
        // version differs from the one last loaded.
        if (m_bIsEnableResource && CModuleManager.GetInstance().IfUIPkgMode())
        {
            int loadVersion = CUIResVersionCfg.GetInstance().LocalResVersion;
            if (m_lastLoadUIVer != loadVersion)
            {
                m_lastLoadUIVer = loadVersion;
                DMResourceInterface.OnInitDynamicPkgResource();
            }
        }
    }
    
    /// <summary>
    /// Moves only the top-level files of src into dest, overwriting same-named files. Subfolders
    /// are not moved.
    /// </summary>
    void MoveFloder(string src, string dest)
    {
        Debug.Log("MoveFloder");
        string[] srcFileArray = Directory.GetFiles(src);
        if(null == srcFileArray || 0 == srcFileArray.Length)
        {
            return;
        }
        if(!Directory.Exists(dest))
        {
            Directory.CreateDirectory(dest);
        }
        // The short name removes src plus one separator character. Example: src "/a/b" and file
        // "/a/b/x.txt" give srcLen 5 and "x.txt".
        int srcLen = src.Length + 1;
        for(int imm = 0; imm < srcFileArray.Length; ++imm)
        {
            string fileName = srcFileArray[imm];
            string fileShortName = fileName.Substring(srcLen, fileName.Length - srcLen);

            string newFileName = dest + "/" + fileShortName;
            if(File.Exists(newFileName))
            {
                File.Delete(newFileName);
            }
            File.Move(fileName, newFileName);
        }
    }

    void LoadCfg()
    {
        // The config is XML whose root's child elements each name a setting; the asset is unloaded
        // in finally whether or not parsing succeeds.
        TextAsset textAsset = Resources.Load("Features/cfg") as TextAsset;
        string text = (null != textAsset) ? textAsset.text : null;
        try
        {
            if (!string.IsNullOrEmpty(text))
            {
                XmlDocument dom = new XmlDocument();
                dom.LoadXml(text);

                XmlNode root = dom.FirstChild;

                XmlNodeList nodeList = (null != root) ? root.ChildNodes : null;

                if (null == nodeList)
                {
                    return;
                }

                string strUrls = null;

                for (int i = 0; i < nodeList.Count; ++i)
                {
                    // A child that is not an element makes this cast throw; the empty catch then
                    // ends parsing and keeps whatever was set so far.
                    XmlElement nodeVar = (XmlElement)nodeList.Item(i);

                    if (0 == nodeVar.Name.CompareTo("proxy"))
                    {
                        strUrls = nodeVar.GetAttribute("download");
                        // A plugin config value "resProxy", when present, overrides the proxy URL
                        // from the XML.
                        strUrls = CPluginConfig.getInstance().GetConfigString("resProxy", strUrls);
                        Debug.Log(">>>>>>>>>>>>>strUrls : " + strUrls);
                        if (!string.IsNullOrEmpty(strUrls))
                        {
                            m_urlProxyURL.Parse(strUrls);
                            m_urlProxyURL.FormatVersion();
                        }
                    }
                    else if (0 == nodeVar.Name.CompareTo("version"))
                    {
                        strUrls = nodeVar.GetAttribute("download");

                        // A missing version URL turns off both features and stops parsing, so
                        // later elements are ignored and earlier enable flags are cleared.
                        if (string.IsNullOrEmpty(strUrls))
                        {
                            m_bIsEnableCode = false;
                            m_bIsEnableResource = false;
                            break;
                        }
                        else
                        {
                            m_urlVersionDownLoad.Parse(strUrls);
                        }
                    }
                    else if (0 == nodeVar.Name.CompareTo("res"))
                    {
                        strUrls = nodeVar.GetAttribute("download");

                        if (!string.IsNullOrEmpty(strUrls))
                        {
                            m_bIsEnableResource = true;
                            m_urlResDownload.Parse(strUrls);
                            CModuleManager.DoEnableUIPkg();
                        }
                    }
                    else if (0 == nodeVar.Name.CompareTo("code"))
                    {
                        strUrls = nodeVar.GetAttribute("download");

                        if (!string.IsNullOrEmpty(strUrls))
                        {
                            m_bIsEnableCode = true;
                            m_urlCodeDownLoad.Parse(strUrls);
                            CModuleManager.DoEnableDynamicCode();
                        }
                    }
                    else if(0 == nodeVar.Name.CompareTo("skipConfirm"))
                    {
                        strUrls = nodeVar.GetAttribute("val");

                        // Any non-empty value other than "0" skips the confirmation prompt.
                        if (!string.IsNullOrEmpty(strUrls) && 0 != string.Compare("0", strUrls))
                        {
                            m_bSkipComfirmBox = true;
                        }
                    }
                }
            }
        }
        catch
        { }
        finally
        {
            if(null != textAsset)
            {
                Resources.UnloadAsset(textAsset);
                textAsset = null;
            }
        }
    }

    /// <summary>
    /// Builds the name-to-text map from showtext. A duplicate name makes Add throw, which the empty
    /// catch swallows, so entries after it are lost.
    /// </summary>
    void LoadText()
    {
        m_textMap = new Dictionary<string, string>();
        TextAsset textAsset = Resources.Load("Features/showtext") as TextAsset;
        string text = (null != textAsset) ? textAsset.text : null;

        try
        {
            if (!string.IsNullOrEmpty(text))
            {
                XmlDocument dom = new XmlDocument();
                dom.LoadXml(text);

                XmlNode root = dom.FirstChild;

                XmlNodeList nodeList = (null != root) ? root.ChildNodes : null;

                if (null == nodeList)
                {
                    return;
                }


                for (int i = 0; i < nodeList.Count; ++i)
                {
                    XmlElement nodeVar = (XmlElement)nodeList.Item(i);

                    string strName = nodeVar.GetAttribute("name");
                    string strText = nodeVar.GetAttribute("text");
                    m_textMap.Add(strName, strText);
                }
            }
        }
        catch
        { }
        finally
        {
            if (null != textAsset)
            {
                Resources.UnloadAsset(textAsset);
                textAsset = null;
            }
        }
    }

    #region enum define

    /// <summary>
    /// The numeric values are also text keys in showtext (see GetCurText), so renumbering a state
    /// changes which text is shown for it.
    /// </summary>
    public enum CUIResWWWState
    {
        CUIResWWWState_None = 0,
        CUIResWWWState_CheckStart = 1,
        CUIResWWWState_CheckEnd = 2,

        CUIResWWWState_WaitUserConfirm = 3,
        CUIResWWWState_UserConfirmOK = 4,
        CUIResWWWState_UserConfirmCancel = 5,

        CUIResWWWState_CodeStart = 11,
        CUIResWWWState_CodeDone = 12,

        CUIResWWWState_ResStart_Full = 21,
        CUIResWWWState_ResDone_Full = 22,
        CUIResWWWState_ResStart = 23,
        CUIResWWWState_ResDone = 24,

        CUIResWWWState_UnZipStart_Full = 31,
        CUIResWWWState_UnZipDone_Full = 32,
        CUIResWWWState_UnZipStart = 35,
        CUIResWWWState_UnZipDone = 36,

        CUIResWWWState_BeforeAllDone = 99,
        CUIResWWWState_End = 100,

        CUIResWWWState_WaitConfirmFailed = 200,
    }
    #endregion
    
    /// <summary>
    /// URL list, tried in turn
    /// </summary>
    public class CUrlList
    {
        int m_curIndex;
        List<string> m_urlList;

        public CUrlList()
        {
            this.m_curIndex = 0;
            this.m_urlList = new List<string>();
        }

        /// <summary>
        /// Replaces the list and returns to its first entry; entries are separated by ';' and empty
        /// ones are dropped, so "a;;b;" gives two URLs.
        /// </summary>
        public void Parse(string localText)
        {
            m_curIndex = 0;
            m_urlList.Clear();
            string[] tmpArray = localText.Split(';');
            for (int imm = 0; imm < tmpArray.Length; ++imm)
            {
                if(!string.IsNullOrEmpty(tmpArray[imm]))
                {
                    m_urlList.Add(tmpArray[imm]);
                }
            }
        }

        public void Reset()
        {
            m_curIndex = 0;
        }

        /// <summary>
        /// Moves forward only if another URL follows; at the last entry it returns false and stays
        /// there, and it never wraps around.
        /// </summary>
        public bool Next()
        {
            if (m_urlList.Count <= m_curIndex + 1)
            {
                return false;
            }
            
            m_curIndex++;
            return true;
        }

        public string GetUrl()
        {
            // An empty list gives an empty string, so callers build URLs from just their suffix.
            if(m_urlList.Count <= m_curIndex)
            {
                return string.Empty;
            }
            return m_urlList[m_curIndex];
        }

        //如果URL中有带{0}的，则用APP版本号进行拼接。
        public void FormatVersion()
        {
            // An empty app version leaves every entry unchanged; entries without placeholders are
            // returned as they were by string.Format.
            string lastVerStr = CSystemToolPlugin.GetInstance().GetAppVersion();
            if (!string.IsNullOrEmpty(lastVerStr))
            {
                for (int imm = 0; imm < m_urlList.Count; ++imm)
                {
                    if (!string.IsNullOrEmpty(m_urlList[imm]))
                    {
                        m_urlList[imm] = string.Format(m_urlList[imm], lastVerStr);
                    }
                }
            }
            
        }
    }
}
