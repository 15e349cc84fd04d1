using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On each dancer: its position index and sex, and its clips played through its Animation.
/// </summary>
public class DMRole : MonoBehaviour
{
    /// <summary>
    /// Every dancer not yet destroyed, in the order they woke; DMSceneInterface walks it.
    /// </summary>
    internal static List<DMRole> s_roles = new List<DMRole>();

    public int m_posIndex;
    public bool m_bMale;

    /// <summary>
    /// Seconds the current clip still plays; below 0 when nothing was started.
    /// </summary>
    private float m_animTimeLeft = -1f;

    void Awake()
    {
        s_roles.Add(this);
    }

    void OnDestroy()
    {
        s_roles.Remove(this);
    }

    void Update()
    {
        if (0f > m_animTimeLeft)
            return;

        m_animTimeLeft -= Time.deltaTime;
        if (0f > m_animTimeLeft)
            StopAnim();
    }

    public int GetPosIndex()
    {
        return m_posIndex;
    }

    public bool IsMale()
    {
        return m_bMale;
    }

    public bool IsValid()
    {
        return null != GetComponent<Animation>();
    }

    public bool IsEnable()
    {
        return enabled && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Adds the clip under name and plays it from startTime for duration seconds.
    /// </summary>
    public void PlayAnim(AnimationClip clip, string name, float speed, float duration, float fadeTime, bool loop, float startTime)
    {
        Animation anim = GetComponent<Animation>();
        anim.AddClip(clip, name);
        AnimationState state = anim[name];
        state.speed = speed;
        state.wrapMode = loop ? WrapMode.Loop : WrapMode.Once;
        if (0f < fadeTime)
            anim.CrossFade(name, fadeTime);
        else
            anim.Play(name);
        state.time = startTime;
        m_animTimeLeft = duration;
    }

    public void StopAnim()
    {
        m_animTimeLeft = -1f;
        GetComponent<Animation>().Stop();
    }

    /// <summary>
    /// Applies the current pose now rather than at the next frame.
    /// </summary>
    public void ForceUpdate()
    {
        GetComponent<Animation>().Sample();
    }

    public void SetAttachTransform(Transform t)
    {
        transform.parent = t;
        transform.localPosition = Vector3.zero;
    }
}
