using UnityEngine;

/// <summary>
/// This script, when attached to an object, will tint all children widgets to the specified color when the mouse hovers over it.
/// Note that unlike UIImageButton, this script requires no extra setup other than to be attached to a collider-enabled object.
/// </summary>
[AddComponentMenu("NGUI/Interaction/Button")]
public class UIButton : UIButtonColor
{
    /// <summary>
    /// Tween color for the disabled state.
    /// </summary>
    public Color disabledColor = Color.grey;

    protected override void OnEnable()
    {
        // A button that is disabled when it is enabled skips the base setup and shows
        // disabledColor straight away.
        if (isEnabled)
        {
            base.OnEnable();
        }
        else
        {
            UpdateColor(false, true);
        }
    }

    override public void OnHover(bool isOver)
    {
        // Hover is ignored while disabled, so the grey tint is not replaced.
        if (isEnabled)
        {
            base.OnHover(isOver);
        }
    }

    override public void OnPress(bool isPressed)
    {
        if (isEnabled)
        {
            base.OnPress(isPressed);
        }
    }

    /// <summary>
    /// Convenience function to determine if this button has been enabled.
    /// </summary>
    public bool isEnabled
    {
        // The button counts as enabled only if it has a Collider and that Collider is enabled. A
        // missing collider reads as disabled.
        get
        {
            Collider col = GetComponent<Collider>();
            return (col && col.enabled);
        }
        set
        {
            Collider col = GetComponent<Collider>();
            // Without a collider nothing changes. The color is only updated when the state
            // actually flips.
            if (!col)
            {
                return;
            }
            if (col.enabled != value)
            {
                col.enabled = value;
                UpdateColor(value, true);
            }
        }
    }

    /// <summary>
    /// Update the button's color to either enabled or disabled.
    /// </summary>
    public void UpdateColor(bool shouldBeEnabled, bool immediate)
    {
        if (tweenTarget)
        {
            // Runs the base setup once if it has not run yet, before defaultColor is read.
            if (!mStarted)
            {
                mStarted = true;
                Init();
            }

            Color c = shouldBeEnabled ? defaultColor : disabledColor;
            TweenColor tc = TweenColor.Begin(tweenTarget, 0.15f, c);

            // The tween is jumped to its end color and stopped, so the change shows this frame
            // without the 0.15 second fade.
            if (immediate)
            {
                tc.color = c;
                tc.enabled = false;
            }
        }
    }
}
