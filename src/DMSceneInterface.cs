using UnityEngine;

public class DMSceneInterface
{
    /// <summary>
    /// The index-th dancer on an active object, in the order the dancers were created; null past
    /// the end.
    /// </summary>
    public static DMRole GetRole(int index)
    {
        int activeIndex = 0;
        for (int i = 0; i < DMRole.s_roles.Count; i++)
        {
            DMRole role = DMRole.s_roles[i];
            if (null != role && role.gameObject.activeInHierarchy)
            {
                if (activeIndex == index)
                {
                    return role;
                }
                activeIndex++;
            }
        }
        return null;
    }

    /// <summary>
    /// The bone at path below t, or below its nearest parent that has it; null when none has it.
    /// </summary>
    public static Transform TryGetBoneTransform(Transform t, string path)
    {
        for (Transform cur = t; null != cur; cur = cur.parent)
        {
            Transform bone = cur.Find(path);
            if (null != bone)
            {
                return bone;
            }
        }
        return null;
    }
}
