/*
 * On start, plays SceneAnim on every valid, enabled scene role standing at ScenePointIndex,
 * stopping that role's current animation first and forcing an update.
 */
using UnityEngine;

public class SceneAnimPlay : MonoBehaviour {

    public AnimationClip    SceneAnim = null;
    public string           AnimName = "";
    public int              ScenePointIndex = 0;
    public bool				Loop = false;

	// Use this for initialization
	void Start () {
        if (null != SceneAnim) {
            int nPointIndex = ScenePointIndex;
            DMRole role = null;
            int roleIndex = 0;
            // Role indices are probed upward until GetRole returns null, so roles beyond the first
            // null index are not reached.
            while ((role = DMSceneInterface.GetRole(roleIndex++)) != null) {
                if (role.GetPosIndex() == nPointIndex
                    && role.IsValid() && role.IsEnable()) {
                    role.StopAnim();
					// Looping passes 6000 as the duration instead of the clip length; the other
					// PlayAnim arguments are the same in both branches.
					if( Loop )
                    	role.PlayAnim(SceneAnim, AnimName, 1f, 6000, 0f, true, 0f);
					else
						 role.PlayAnim(SceneAnim, AnimName, 1f, SceneAnim.length, 0f, true, 0f);
                    role.ForceUpdate();
                }
            }
        }
	}
}
