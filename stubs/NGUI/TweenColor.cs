// Replacement of NGUI's TweenColor: fades the colour of the widget on its object over a duration.
using UnityEngine;

public class TweenColor : MonoBehaviour
{
    Color m_from;
    Color m_to;
    float m_duration;
    float m_elapsed;

    /// <summary>
    /// Starts (or restarts) a fade of go's widget from its current colour to c. A duration of 0 or
    /// less sets c at once.
    /// </summary>
    public static TweenColor Begin(GameObject go, float duration, Color c)
    {
        TweenColor tc = go.GetComponent<TweenColor>();
        if (tc == null)
        {
            tc = go.AddComponent<TweenColor>();
        }
        tc.m_from = tc.color;
        tc.m_to = c;
        tc.m_duration = duration;
        tc.m_elapsed = 0f;
        tc.enabled = true;
        if (duration <= 0f)
        {
            tc.color = c;
            tc.enabled = false;
        }
        return tc;
    }

    /// <summary>
    /// The colour of the widget on this object.
    /// </summary>
    public Color color
    {
        get
        {
            UIWidget widget = GetComponent<UIWidget>();
            return widget != null ? widget.color : m_to;
        }
        set
        {
            UIWidget widget = GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.color = value;
            }
        }
    }

    void Update()
    {
        m_elapsed += Time.deltaTime;
        float t = Mathf.Clamp(m_elapsed / m_duration, 0f, 1f);
        color = Color.Lerp(m_from, m_to, t);
        if (t >= 1f)
        {
            enabled = false;
        }
    }
}
