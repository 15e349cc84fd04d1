// Replacement of NGUI's UIPopupList: a list of options; a new selection is reported to a receiver object.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
    public List<string> items = new List<string>();
    public GameObject eventReceiver;
    public string functionName;

    string m_selection;

    /// <summary>
    /// Setting it sends functionName, with the new value, to eventReceiver when both are set.
    /// </summary>
    public string selection
    {
        get
        {
            return m_selection;
        }
        set
        {
            m_selection = value;
            if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
            {
                eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
