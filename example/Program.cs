// The start: plays the engine's part and no more. It registers the two UI prefabs that the start
// loads, builds the start object as the start scene holds it (CDebugInv and a disabled UIGameStarter),
// runs the frame loop, clicks the channel named on the command line and the confirm box's OK, and
// prints the page's texts and each state until the level hand-off.
// Usage: Example <channel name> [user data folder]
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Makes a named object under parent; nested calls build paths such as root/UI Root
    /// (2D)/Camera.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    /// <summary>
    /// Builds the two object trees with their UI parts wired into the fields, and registers them
    /// under "Features/root" and "Features/res/WndMsgBox". Main calls it before the start object
    /// exists.
    /// </summary>
    public static void RegisterPrefabs()
    {
        GameObject root = new GameObject("root");
        GameObject camera = Child(Child(root, "UI Root (2D)"), "Camera");
        UIGameUpdate page = root.AddComponent<UIGameUpdate>();
        page.m_labelText = Child(camera, "Text").AddComponent<UILabel>();
        page.m_sizeText = Child(camera, "Size").AddComponent<UILabel>();
        page.m_panelClipStep = Child(camera, "Panel").AddComponent<UIPanel>();
        // The bar is a child of the panel and is scaled to 800 by 20.
        page.m_spriteStep = Child(page.m_panelClipStep.gameObject, "Bar").AddComponent<UITexture>();
        page.m_spriteStep.transform.localScale = new Vector3(800, 20, 1);
        Host.RegisterResource("Features/root", root);

        GameObject box = new GameObject("WndMsgBox");
        UISimpleMsgBox msgBox = box.AddComponent<UISimpleMsgBox>();
        msgBox.m_label = Child(box, "Label").AddComponent<UILabel>();
        msgBox.m_labelConfirm = Child(box, "Confirm").AddComponent<UILabel>();
        Host.RegisterResource("Features/res/WndMsgBox", box);
    }

    static int Main(string[] args)
    {
        // Without an argument, the channel is empty and matches only a button whose value is
        // empty.
        string channel = args.Length > 0 ? args[0] : string.Empty;
        // The default "userdata" is taken relative to the current folder and made absolute.
        Host.PersistentDataPath = Path.GetFullPath(args.Length > 1 ? args[1] : "userdata");
        RegisterPrefabs();

        GameObject start = new GameObject("start");
        start.AddComponent<CDebugInv>();
        start.AddComponent<UIGameStarter>().enabled = false;

        // The last printed values, so each line is printed only when its text changes.
        string lastText = null, lastSize = null, lastButtons = null;
        CUIResWWW.CUIResWWWState lastState = CUIResWWW.CUIResWWWState.CUIResWWWState_None;
        bool clicked = false;
        // 60 * 120 = 7200 steps of 1/60 s, which is 120 s of frame time; running out returns 1.
        for (int frame = 0; frame < 60 * 120; frame++)
        {
            Host.Step(1.0f / 60);
            // 5 ms a frame lets real time pass for the worker threads, at least 36 s over all 7200
            // frames.
            System.Threading.Thread.Sleep(5);

            string buttons = string.Join(" | ", Host.Buttons.ConvertAll(b => b.Value));
            // Printed only when buttons exist and the joined list differs from the last one
            // printed.
            if (0 < Host.Buttons.Count && buttons != lastButtons)
                Console.WriteLine("[channels] " + (lastButtons = buttons));
            foreach (var button in Host.Buttons)
            {
                // clicked makes sure only the first match is clicked, once, even though the button
                // list is seen again each frame.
                if (!clicked && button.Value == channel)
                {
                    Console.WriteLine("[click] " + channel);
                    Host.Click(button.Key.center);
                    clicked = true;
                }
            }

            // The page is looked up by name each frame and is null until it exists.
            GameObject pageObject = GameObject.Find("updatePg");
            UIGameUpdate page = null != pageObject ? pageObject.GetComponent<UIGameUpdate>() : null;
            if (null != page)
            {
                if (page.m_labelText.text != lastText)
                    Console.WriteLine("[page] " + (lastText = page.m_labelText.text));
                // Empty size text is neither printed nor stored, so the same size is not printed
                // twice after it clears.
                if (page.m_sizeText.text != lastSize && !string.IsNullOrEmpty(page.m_sizeText.text))
                    Console.WriteLine("[size] " + (lastSize = page.m_sizeText.text));
                CUIResWWW.CUIResWWWState state = CUIResWWW.GetInstance().GetCheckState();
                if (state != lastState)
                    Console.WriteLine("[state] " + (int)(lastState = state) + " " + state);
            }

            // Looked up by its full path under the page. On each frame it is found, its texts are
            // printed and OnClkOK is sent.
            GameObject box = GameObject.Find("updatePg/UI Root (2D)/Camera/msgBox");
            if (null != box)
            {
                UISimpleMsgBox msgBox = box.GetComponent<UISimpleMsgBox>();
                Console.WriteLine("[box] " + msgBox.m_label.text + " [" + msgBox.m_labelConfirm.text + "]");
                Console.WriteLine("[click] " + msgBox.m_labelConfirm.text);
                box.SendMessage("OnClkOK");
            }

            // The hand-off counts as done once an object with this name exists; the exit code is
            // 0.
            if (null != GameObject.Find("BelterioLevelProxy"))
            {
                Console.WriteLine("[level] hand-off to level '" + ZaldaDor.Framework.Level.CLevelManager.GetInstance().loadedLevelName + "'");
                return 0;
            }
        }
        Console.WriteLine("[level] no hand-off");
        return 1;
    }
}
