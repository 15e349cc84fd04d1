/*
 * Checks how the level manager switches scenes. Each test starts from TestHost.Fresh, creates the
 * level proxy, then calls LoadLevel or LoadLevelAsync. It then inspects the loaded scene name,
 * which objects survive, the log lines and the loadedLevel number. The first test registers a
 * scene page for song01 and checks how the page is rebuilt. The second test follows how level
 * names map to stage scenes and numbers.
 */
using UnityEngine;
using Xunit;
using ZaldaDor.Framework.Level;
using ZaldaDor.Framework.Misc;

public class LevelTests
{
    static CLevelManager Levels { get { return CLevelManager.GetInstance(); } }

    static void Proxy()
    {
        // StartFlowTests waits for an object with this name once the update hands off.
        // DontDestroyOnLoad keeps it alive through the scene loads under test.
        GameObject proxy = new GameObject("BelterioLevelProxy");
        proxy.AddComponent<UILevelProxy>();
        GameObject.DontDestroyOnLoad(proxy);
    }

    [Fact]
    public void EnteringALevelBuildsItsScenePageAfterTheOldLevelsCallbacksGo()
    {
        TestHost.Fresh();
        GameObject page = new GameObject("scene");
        TestHost.Child(page, "Stage").AddComponent<UILabel>().text = "Welcome";
        SceneOwned003 lights = TestHost.Child(page, "Lights").AddComponent<SceneOwned003>();
        MeshRenderer light = TestHost.Child(lights.gameObject, "Light").AddComponent<MeshRenderer>();
        light.sharedMaterial = new Material(Shader.Find("Lit"));
        // The same renderer appears twice in the light array. The check that no error is logged
        // after one frame runs with that duplicate in place.
        lights.m_EffectLight = new[] { light, light };
        Host.RegisterResource("Pages/song01/scene", page);
        Proxy();
        // This object belongs to the scene before the load. Unity's bool conversion in the
        // Assert.False below shows the load destroyed it.
        GameObject old = new GameObject("old");
        int shows = 0;
        // The callback is registered before the load. OnShowTime leaving the count at 0 afterwards
        // shows that the load dropped the old level's callbacks.
        CSceneEffectManager.GetInstance().RegisterShowTimeCallback(d => shows++);

        // Passed as "Song01", but the log and IsLevel use "song01". The name is lowercased, and
        // IsLevel compares case-sensitively.
        Levels.LoadLevel("Song01");

        Assert.Equal("stage1", Application.loadedLevelName);
        Assert.False(old);
        Assert.Null(GameObject.Find("Stage").transform.parent);
        Assert.True(GameObject.Find("Lights"));
        // The flag after the name is True here, with a page registered. It is False for song02 in
        // the next test, which has no page.
        Assert.Contains("Level Loaded: song01;True", Host.Logs);
        CSceneEffectManager.GetInstance().OnShowTime(1);
        Assert.Equal(0, shows);
        Assert.True(Levels.IsLevel("song01"));
        Assert.False(Levels.IsLevel("Song01"));
        // The copied page keeps its engine components' state: the light's material, the label's text.
        TestHost.Frames(1);
        Assert.DoesNotContain(Host.Logs, l => l.StartsWith("Error"));
        Assert.Equal("Welcome", GameObject.Find("Stage").GetComponent<UILabel>().text);
    }

    [Fact]
    public void StagesTakeTurnsStartAndLoadingKeepTheirNamesAndLevelsAreNumbered()
    {
        TestHost.Fresh();
        Proxy();
        Assert.Equal(0, Levels.loadedLevel);

        // LoadLevelAsync finishes after one frame. For song02 it logs both "Level Failed:
        // 0;song02" and a Loaded line with False.
        AsyncOperation op = Levels.LoadLevelAsync("Song02");
        Assert.True(Levels.EnableAutoLoad);
        TestHost.Frames(1);
        Assert.True(op.isDone);
        Assert.Equal("stage1", Application.loadedLevelName);
        Assert.Contains("Level Failed: 0;song02", Host.Logs);
        Assert.Contains("Level Loaded: song02;False", Host.Logs);
        Assert.Equal(1, Levels.loadedLevel);

        // "loading" keeps its own scene name. song03 maps to stage0 and song02 to stage1, whose
        // number is 1 on every load.
        Levels.LoadLevel("loading");
        Assert.Equal("loading", Application.loadedLevelName);
        Assert.True(Levels.EnableAutoLoad);
        Assert.Equal(2, Levels.loadedLevel);

        Levels.LoadLevel("song03");
        Assert.Equal("stage0", Application.loadedLevelName);
        Levels.LoadLevel("song02");
        Assert.Equal("stage1", Application.loadedLevelName);
        Assert.Equal(1, Levels.loadedLevel);
        Assert.Equal(4, Host.Logs.FindAll(l => l.StartsWith("Level Loaded")).Count);

        // Logs are cleared so the check below shows that loading "start" writes no line beginning
        // with "Level".
        Host.Logs.Clear();
        Levels.LoadLevel("start");
        Assert.Equal("start", Application.loadedLevelName);
        Assert.False(Levels.EnableAutoLoad);
        Assert.Equal(0, Levels.loadedLevel);
        Assert.DoesNotContain(Host.Logs, l => l.StartsWith("Level"));
    }
}
