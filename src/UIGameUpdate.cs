/*
 * Shows boot progress text and a progress bar. OnSetStep reveals a fraction of the bar texture by
 * resizing the panel clip, scaled to the screen against a 960×640 layout. SetText ignores null or
 * empty text, while SizeText always assigns.
 */
using ZaldaDor.Framework;
using UnityEngine;

public class UIGameUpdate : MonoBehaviour
{
    public UILabel m_labelText;
    public UIPanel m_panelClipStep;
    public UITexture m_spriteStep;
    public UILabel m_sizeText;

    void Start()
    {
        if (null != m_panelClipStep)
        {
            m_panelClipStep.gameObject.SetActive(false);
        }
    }
    public void OnSetStep(float fStep)
    {
        if (null == m_panelClipStep)
            return;

        m_panelClipStep.gameObject.SetActive(true);
        // m_spriteStep must be set whenever m_panelClipStep is set.
        Vector3 widSize = m_spriteStep.transform.localScale;
        fStep = Mathf.Clamp(fStep, 0, 1.0f);
        float realStep = fStep * widSize.x;
        // For example, on a 1920×1080 screen the scales are 2 and 1.6875, and the smaller one is
        // used.
        float fScaleVal = Mathf.Min(_GetRealScaleX(), _GetRealScaleY());
        Vector4 vClipVal = Vector4.one;
        // The width is never below 1, so the clip stays non-zero at step 0.
        vClipVal.z = Mathf.Max(1.0f, realStep * fScaleVal);
        // The clip centre moves with the width so the left edge stays fixed. For example, with
        // widSize.x = 800, step 0.5 and scale 1.6875, the width is 675 and the centre is -337.5,
        // so the left edge is -675.
        vClipVal.x = Mathf.Lerp(-0.5f * widSize.x, 0, fStep) * fScaleVal;
        vClipVal.y = 0;
        vClipVal.w = 960.0f * fScaleVal;
        m_panelClipStep.clipRange = vClipVal;
    }
    public void SetText(string text)
    {
        if (null != m_labelText && !string.IsNullOrEmpty(text))
            m_labelText.text = text;
    }
    public void SizeText(string text)
    {
        if (null != m_sizeText)
            m_sizeText.text = text;
    }
    private float _GetRealScaleX() { return Screen.width / 960.0f; }
    private float _GetRealScaleY() { return Screen.height / 640.0f; }
}
