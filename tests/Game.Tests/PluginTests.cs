/*
 * Drives the platform plugin wrappers, with their settings supplied through environment variables.
 * Each test sets the variables it needs after TestHost.Fresh and clears them at the end by setting
 * null. Fresh resets the game's static fields but leaves the process environment untouched. The
 * aliased Loc, Share and Tool classes expose static counters and lists, which the tests read to
 * confirm that a plugin call happened.
 */
using System.IO;
using UnityEngine;
using Xunit;
using ZaldaDor.Framework.Plugin;
using static System.Environment;
using Loc = com.plugin.location.LocationService;
using Share = cn.sharesdk.onekeyshare.ShareMgr;
using Tool = com.plugin.systemtool.SystemTool;
using State = CUIResWWW.CUIResWWWState;

/// <summary>
/// Receives the completion message that PlayRecAudio sends to the object and method named in the
/// call. done keeps the path it was given.
/// </summary>
public class RecListener : MonoBehaviour
{
    public string done;
    void OnDone(string path) { done = path; }
}

public class PluginTests
{
    [Fact]
    public void ConfigGivesSettingsOrDefaults()
    {
        TestHost.Fresh();
        SetEnvironmentVariable("cfgS", "abc");
        SetEnvironmentVariable("cfgN", "42");
        CPluginConfig cfg = CPluginConfig.getInstance();
        Assert.Equal("abc", cfg.GetConfigString("cfgS", "d"));
        Assert.Equal(42, cfg.GetConfigInt("cfgN", 7));
        Assert.Equal(7, cfg.GetConfigInt("cfgMissing", 7));
        // A value that is not a number, such as "abc", also falls back to the default 7.
        Assert.Equal(7, cfg.GetConfigInt("cfgS", 7));
        SetEnvironmentVariable("cfgS", null);
        SetEnvironmentVariable("cfgN", null);
    }

    [Fact]
    public void LocationStartsReportsAndStops()
    {
        TestHost.Fresh();
        SetEnvironmentVariable("latitude", "31.25");
        SetEnvironmentVariable("longitude", "121.5");
        CLocationPlugin loc = CLocationPlugin.GetInstance();
        Assert.True(loc.InitLocation());
        Assert.Equal(enumLocationState.enumLocationStatus_Running, loc.GetState());
        Assert.Equal(31.25, loc.GetLatitude());
        Assert.Equal(121.5, loc.GetLongtitude());
        loc.StopLocation();
        Assert.Equal(enumLocationState.enumLocationStatus_Stopped, loc.GetState());
        // The check is relative to the current count, so it holds whatever value the counter
        // starts with.
        int opened = Loc.s_settingOpenCount;
        loc.OpenSetting();
        Assert.Equal(opened + 1, Loc.s_settingOpenCount);
        SetEnvironmentVariable("latitude", null);
        SetEnvironmentVariable("longitude", null);
    }

    [Fact]
    public void RecorderRecordsAndPlaysBack()
    {
        TestHost.Fresh();
        string file = Application.persistentDataPath + "/voice.wav";
        RecListener listener = new GameObject("Listener").AddComponent<RecListener>();
        CRecorder rec = CRecorder.GetInstance();
        Assert.True(rec.StartRecord(file));
        // Sleeping 300 ms before stopping makes StopRecord report at least 0.3 s, the lower bound
        // asserted.
        System.Threading.Thread.Sleep(300);
        Assert.InRange(rec.StopRecord(), 0.3f, 5f);
        Assert.True(File.Exists(file));

        rec.PlayRecAudio(file, "Listener", "OnDone");
        // Playback is stopped right after it starts. The wait and the frame steps then show that a
        // stopped playback never sends OnDone.
        rec.StopRecAudio();
        System.Threading.Thread.Sleep(600);
        TestHost.Frames(2);
        Assert.Null(listener.done);
        Assert.True(rec.PlayRecAudio(file, "Listener", "OnDone"));
        // Until steps frames until the second, uninterrupted playback delivers OnDone with the
        // file path.
        Assert.True(TestHost.Until(() => listener.done == file));
    }

    [Fact]
    public void ShareHidesTheObjectForTheScreenshotAndSharesOnce()
    {
        string root = TestHost.Fresh();
        Share.s_shared.Clear();
        GameObject ui = new GameObject("ui");
        // The object is hidden while the screenshot is taken and shown again within three frames.
        // Exactly one share is expected, keyed by the screenshot path in the user folder.
        CShareApi.GetInstance().ScreenShotShare(ui, "my dance");
        Assert.False(ui.activeSelf);
        TestHost.Frames(3);
        Assert.True(ui.activeSelf);
        var shared = Assert.Single(Share.s_shared);
        Assert.Equal(root + "/screencapture.png", shared.Key);
        Assert.Equal("my dance", shared.Value);
    }

    [Fact]
    public void UpdaterUsesStreamVersionAppVersionAndRestart()
    {
        string root = TestHost.Fresh();
        SetEnvironmentVariable("BelterioGetStreamVersion", "5");
        SetEnvironmentVariable("appVersion", "3.1");
        SetEnvironmentVariable("resProxy", "http://127.0.0.1:1/{0}/proxy.txt");
        // The folder exists before GetInstance, so the check below shows that getting the instance
        // removes fitfunres/UI. The stream version 5 becomes LocalResVersion.
        Directory.CreateDirectory(root + "/fitfunres/UI");
        CUIResWWW www = CUIResWWW.GetInstance();
        Assert.Equal(5, CUIResVersionCfg.GetInstance().LocalResVersion);
        Assert.False(Directory.Exists(root + "/fitfunres/UI"));
        // The {0} in the proxy template is replaced by appVersion, giving "3.1" in the path.
        Assert.Equal("http://127.0.0.1:1/3.1/proxy.txt", www.PopProxyUrl());

        // The code version changes between two checks: the app restarts.
        int restarts = Tool.s_restartCount;
        // Each check runs until it reaches the End state. The lambda calls OnTick itself because
        // Until only steps the host. Across two checks with different code versions, exactly one
        // restart is expected.
        foreach (string code in new[] { "a", "b" })
        {
            CUIResVersionCfg.GetInstance().LocalCodeVersion = code;
            www.StartCheck("http://127.0.0.1:1/ver.txt,http://127.0.0.1:1/res/");
            Assert.True(TestHost.Until(() => { www.OnTick(); return www.GetCheckState() == State.CUIResWWWState_End; }));
        }
        Assert.Equal(restarts + 1, Tool.s_restartCount);
        foreach (string key in new[] { "BelterioGetStreamVersion", "appVersion", "resProxy" })
            SetEnvironmentVariable(key, null);
    }
}
