/*
 * Reads the scene ambient colour into m_AmbientColor at Start, then writes the field back to the
 * ambient light each LateUpdate, but only while the required Animation is playing.
 */
using UnityEngine;
using ZaldaDor.Framework;

[RequireComponent(typeof(Animation))]
public class SceneAmbient : MonoBehaviour
{
    public Color m_AmbientColor;

    void Start()
    {
        m_AmbientColor = RenderSettings.ambientLight;
    }
    void LateUpdate()
    {
        Animation ani = this.transform.GetComponent<Animation>();
        if ( null == ani || !ani.isPlaying)
            return;

        RenderSettings.ambientLight = m_AmbientColor;
    }
}
