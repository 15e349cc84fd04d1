// Replacement of NGUI's UIButtonColor (base of UIButton): tints the target widget on hover and press.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    const float c_duration = 0.15f;

    /// <summary>
    /// The object whose widget is tinted; this object when not set.
    /// </summary>
    public GameObject tweenTarget;
    public Color hover = new Color(0.9f, 0.8f, 0.6f, 1f);
    public Color pressed = new Color(0.7f, 0.6f, 0.45f, 1f);
    /// <summary>
    /// The target widget's colour when the setup ran; the colour the button goes back to.
    /// </summary>
    public Color defaultColor = new Color(1f, 1f, 1f, 1f);

    protected bool mStarted = false;

    void Awake()
    {
        if (tweenTarget == null)
        {
            tweenTarget = gameObject;
        }
    }

    void Start()
    {
        if (!mStarted)
        {
            mStarted = true;
            Init();
        }
    }

    protected virtual void Init()
    {
        if (tweenTarget == null)
        {
            tweenTarget = gameObject;
        }
        UIWidget widget = tweenTarget.GetComponent<UIWidget>();
        if (widget != null)
        {
            defaultColor = widget.color;
        }
    }

    /// <summary>
    /// A button enabled again goes back to its default colour.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (mStarted && tweenTarget != null)
        {
            TweenColor.Begin(tweenTarget, c_duration, defaultColor);
        }
    }

    public virtual void OnHover(bool isOver)
    {
        _TweenTo(isOver ? hover : defaultColor);
    }

    public virtual void OnPress(bool isPressed)
    {
        _TweenTo(isPressed ? pressed : defaultColor);
    }

    void _TweenTo(Color c)
    {
        if (!mStarted)
        {
            mStarted = true;
            Init();
        }
        TweenColor.Begin(tweenTarget, c_duration, c);
    }
}
