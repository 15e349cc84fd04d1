/*
 * Collects the children named object01 to object24 and gives them all one unlit material built
 * from the first child's texture and _Scale. Update then loops a three-phase cycle in which every
 * third object is lit, the lit set moves on each phase, and the shared colour blends blue, green,
 * red and back to blue. CSceneEffectManager callbacks switch between that loop and show time. The
 * default-time callback resets the loop and sets the cycle length from the music BPM. The
 * show-time callback hides every object and freezes Update.
 */
using System.Collections.Generic;
using UnityEngine;
using ZaldaDor.Framework;
using ZaldaDor.Framework.Misc;

public class SceneLightEffect : MonoBehaviour {
    private List<GameObject> m_list;
    private float m_timeCounter;
    private bool m_bShowTime;
    private float m_fCircle;
    private Material m_sharedMat;

    void Start() {
        m_fCircle = 1.0f;
        m_bShowTime = false;
        m_timeCounter = 0;
        m_sharedMat = new Material(Shader.Find("ZaldaDor/Base/NoLightColor(One Texture)"));
        m_list = new List<GameObject>();
        // Names are zero-padded, so i = 7 gives "object07". Missing children are skipped, so
        // m_list indices need not match the name numbers.
        for (int i = 1; i <= 24; i++) {
            string tmp = string.Format("{0:D2}", i);
            Transform tmpTrans = this.transform.Find("object" + tmp);
            if (null != tmpTrans) {
                m_list.Add(tmpTrans.gameObject);
            }
        }

        // At least one child must have been found, and the first one's texture and _Scale are
        // copied before its material is replaced.
        MeshRenderer render = m_list[0].GetComponent<MeshRenderer>();
        m_sharedMat.mainTexture = render.sharedMaterial.mainTexture;
        m_sharedMat.SetFloat("_Scale", render.material.GetFloat("_Scale"));
        for (int i = 0; i < m_list.Count; i++) {
            // Every object uses this one material, so each SetColor or SetFloat in Update changes
            // all of them at once.
            m_list[i].GetComponent<MeshRenderer>().sharedMaterial = m_sharedMat;
        }

        CSceneEffectManager.GetInstance().RegisterDefaultTimeCallback(OnDefaultEffect);
        CSceneEffectManager.GetInstance().RegisterShowTimeCallback(OnShowTime);
    }
    void Update() {
        if (m_bShowTime)
            return;

        m_timeCounter += Time.deltaTime;
        // This is the fraction of the current cycle. For example, a counter of 2.0 with a 1.5 s
        // cycle gives a ratio of 1.333, which becomes 0.333.
        float circleRatio = m_timeCounter / m_fCircle;
        circleRatio -= Mathf.Floor(circleRatio);
        float fStep = 1.0f;
        Color dstCol = Color.blue;
        int turnNumber = 0;
        // With a ratio of 0.5 the second branch runs: fStep = 0.5/0.3333 - 1 ≈ 0.5, which gives a
        // colour halfway from green to red, and turnNumber is 1.
        if (0.3333f > circleRatio)
        {
            turnNumber = 2;
            fStep = circleRatio / 0.3333f;
            dstCol = Color.Lerp(Color.blue, Color.green, fStep);
        }
        else if (0.6666667f > circleRatio)
        {
            turnNumber = 1;
            fStep = (circleRatio / 0.3333f) - 1.0f;
            dstCol = Color.Lerp(Color.green, Color.red, fStep);
        }
        else 
        {
            turnNumber = 0;
            fStep = (circleRatio / 0.3333f) - 2.0f;
            dstCol = Color.Lerp(Color.red, Color.blue, fStep);
        }

        for(int i = 0; i < m_list.Count; i++)
        {
            // A turnNumber of 2, then 1, then 0 lights indices 1, 4, 7..., then 2, 5, 8..., then
            // 0, 3, 6..., so the lit set steps forward by one index each phase.
            bool bActive = 0 == (turnNumber + i) % 3;
            m_list[i].SetActive(bActive);
        }
        m_sharedMat.SetColor("_Color", dstCol);
        m_sharedMat.SetFloat("_Scale", CMathHelp.GetPingPong(0.3f, 1.0f, fStep));
    }

    private void OnDefaultEffect(float fTimeDuration)
    {
        m_bShowTime = false;
        m_timeCounter = 0;
        for (int i = 0; i < m_list.Count; i++)
        {
            m_list[i].SetActive(true);
        }
        int bpm = DMGameInterface.GetCurMusicBpm();
        // For example, 120 BPM gives a cycle of 1.5 s, with 0.5 s per colour phase.
        m_fCircle = 180.0f / bpm;
        m_sharedMat.SetColor("_Color", Color.blue);
    }
    private void OnShowTime(float fTimeDuration)
    {
        m_bShowTime = true;
        for (int i = 0; i < m_list.Count; i++)
        {
            m_list[i].SetActive(false);
        }
    }
}
