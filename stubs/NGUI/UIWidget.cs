// Replacement of NGUI's UIWidget (base of the drawn widgets): the pivot and the tint that the game sets.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    /// <summary>
    /// The point of the widget that its position refers to.
    /// </summary>
    public enum Pivot
    {
        TopLeft,
        TopRight,
        Center,
    }

    public Pivot pivot = Pivot.Center;
    public Color color = new Color(1f, 1f, 1f, 1f);
}
