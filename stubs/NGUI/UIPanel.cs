// Replacement of NGUI's UIPanel: the clip rectangle of the widgets below it.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    /// <summary>
    /// Clip rectangle: x, y centre and z, w width and height.
    /// </summary>
    public Vector4 clipRange;
}
