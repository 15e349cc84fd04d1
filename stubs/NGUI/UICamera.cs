// Replacement of NGUI's UICamera (the UI input dispatcher): only whether a text input has the focus.
public static class UICamera
{
    /// <summary>
    /// True while a text input has the keyboard focus; the host sets it.
    /// </summary>
    public static bool inputHasFocus;
}
