using UnityEngine;

/// <summary>
/// When attached to a button, will tell it to activate when the chosen key is pressed on the keyboard.
/// </summary>

[AddComponentMenu("Game/UI/Button Key Binding")]
public class UIButtonKeyBinding : MonoBehaviour
{
	public KeyCode keyCode;

	void Update ()
	{
		// Keys are ignored while an input field has focus, so typing does not press buttons.
		if (!UICamera.inputHasFocus)
		{
			if (keyCode == KeyCode.None) return;

			// Key down sends a press. Key up sends a release and then a click, in the same order a
			// mouse click produces. Each message reaches every component on this object.
			if (Input.GetKeyDown(keyCode)) SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			if (Input.GetKeyUp(keyCode)) SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			if (Input.GetKeyUp(keyCode)) SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
	}
}
