/*
 * Animates a clickable help avatar by cycling its textures every 0.082 seconds. Each click jumps
 * the avatar to a different anchor from m_posArray, fades it back in and shows the next tip loaded
 * from an XML resource. Start must run first, because it sets the frame and anchor state and fills
 * the tip list that the click handler rotates through. Update drives the frame timer, and it also
 * runs the fade that a click starts by making m_posIndex differ from m_postarget.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class CDownloadPlayTips : MonoBehaviour
{
    private const float c_timeCircle = 0.082f;

    public GameObject m_avatarRoot;
    public UITexture m_avatar;
    public UILabel m_textLabel;
    public Texture2D[] m_textures;
    public Transform[] m_posArray;

    // position
    private int m_posIndex;
    private int m_postarget;
    private float m_curPosTimeCounter;
    // avatar
    private float m_showTime;
    private int m_showIndex;
    private List<string> m_listShowText; 
    private int m_curShowTextIndex;

    // static
    private static int RandomExcept( int min, int max, int except)
    {
        // Returns a value in [min, max) other than except. Range draws from min to max - 2, and
        // any draw at or above except shifts up by one. For min 0, max 3, except 1, a draw of 0
        // stays 0 and a draw of 1 becomes 2.
        int num = UnityEngine.Random.Range(min, max - 1);
        return except <= num ? num + 1 : num;
    }

    void Start ()
    {
        m_showTime = c_timeCircle;
        m_showIndex = 0;
		this.ChangePicByIndex(0);
        UIEventListener.Get(m_avatarRoot).onClick += OnClkSpriteMmd;

        m_posIndex = 0;
        m_postarget = 0;
        m_avatarRoot.transform.localPosition = m_posArray[0].localPosition;
        // Because m_posIndex equals m_postarget here, the fade branch in Update stays idle until
        // the first click.
        m_curPosTimeCounter = -1.0f;
        m_listShowText = new List<string>();
        m_curShowTextIndex = -1;

        TextAsset textAsset = Resources.Load("Features/helptext") as TextAsset;
	    if (null != textAsset) 
        {
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(textAsset.text);

                XmlNode xmlNode = (xmlDocument != null) ? xmlDocument.FirstChild : null;

                XmlNodeList xmlNodeList = (xmlNode != null) ? xmlNode.ChildNodes : null;
                if (xmlNodeList == null)
                    return;

                for (int index = 0; index < xmlNodeList.Count; ++index)
                {
                    // Elements with an org attribute set the label's starting text at once, and
                    // all others join the click rotation in document order. A child that is not an
                    // element makes this cast throw, and the empty catch then leaves any later
                    // tips unread.
                    XmlElement xmlTipElement = (XmlElement)xmlNodeList.Item(index);
                    if (xmlTipElement.HasAttribute("org"))
                    {
                        if (null != m_textLabel)
                        {
                            m_textLabel.text = xmlTipElement.GetAttribute("text");
                        }
                    }
                    else
                    {
                        m_listShowText.Add(xmlTipElement.GetAttribute("text"));
                    }
                }
            }
            catch
            {

            }
        }
    }

    void Update ()
    {
        m_showTime -= Time.deltaTime;
		// The timer is reset rather than carrying the overshoot forward, so each frame lasts at
		// least 0.082 seconds.
		if (0.0f > m_showTime)
		{
            m_showTime = c_timeCircle;
			m_showIndex = (m_showIndex + 1) % m_textures.Length;
            ChangePicByIndex(m_showIndex);
		}
        
        // A click sets m_posIndex to -1 so this branch runs. Alpha rises as 0.2 + 2.6t, for
        // example 0.46 at t = 0.1 and 0.98 at t = 0.3. Once past 0.3 seconds it snaps to 1 and the
        // indices match again, which ends the fade.
        if( m_posIndex != m_postarget )
        {
            m_curPosTimeCounter += Time.deltaTime;
            if( m_curPosTimeCounter > 0.3f )
            {
                m_posIndex = m_postarget;
                m_avatar.color = new Color( 1.0f, 1.0f, 1.0f, 1.0f);
            }
            else
            {
                m_avatar.color = new Color( 1.0f, 1.0f, 1.0f, 0.2f + 2.6f * m_curPosTimeCounter);
            }
        }
    }

    void OnClkSpriteMmd(GameObject go)
    {
        // -1 never equals a real anchor index, so Update starts the fade on its next call.
        m_posIndex = -1;
        m_postarget = RandomExcept(0, m_posArray.Length, m_postarget);
        m_curPosTimeCounter = 0;
        m_avatarRoot.transform.localPosition = m_posArray[m_postarget].localPosition;

        if ((null != m_textLabel) && (0 < m_listShowText.Count))
        {
            // Wraps to the first tip after the last one; with three tips the indices run 0, 1, 2,
            // 0.
            m_curShowTextIndex = (m_curShowTextIndex + 1) % m_listShowText.Count;
            m_textLabel.text = m_listShowText[m_curShowTextIndex];
            // An avatar right of centre gets its text anchored by the top-right corner at x 74,
            // otherwise by the top-left corner at x -104.
            if (0.0f < m_avatarRoot.transform.localPosition.x)
            {
                m_textLabel.pivot = UIWidget.Pivot.TopRight;
                Vector3 labelPos = m_textLabel.transform.localPosition;
                labelPos.x = 74;
                m_textLabel.transform.localPosition = labelPos;
            }
            else
            {
                m_textLabel.pivot = UIWidget.Pivot.TopLeft;
                Vector3 labelPos = m_textLabel.transform.localPosition;
                labelPos.x = -104;
                m_textLabel.transform.localPosition = labelPos;
            }
        }
    }

    void ChangePicByIndex(int index)
    {
        m_avatar.mainTexture = m_textures[index];
    }
}
