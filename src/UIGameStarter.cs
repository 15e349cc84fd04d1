/*
 * Runs the boot screen as a staged state machine driven from Update. Start keeps the screen awake,
 * sets flat ambient lighting, registers with CUIResWWW and shows the update UI loaded from
 * Resources. It also either begins the CStreamingPreImpl step or, if the static flag says that
 * step has already finished, goes straight to OnInitAll. Update first waits for the streaming
 * step, then for proxy resolution, then ticks CUIResWWW and mirrors its progress and text into
 * UIGameUpdate. Three Updates after the check reaches End, it enables auto level loading, hides
 * the UI and sends OnLevelWasLoaded to a persistent UILevelProxy.
 */
using System.Collections;
using ZaldaDor.Framework;
using ZaldaDor.Framework.Level;
using ZaldaDor.Framework.Microclient;
using ZaldaDor.Framework.Misc;
using UnityEngine;

public class UIGameStarter : MonoBehaviour
{
    private GameObject m_updatePg;
    private UISimpleMsgBox m_msgBox;
    private CStreamingPreImpl m_stremingVal;

    /// <summary>
    /// The flag is static, so if this component starts again later, the streaming step is skipped.
    /// </summary>
    private static bool s_bCheckStreaming = false;

    private void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
        CUIResWWW.GetInstance().SetGameStartIns(this);

        if (s_bCheckStreaming)
            OnInitAll();
        else
        {
            m_stremingVal = gameObject.AddComponent<CStreamingPreImpl>(); 
            m_stremingVal.OnInit();
        }

        if (CUIResWWW.GetInstance().IsEnableUIRes()) {
            // 先用Resource得到入口
            GameObject objTmp = Resources.Load("Features/root") as GameObject;
            if (null != objTmp) {
                m_updatePg = Instantiate(objTmp) as GameObject;
                m_updatePg.name = "updatePg";
                m_updatePg.transform.localScale = Vector3.one;
                m_updatePg.SetActive(true);

                UIGameUpdate tmpUpdate = (null != m_updatePg && m_updatePg.activeSelf) ? m_updatePg.GetComponent<UIGameUpdate>() : null;
                if (null != tmpUpdate) {
                    // 设置文本
                    tmpUpdate.SetText(CUIResWWW.GetInstance().GetCurText());
                }
            }
        }
    }

    /// <summary>
    /// m_nReadyLoad is a countdown of Update calls. m_nProxyState is 0 when resolved, 1 while a
    /// proxy fetch runs and 2 when a fetch has finished.
    /// </summary>
    private int m_nReadyLoad;
    private int m_nProxyState;
    private string m_strProxyVal;

    private void OnInitAll()
    {
        m_nProxyState = 0;

        m_nReadyLoad = 0;
        // Resetting the local state ensures the change to End is detected afresh on each run.
        m_localState = CUIResWWW.CUIResWWWState.CUIResWWWState_CheckStart;

        CUIResWWW.GetInstance().OnResetCfg();

        string strProxyUrl = CUIResWWW.GetInstance().PopProxyUrl();
        // With no proxy URL, the check starts at once with an empty string.
        if (string.IsNullOrEmpty(strProxyUrl))
        {
            m_nProxyState = 0;
            CUIResWWW.GetInstance().StartCheck(string.Empty);
        }
        else
        {
            m_nProxyState = 1;
            // The coroutine is started by name and receives the URL as its single argument.
            StartCoroutine("LoadProxyURL", strProxyUrl);
        }
    }
    private void Update()
    {
        if (!s_bCheckStreaming)
        {
            // m_stremingVal was created in Start whenever this flag was false, so it is set here.
            if (m_stremingVal.IfDone())
            {
                s_bCheckStreaming = true;
                OnInitAll();
                return;
            }

            UIGameUpdate tmpUpdate2 = (null != m_updatePg) ? m_updatePg.GetComponent<UIGameUpdate>() : null;
            if (null != tmpUpdate2)
                tmpUpdate2.OnSetStep(m_stremingVal.GetProgress());
            return;
        }

        // State 1 waits until LoadProxyURL finishes and sets the state to 2.
        if (m_nProxyState == 1)
        {
            return;
        }
        if (m_nProxyState == 2)
        {
            // A non-empty fetched value starts the check. An empty value, from an error or an
            // empty response, moves to the next proxy URL if there is one, or otherwise starts
            // with an empty string.
            if (!string.IsNullOrEmpty(m_strProxyVal))
            {
                m_nProxyState = 0;
                CUIResWWW.GetInstance().StartCheck(m_strProxyVal);
            }
            else
            {
                //load proxy url
                string strProxyUrl = CUIResWWW.GetInstance().IfNextProxyUrl() ? CUIResWWW.GetInstance().PopProxyUrl() : string.Empty;
                if (string.IsNullOrEmpty(strProxyUrl))
                {
                    m_nProxyState = 0;
                    CUIResWWW.GetInstance().StartCheck(string.Empty);
                }
                else
                {
                    m_nProxyState = 1;
                    StartCoroutine("LoadProxyURL", strProxyUrl);
                }
            }
            return;
        }

        // The checker is ticked only after proxy resolution has ended with state 0.
        CUIResWWW.GetInstance().OnTick();

        // 获得当前的流程
        CUIResWWW.CUIResWWWState curState = CUIResWWW.GetInstance().GetCheckState();
        if (null != m_updatePg && m_updatePg.activeSelf)
        {
            if (curState == CUIResWWW.CUIResWWWState.CUIResWWWState_CodeStart ||
                curState == CUIResWWW.CUIResWWWState.CUIResWWWState_ResStart ||
                curState == CUIResWWW.CUIResWWWState.CUIResWWWState_UnZipStart ||
                curState == CUIResWWW.CUIResWWWState.CUIResWWWState_ResStart_Full ||
                curState == CUIResWWW.CUIResWWWState.CUIResWWWState_UnZipStart_Full)
            {
                UIGameUpdate tmpUpdate = (null != m_updatePg) ? m_updatePg.GetComponent<UIGameUpdate>() : null;
                if (null != tmpUpdate)
                {
                    // The step is scaled by 0.01, so a step of 45 shows 0.45 of the bar.
                    tmpUpdate.OnSetStep(CUIResWWW.GetInstance().GetCurStep() * 0.01f);
                    Transform trans = tmpUpdate.transform.Find("UI Root (2D)/Camera/Panel/min/mengmd");
                    if (null != trans)
                        trans.gameObject.SetActive(true);
                }
            }
        }

        UIGameUpdate tmpUpdate1 = (null != m_updatePg && m_updatePg.activeSelf) ? m_updatePg.GetComponent<UIGameUpdate>() : null;
        if (null != tmpUpdate1)
        {
            // 设置文本
            tmpUpdate1.SetText(CUIResWWW.GetInstance().GetCurText());
            tmpUpdate1.SizeText(CUIResWWW.GetInstance().GetSizeText());
        }

        // m_nReadyLoad is set to 3 on the frame End is first seen. The next three Updates count it
        // down to 2, 1 and 0, and the third one enters the game.
        if (0 < m_nReadyLoad)
        {
            m_nReadyLoad--;
            if (0 == m_nReadyLoad)
            {
                CDebugInv tmpDebug = GetComponent<CDebugInv>();
                if (null != tmpDebug)
                    tmpDebug.OnLoadedEnd();

                // 进入
                CLevelManager.GetInstance().EnableAutoLoad = true;
                if (null != m_updatePg)
                    m_updatePg.SetActive(false);

                // 触发OnLevelWasLoaded
                GameObject proxy = GameObject.Find("BelterioLevelProxy");
                if (null == proxy)
                {
                    proxy = new GameObject("BelterioLevelProxy");
                    proxy.AddComponent<UILevelProxy>();
                    GameObject.DontDestroyOnLoad(proxy);
                }
                proxy.SendMessage("OnLevelWasLoaded", 0, SendMessageOptions.DontRequireReceiver);
            }
        }
        // Only a change of state reacts here, so End triggers the countdown once per run.
        if (m_localState != curState)
        {
            m_localState = curState;
            if (m_localState == CUIResWWW.CUIResWWWState.CUIResWWWState_End)
            {
                m_nReadyLoad = 3;
                if (null != tmpUpdate1)
                    tmpUpdate1.OnSetStep(1.0f);
            }
        }
    }

    public void LoadVersionCfg(string urlVal)
    {
        StartCoroutine("OnLoadVersionCfg", urlVal);
    }
    private IEnumerator OnLoadVersionCfg(string urlVal)
    {
        WWW wwwResult = new WWW(urlVal);
        yield return wwwResult;
        // A failed request and an empty response both produce an empty string for
        // OnCheckVersionResult.
        byte[] bytesVal = string.IsNullOrEmpty(wwwResult.error) ? wwwResult.bytes : null;
        string getCfgVal = (null != bytesVal && 0 < bytesVal.Length) ? System.Text.Encoding.UTF8.GetString(bytesVal, 0, bytesVal.Length) : string.Empty;
        CUIResWWW.GetInstance().OnCheckVersionResult(getCfgVal);
    }

    private IEnumerator LoadProxyURL(string urlVal)
    {
        WWW wwwResult = new WWW(urlVal);
        yield return wwwResult;
        byte[] bytesVal = string.IsNullOrEmpty(wwwResult.error) ? wwwResult.bytes : null;
        m_strProxyVal = (null != bytesVal && 0 < bytesVal.Length) ? System.Text.Encoding.UTF8.GetString(bytesVal, 0, bytesVal.Length) : string.Empty;
        // The state becomes 2 even on failure, and Update then treats the empty value as a signal
        // to try the next proxy.
        m_nProxyState = 2;
    }

    private CUIResWWW.CUIResWWWState m_localState;
}
