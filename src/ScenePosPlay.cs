/*
 * On start, attaches every valid, enabled role at ScenePointIndex to ScenePointTrans, and does
 * nothing when no transform is assigned.
 */
using UnityEngine;

public class ScenePosPlay : MonoBehaviour {

    public Transform     ScenePointTrans = null;
    public int          ScenePointIndex = 0;

	// Use this for initialization
	void Start () {
        if (null != ScenePointTrans) {
            int nPointIndex = ScenePointIndex;
            DMRole role = null;
            int roleIndex = 0;
            // The scan stops at the first index for which GetRole returns null.
            while ((role = DMSceneInterface.GetRole(roleIndex++)) != null) {
                if (role.GetPosIndex() == nPointIndex
                    && role.IsValid() && role.IsEnable()) {
                    role.SetAttachTransform(ScenePointTrans);
                }
            }
        }
	}
}
