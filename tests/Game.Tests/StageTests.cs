/*
 * Tests the scene-owned stage components: section switching, the beat-timed light effect, light
 * fading, backboard textures and ambient colour. Section events arrive either by SendMessage on
 * the stage object or through CSceneEffectManager's OnShowTime and OnDefaultTime. The tests read
 * the results from which children are active, from material properties and from
 * RenderSettings.ambientLight.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ZaldaDor.Framework;
using ZaldaDor.Framework.Misc;

public class StageTests
{
    /// <summary>
    /// Each call creates a new material with a texture and a red _Color. A change seen on one lamp
    /// therefore never comes from another lamp sharing its material.
    /// </summary>
    static MeshRenderer Lamp(GameObject parent, string name)
    {
        MeshRenderer r = TestHost.Child(parent, name).AddComponent<MeshRenderer>();
        r.sharedMaterial = new Material(Shader.Find("lamp"));
        r.sharedMaterial.mainTexture = new Texture2D(4, 4);
        r.sharedMaterial.SetColor("_Color", Color.red);
        return r;
    }

    /// <summary>
    /// Returns each renderer's activeSelf in array order.
    /// </summary>
    static bool[] On(MeshRenderer[] r) { return Array.ConvertAll(r, x => x.gameObject.activeSelf); }

    [Fact]
    public void SectionsSwitchLooksAndSolid()
    {
        TestHost.Fresh();
        GameObject stage = new GameObject("stage");
        SceneOwnedBase b = stage.AddComponent<SceneOwnedBase>();
        // The names follow the order of the field assignments below, and on() lists the active
        // children in this same order.
        GameObject[] all = Array.ConvertAll("all,start,def,show,end,fxShow,fxEnd".Split(','), n => TestHost.Child(stage, n));
        b.m_SolidAll = all[0]; b.m_SolidStart = all[1]; b.m_SolidDefault = all[2]; b.m_SolidShowTime = all[3];
        b.m_SolidEnd = all[4]; b.m_EffectShowTime = all[5]; b.m_EffectEnd = all[6];
        Func<string> on = () => string.Join(",", Array.FindAll(all, g => g.activeSelf).Select(g => g.name));
        TestHost.Frames(1);
        Assert.Equal("all,def", on());
        Assert.Equal(b.m_AmbientDefault, RenderSettings.ambientLight);

        stage.SendMessage("OnShowRoles");
        Assert.Equal("all,start", on());
        Assert.Equal(b.m_AmbientStart, RenderSettings.ambientLight);
        stage.SendMessage("OnEndShowRoles");
        Assert.Equal(b.m_AmbientDefault, RenderSettings.ambientLight);
        // DisableSolid turns every section object off. EnableSolid brings back the current
        // section, which is still start here.
        b.DisableSolid();
        Assert.Equal("", on());
        b.EnableSolid();
        Assert.Equal("all,start", on());

        // The manager's show-time call reaches the stage with no SendMessage.
        CSceneEffectManager.GetInstance().OnShowTime(8f);
        Assert.Equal("all,show,fxShow", on());
        stage.SendMessage("OnSceneDanceEnded");
        Assert.Equal("all,end,fxEnd", on());
        // Once ended, a section callback changes the look; a solid toggle brings the end back.
        CSceneEffectManager.GetInstance().OnDefaultTime(8f);
        Assert.Equal("all,def", on());
        b.DisableSolid();
        b.EnableSolid();
        Assert.Equal("all,end,fxEnd", on());

        // After OnLevelLoadBefore, manager callbacks no longer reach this stage, so show time
        // leaves the end look in place.
        DMGameInterface.OnLevelLoadBefore("next");
        CSceneEffectManager.GetInstance().OnShowTime(8f);
        Assert.Equal("all,end,fxEnd", on());
    }

    [Fact]
    public void LightEffectCyclesOnTheBeatAndHidesAtShowTime()
    {
        TestHost.Fresh();
        DMGameInterface.SetCurMusicBpm(60);
        GameObject fx = new GameObject("fx");
        MeshRenderer[] r = new MeshRenderer[6];
        for (int i = 0; i < 6; i++)
            r[i] = Lamp(fx, "object0" + (i + 1));
        fx.AddComponent<SceneLightEffect>();
        TestHost.Frames(1);
        // Default time shows all six lamps before the beat cycle starts.
        CSceneEffectManager.GetInstance().OnDefaultTime(8f);
        Assert.DoesNotContain(false, On(r));
        Material mat = r[5].sharedMaterial;

        // 60 bpm: a 3 s cycle; at 0.5 s a half of blue to green, every third object from the second.
        Host.Step(0.5f);
        Assert.Equal(new[] { false, true, false, false, true, false }, On(r));
        Assert.Equal(0.5f, mat.GetColor("_Color").g, 3);
        Assert.Equal(1f, mat.GetFloat("_Scale"), 3);
        // After 2.1 s in total, the lit set has moved to the first and fourth objects.
        Host.Step(1.6f);
        Assert.Equal(new[] { true, false, false, true, false, false }, On(r));

        CSceneEffectManager.GetInstance().OnShowTime(8f);
        // Ten frames after show time, every lamp is hidden.
        TestHost.Frames(10);
        Assert.DoesNotContain(true, On(r));
    }

    [Fact]
    public void LightsFadeInTurn()
    {
        TestHost.Fresh();
        GameObject go = new GameObject("s3");
        MeshRenderer[] l = { Lamp(go, "a"), Lamp(go, "b"), Lamp(go, "c") };
        go.AddComponent<SceneOwned003>().m_EffectLight = l;
        Host.Step(0.5f);
        // Light 0 fades in, light 2 before it fades out; both materials seeded alike.
        Assert.Equal(new[] { true, false, true }, On(l));
        foreach (MeshRenderer m in new[] { l[0], l[2] })
        {
            Assert.Equal(Color.red, m.sharedMaterial.GetColor("_Color"));
            Assert.Equal(1.5f, m.sharedMaterial.GetFloat("_Scale"));
            Assert.Equal(0.75f, m.sharedMaterial.GetFloat("_Alpha"), 4);
        }
        // After 1.5 s in total, the fade has moved along by one light: lights 0 and 1 are on and
        // light 2 is off.
        Host.Step(1.0f);
        Assert.Equal(new[] { true, true, false }, On(l));
    }

    [Fact]
    public void BackBoardTexturesAreLocalizedAndPackageFirst()
    {
        string root = TestHost.Fresh();
        // The language picks the folder used for both lookups. _MainTex comes from the registered
        // 8-wide resource (0_a). _NextTex comes from the package file 0_b.png, whose height the
        // test expects to be 32.
        new GameObject("loc").AddComponent<Localization>().currentLanguage = "English";
        Host.RegisterResource("English/scene/0_a", new Texture2D(8, 8));
        Directory.CreateDirectory(root + "/fitfunres/UI/English/scene");
        byte[] png = new byte[24];
        png[1] = (byte)'P'; png[2] = (byte)'N'; png[3] = (byte)'G'; png[23] = 32;
        File.WriteAllBytes(root + "/fitfunres/UI/English/scene/0_b.png", png);
        // The package has to be indexed before the component activates, or the file would not be
        // found.
        DMResourceInterface.OnInitDynamicPkgResource();

        GameObject go = new GameObject("s0");
        // The object starts inactive so that its fields are set before activation runs the
        // component's startup.
        go.SetActive(false);
        SceneOwned000 s = go.AddComponent<SceneOwned000>();
        s.m_renderBackBoard = Lamp(go, "board");
        // The board starts hidden; the test expects the component to show it again.
        s.m_renderBackBoard.gameObject.SetActive(false);
        go.SetActive(true);
        Material m = s.m_renderBackBoard.sharedMaterial;
        Assert.Equal(8, m.GetTexture("_MainTex").width);
        Assert.Equal(32, m.GetTexture("_NextTex").height);
        Assert.True(s.m_renderBackBoard.gameObject.activeSelf);
    }

    [Fact]
    public void AmbientFollowsTheFieldWhileAnimated()
    {
        TestHost.Fresh();
        RenderSettings.ambientLight = Color.red;
        GameObject go = new GameObject("amb");
        SceneAmbient a = go.AddComponent<SceneAmbient>();
        Animation anim = go.GetComponent<Animation>();
        TestHost.Frames(1);
        // On the first frame, the field picks up the current ambient colour. Changing the field
        // has no effect until an animation plays, and from then on the ambient follows the field.
        Assert.Equal(Color.red, a.m_AmbientColor);
        a.m_AmbientColor = Color.green;
        TestHost.Frames(1);
        Assert.Equal(Color.red, RenderSettings.ambientLight);
        anim.AddClip(new AnimationClip { length = 1f }, "glow");
        anim.Play("glow");
        TestHost.Frames(1);
        Assert.Equal(Color.green, RenderSettings.ambientLight);
    }
}
