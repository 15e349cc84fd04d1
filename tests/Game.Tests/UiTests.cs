/*
 * Covers the widget and UI helper components. Each test builds objects by hand after
 * TestHost.Fresh and steps frames with Frames so that tweens and timers advance.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Records press and click messages in the order they arrive, so key binding can be checked as a
/// sequence.
/// </summary>
public class KeyProbe : MonoBehaviour
{
    public List<string> got = new List<string>();
    void OnPress(bool down) { got.Add("press " + down); }
    void OnClick() { got.Add("click"); }
}

public class UiTests
{
    [Fact]
    public void ButtonTintsOnHoverAndPressOnlyWhileEnabled()
    {
        TestHost.Fresh();
        GameObject go = new GameObject("btn");
        UISprite sprite = go.AddComponent<UISprite>();
        go.AddComponent<Collider>();
        UIButton btn = go.AddComponent<UIButton>();
        TestHost.Frames(1);
        btn.OnHover(true);
        // Six frames at 1/30 s are enough for the tint to reach the hover colour.
        TestHost.Frames(6);
        Assert.Equal(btn.hover, sprite.color);

        // Disabling turns the sprite grey at once. Hover and press are then ignored, so it stays
        // grey.
        btn.isEnabled = false;
        Assert.Equal(Color.grey, sprite.color);
        btn.OnHover(true);
        btn.OnPress(true);
        TestHost.Frames(6);
        Assert.Equal(Color.grey, sprite.color);

        // Re-enabling sets white at once, before any press.
        btn.isEnabled = true;
        Assert.Equal(Color.white, sprite.color);
        btn.OnPress(true);
        TestHost.Frames(6);
        Assert.Equal(btn.pressed, sprite.color);

        // No collider: disabled from the start, for good.
        GameObject bare = new GameObject("bare");
        UISprite s2 = bare.AddComponent<UISprite>();
        // A button with no collider stays grey even after isEnabled is set to true.
        bare.AddComponent<UIButton>().isEnabled = true;
        Assert.Equal(Color.grey, s2.color);
    }

    [Fact]
    public void ActivateShowsTargetAndHidesItAfterTheTime()
    {
        TestHost.Fresh();
        GameObject target = new GameObject("target");
        target.SetActive(false);
        UIButtonActivate act = new GameObject("btn").AddComponent<UIButtonActivate>();
        act.target = target;
        act.SendMessage("OnClick");
        Assert.True(target.activeSelf);
        // Four steps of 0.25 s (1.0 s) still show the target, and the fifth (1.25 s) hides it. The
        // default hide time therefore falls in that gap.
        TestHost.Frames(4, 0.25f);
        Assert.True(target.activeSelf);
        TestHost.Frames(1, 0.25f);
        Assert.False(target.activeSelf);

        // With the OnPress trigger, a click does nothing. An auto-hide time of 0 keeps the target
        // shown through 60 frames.
        act.trigger = UIButtonActivate.ActiveTrigger.OnPress;
        act.SendMessage("OnClick");
        Assert.False(target.activeSelf);
        act.f_AutoHideTime = 0;
        act.SendMessage("OnPress", true);
        TestHost.Frames(60);
        Assert.True(target.activeSelf);
    }

    [Fact]
    public void KeySendsPressReleaseAndClickUnlessInputHasFocus()
    {
        TestHost.Fresh();
        GameObject go = new GameObject("btn");
        go.AddComponent<UIButtonKeyBinding>().keyCode = KeyCode.Space;
        KeyProbe probe = go.AddComponent<KeyProbe>();
        Host.SetKey(KeyCode.Space, true);
        // The key is held for two frames and released for two. A click follows the release, giving
        // the three entries in order.
        TestHost.Frames(2);
        Host.SetKey(KeyCode.Space, false);
        TestHost.Frames(2);
        Assert.Equal(new[] { "press True", "press False", "click" }, probe.got);

        // While an input field has focus, the key sends nothing, so the count stays at 3. The flag
        // is cleared afterwards.
        UICamera.inputHasFocus = true;
        Host.SetKey(KeyCode.Space, true);
        TestHost.Frames(1);
        Host.SetKey(KeyCode.Space, false);
        TestHost.Frames(1);
        UICamera.inputHasFocus = false;
        Assert.Equal(3, probe.got.Count);
    }

    [Fact]
    public void LanguageChoiceLoadsThatLanguagesTexture()
    {
        string root = TestHost.Fresh();
        Localization loc = new GameObject("loc").AddComponent<Localization>();
        // The null entry is skipped in the popup's items.
        loc.languages = new[] { new TextAsset("a = b") { name = "English" }, null, new TextAsset("a = c") { name = "German" } };
        loc.currentLanguage = "English";
        UIPopupList list = new GameObject("list").AddComponent<UIPopupList>();
        list.gameObject.AddComponent<LanguageSelection>();
        TestHost.Frames(1);
        Assert.Equal(new[] { "English", "German" }, list.items);
        list.selection = "German";
        Assert.Equal("German", loc.currentLanguage);

        Texture2D fromRes = new Texture2D(8, 8);
        Host.RegisterResource("German/title", fromRes);
        GameObject go = new GameObject("title");
        // The object stays inactive until m_ResourcePath is set. Activation then swaps the
        // UISprite for a UITexture with the same pivot, loaded from the German resource.
        go.SetActive(false);
        go.AddComponent<UISprite>().pivot = UIWidget.Pivot.TopLeft;
        resLocalization res = go.AddComponent<resLocalization>();
        res.m_ResourcePath = "title";
        go.SetActive(true);
        Assert.Null(go.GetComponent<UISprite>());
        UITexture tex = go.GetComponent<UITexture>();
        Assert.Equal(UIWidget.Pivot.TopLeft, tex.pivot);
        Assert.Same(fromRes, tex.mainTexture);

        // The downloaded package wins over Resources once it is indexed.
        Directory.CreateDirectory(root + "/fitfunres/UI/German");
        byte[] png = System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAAE");
        File.WriteAllBytes(root + "/fitfunres/UI/German/title.png", png);
        // The package must be indexed before ChangePath, so that the file is seen instead of the
        // registered resource.
        DMResourceInterface.OnInitDynamicPkgResource();
        res.ChangePath("title");
        Assert.Equal(new Vector3(3, 4, 1), go.transform.localScale);

        MeshRenderer mr = new GameObject("r").AddComponent<MeshRenderer>();
        mr.sharedMaterial = new Material(Shader.Find("Diffuse"));
        resLocalization r2 = mr.gameObject.AddComponent<resLocalization>();
        // With m_IsRenderer set, the texture goes onto the renderer's material and its shader is
        // kept.
        r2.m_IsRenderer = true;
        r2.ChangePath("title");
        Assert.Equal("Diffuse", mr.sharedMaterial.shader.name);
        Assert.Equal(4, mr.sharedMaterial.mainTexture.height);
    }

    [Fact]
    public void UIAnimScrollsMeshOrSkinnedMeshTexture()
    {
        TestHost.Fresh();
        GameObject go = new GameObject("m");
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = new Material(Shader.Find("x")) { mainTexture = new Texture2D(2, 2) { wrapMode = TextureWrapMode.Clamp } };
        SkinnedMeshRenderer sk = go.AddComponent<SkinnedMeshRenderer>();
        sk.sharedMaterial = new Material(Shader.Find("x"));
        UIAnim anim = go.AddComponent<UIAnim>();
        // The second object below shows a default x speed of 1 per second (0.25 after 0.25 s).
        // Here 1.5 s gives x 1.5 and y -1.5, and the expected (0.5, 0.5) shows the offsets wrapped
        // into 0 to 1.
        anim.fSpeedY = -1f;
        TestHost.Frames(3, 0.5f);
        Assert.Equal(new Vector2(0.5f, 0.5f), mr.material.GetTextureOffset("_MainTex"));
        Assert.Equal(TextureWrapMode.Repeat, mr.material.mainTexture.wrapMode);
        // When both renderers are on one object, only the mesh renderer's texture scrolls.
        Assert.Equal(new Vector2(0, 0), sk.material.GetTextureOffset("_MainTex"));

        GameObject g2 = new GameObject("s");
        SkinnedMeshRenderer sk2 = g2.AddComponent<SkinnedMeshRenderer>();
        sk2.sharedMaterial = new Material(Shader.Find("x"));
        // On an object with only a skinned mesh, that renderer scrolls, and texName selects
        // _Detail.
        g2.AddComponent<UIAnim>().texName = "_Detail";
        TestHost.Frames(1, 0.25f);
        Assert.Equal(new Vector2(0.25f, 0f), sk2.material.GetTextureOffset("_Detail"));
    }

    [Fact]
    public void TipsHelperTurnsFramesAndMovesOnClick()
    {
        TestHost.Fresh();
        GameObject go = new GameObject("tips");
        CDownloadPlayTips tips = go.AddComponent<CDownloadPlayTips>();
        GameObject av = tips.m_avatarRoot = TestHost.Child(go, "avatar");
        UITexture tex = tips.m_avatar = av.AddComponent<UITexture>();
        UILabel label = tips.m_textLabel = TestHost.Child(go, "label").AddComponent<UILabel>();
        tips.m_textures = new[] { new Texture2D(1, 1), new Texture2D(2, 2) };
        tips.m_posArray = new[] { TestHost.Child(go, "p0").transform, TestHost.Child(go, "p1").transform };
        tips.m_posArray[0].localPosition = new Vector3(-100, 0, 0);
        tips.m_posArray[1].localPosition = new Vector3(100, 0, 0);
        // The first 0.05 s frame shows the first tip and texture. The next frame advances the
        // avatar to the second texture.
        TestHost.Frames(1, 0.05f);
        Assert.Equal("Tap me while the update downloads!", label.text);
        Assert.Same(tips.m_textures[0], tex.mainTexture);
        TestHost.Frames(1, 0.05f);
        Assert.Same(tips.m_textures[1], tex.mainTexture);

        // A click moves the avatar to the next position (x 100), shows the next tip and sets the
        // label pivot to TopRight. The avatar alpha fades back to 1: 0.46 after 0.1 s, and full
        // after 0.4 s.
        av.SendMessage("OnClick");
        Assert.Equal(100, av.transform.localPosition.x);
        Assert.Equal("Hit the arrows in time with the music.", label.text);
        Assert.Equal(UIWidget.Pivot.TopRight, label.pivot);
        TestHost.Frames(1, 0.1f);
        Assert.Equal(0.46f, tex.color.a, 3);
        TestHost.Frames(3, 0.1f);
        Assert.Equal(1f, tex.color.a);

        // A second click wraps back to position 0 (x -100), with the label placed at -104 and the
        // next tip shown.
        av.SendMessage("OnClick");
        Assert.Equal(-100, av.transform.localPosition.x);
        Assert.Equal(-104, label.transform.localPosition.x);
        Assert.Equal("Longer combos give more points.", label.text);
    }
}
