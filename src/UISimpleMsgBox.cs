/*
 * Shows a message box with text and a confirm label, stores a callback, and on OK or Cancel calls
 * the callback with true or false before hiding itself.
 */
using UnityEngine;

public class UISimpleMsgBox : MonoBehaviour
{
    public UILabel m_label;
    public UILabel m_labelConfirm;
    public delegate void OnSimpleMsgBoxClkCallBack(bool bConfirmed);

    /// <summary>
    /// Each ShowMsgBox replaces the callback, and it is not cleared after a click.
    /// </summary>
    private OnSimpleMsgBoxClkCallBack m_callBack;

    public void ShowMsgBox(string text, OnSimpleMsgBoxClkCallBack callBack, string confirm)
    {
        if (null != m_label)
            m_label.text = text;

        if (null != m_labelConfirm)
            m_labelConfirm.text = confirm;

        m_callBack = callBack;

        gameObject.SetActive(true);
    }

    /// <summary>
    /// OnClkOK and OnClkCancel are private, so nothing in this code calls them directly.
    /// </summary>
    void OnClkOK()
    {
        if (null != m_callBack)
            m_callBack(true);

        gameObject.SetActive(false);
    }
    void OnClkCancel()
    {
        if (null != m_callBack)
            m_callBack(false);

        gameObject.SetActive(false);
    }
}
