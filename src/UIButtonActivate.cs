using UnityEngine;

/// <summary>
/// Simple script that can be used to either activate or deactivate the specified object when the button is clicked.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Activate")]
public class UIButtonActivate : MonoBehaviour
{
	/// <summary>
	/// Object that will be activated or deactivated.
	/// </summary>

    public GameObject target;
    public ActiveTrigger trigger = ActiveTrigger.OnClick;
    public float f_AutoHideTime = 1f;

    private float m_fCurActiveTime = 0f;
    private bool m_bEvtFlag = false;

	void OnPress (bool isPressed) 
	{ 
        if (isPressed && trigger == ActiveTrigger.OnPress)
        {
            DoActiveTarget();
        }
    }
	void OnClick () 
    { 
        if (trigger == ActiveTrigger.OnClick)
        {
            DoActiveTarget();
        }
    }

    private void DoActiveTarget()
    {
        if (null == target)
        {
            return ;
        }

        // Deactivating first makes SetActive(true) re-run the target's enable logic even when it
        // is already shown.
        if (target.activeSelf)
        {
            target.SetActive(false);
        }
        target.SetActive(true);
        // A time of zero or less turns auto-hide off. Each trigger restarts the timer.
        if (0f < f_AutoHideTime)
        {
            m_bEvtFlag = true;
            m_fCurActiveTime = Time.timeSinceLevelLoad;
        }
    }

    void Update()
    {
        // The comparison is strict: with a time of 1, the target hides on the first frame more
        // than one second after it was shown.
        if (m_bEvtFlag && f_AutoHideTime < (Time.timeSinceLevelLoad - m_fCurActiveTime))
        {
            m_bEvtFlag = false;
            if (null != target)
            {
                target.SetActive(false);
            }
        }
    }

    public enum ActiveTrigger
    {
        OnPress,
        OnClick
    }
}
