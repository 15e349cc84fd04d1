/*
 * On start, shows SceneTarget only when the first role at ScenePointIndex matches AsMale and is
 * valid and enabled, and hides it otherwise.
 */
using UnityEngine;

public class SceneSexPlay : MonoBehaviour {

    public Transform    SceneTarget = null;
    public int          ScenePointIndex = 0;
    public bool         AsMale = false;

	// Use this for initialization
	void Start () {
        if (null == SceneTarget) {
            return;
        }

        int nPointIndex = ScenePointIndex;
        DMRole role = null;
        int roleIndex = 0;
        while ((role = DMSceneInterface.GetRole(roleIndex++)) != null) {
            // Only the first role at the point decides, because of the break below; if no role
            // stands there, the target's active state is left unchanged.
            if (role.GetPosIndex() == nPointIndex) {

                bool bActive = false;
                if (AsMale == role.IsMale()
                    && role.IsValid() && role.IsEnable())
                    bActive = true;
                else
                    bActive = false;

                if (null != SceneTarget)
                    SceneTarget.gameObject.SetActive(bActive);

                break;
            }
        }
	}
}
