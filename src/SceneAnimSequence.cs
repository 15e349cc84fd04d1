/*
 * Plays the clips in m_list one after another on the first valid, enabled role at ScenePointIndex,
 * timing each clip by its length in LateUpdate. m_timeCounter doubles as state: -1 means stopped,
 * and any other value is the seconds left in the current clip.
 */
using UnityEngine;

public class SceneAnimSequence : MonoBehaviour {

    public AnimationClip[]  m_list;
    public int              ScenePointIndex = 0;

    private float               m_timeCounter = 0f;
    private int                 m_activeIndex = 0;

	// Use this for initialization
	void Start () {
        m_timeCounter = -1f;
        m_activeIndex = 0;
        PlayNext();
	}

    // Update is called once per frame
	void LateUpdate () {
        // The -0.5 threshold separates the -1 stop marker from the small negative values reached
        // when a clip runs out.
        if (-0.5f > m_timeCounter) {
            return;
        }

        m_timeCounter -= Time.deltaTime;
        if (0f > m_timeCounter) {
            PlayNext();
        }
	}

    void PlayNext () {
        int nPointIndex = ScenePointIndex;
        DMRole activeRole = null;
        DMRole role = null;
        int roleIndex = 0;
        while ((role = DMSceneInterface.GetRole(roleIndex++)) != null) {
            if (role.GetPosIndex() == nPointIndex
                && role.IsValid() && role.IsEnable()) {
                activeRole = role;
                break;
            }
        }
        // The role is looked up again for each clip, so a role leaving the point stops the
        // sequence; reaching the end of the list stops it too, without wrapping around.
        if (activeRole == null || m_list == null || m_list.Length <= m_activeIndex) {
            m_timeCounter = -1f;
            return;
        }

        AnimationClip anim = m_list [m_activeIndex];
        m_activeIndex++;
        if (null != anim) {

            // The name uses the already incremented index, so the first clip is named seq_1.
            string sAnimName = "seq_" + m_activeIndex.ToString();

            activeRole.StopAnim();
            activeRole.PlayAnim(anim, sAnimName, 1f, anim.length, 0f, true, 0f);
            activeRole.ForceUpdate();
            m_timeCounter = anim.length;

        } else {
            // A null entry gets no time, so the next LateUpdate goes negative and moves on to the
            // following clip.
            m_timeCounter = 0.0f;
        }
    }
}
