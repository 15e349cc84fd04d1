/*
 * These tests run the hot-update start (UIGameStarter) against the CdnServer fixture, with
 * resProxy naming the proxy files to try. Fresh resets the host and sets the user and streaming
 * folders, so passing an earlier root acts as a restart. Start sets the proxy and adds the
 * starter; Box waits for the message box to be shown, and Asks builds the expected question from
 * the real size of a served file. HandOff waits for BelterioLevelProxy, running a sampler on each
 * check so progress texts and bar values can be gathered while the update runs. The tests cover a
 * first install, an update from an installed version, cancel and failed download, and a new stream
 * version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using UnityEngine;
using Xunit;
using ZaldaDor.Framework;

// The start with hot update (UIGameStarter, CUIResWWW, CUIResVersionCfg) against the update-server
// stand-in; with no channel screen the proxy gives the server's addresses.
public class HotUpdateTests : IClassFixture<CdnServer>
{
    readonly string m_url;
    public HotUpdateTests(CdnServer cdn) { m_url = cdn.Url; }

    /// <summary>
    /// Path of the message box under the update page; the question and the failure notice both use
    /// it.
    /// </summary>
    const string c_box = "updatePg/UI Root (2D)/Camera/msgBox";

    // A new user folder (or a restart in root) with its own streaming assets; the start object follows.
    string Fresh(string root = null)
    {
        string fresh = TestHost.Fresh();
        // A given root keeps the earlier files; the streaming folder always lies next to the user
        // folder.
        Host.PersistentDataPath = root ?? fresh;
        Host.StreamingAssetsPath = Host.PersistentDataPath + "-streaming";
        Program.RegisterPrefabs();
        return Host.PersistentDataPath;
    }

    void Start(string proxy)
    {
        Environment.SetEnvironmentVariable("resProxy", proxy);
        new GameObject("start").AddComponent<UIGameStarter>();
    }

    UISimpleMsgBox Box()
    {
        Assert.True(TestHost.Until(() => null != GameObject.Find(c_box) && GameObject.Find(c_box).activeSelf));
        return GameObject.Find(c_box).GetComponent<UISimpleMsgBox>();
    }

    string Asks(string file)
    {
        // The expected size comes from fetching the file and formatting its length with the same
        // ToBytesFormat, so no size is fixed in the test.
        return "Download the update (" + CUIResWWW.ToBytesFormat(new HttpClient().GetByteArrayAsync(m_url + file).Result.Length) + ")?";
    }

    static bool HandOff(Action each = null)
    {
        return TestHost.Until(() => { each?.Invoke(); return null != GameObject.Find("BelterioLevelProxy"); });
    }

    [Fact]
    public void TheStartCopiesTheStreamingAssetsUpdatesAndHandsOff()
    {
        string root = Fresh();
        Directory.CreateDirectory(Host.StreamingAssetsPath + "/a");
        File.WriteAllText(Host.StreamingAssetsPath + "/a/s.txt", "s");
        // Proxy addresses are separated by ';'; the first is missing and the update still goes
        // ahead.
        Start(m_url + "/missing.txt;" + m_url + "/proxy.txt");
        UISimpleMsgBox box = Box();
        // With nothing installed, the full zip is offered.
        Assert.Equal(Asks("/res/full/2_full.zip"), box.m_label.text);
        // The streaming assets are copied into the user folder before the question is shown.
        Assert.Equal("s", File.ReadAllText(root + "/a/s.txt"));
        UIGameUpdate page = GameObject.Find("updatePg").GetComponent<UIGameUpdate>();
        Assert.Equal("Waiting for confirmation", page.m_labelText.text);

        box.SendMessage("OnClkOK");
        HashSet<string> seen = new HashSet<string>();
        List<float> bar = new List<float>();
        Assert.True(HandOff(() =>
        {
            seen.Add(page.m_labelText.text);
            seen.Add(page.m_sizeText.text);
            bar.Add(page.m_panelClipStep.clipRange.z);
        }));
        long codeLen = new FileInfo(typeof(CDebugInv).Assembly.Location).Length;
        Assert.Superset(new HashSet<string> { "Downloading code", "Unpacking all resources", "Starting the game" }, seen);
        Assert.Contains(seen, t => t.StartsWith("Downloading all resources."));
        // The reported code size equals the test assembly's length, so that is the code file being
        // downloaded.
        Assert.Contains(seen, t => t.StartsWith("Size " + CUIResWWW.ToBytesFormat(codeLen) + ", speed "));
        // A bar value strictly between 1 and 800 shows partial progress; the last value, 800, is
        // the full bar.
        Assert.Contains(bar, z => 1 < z && z < 800);
        Assert.Equal(800, bar[bar.Count - 1]);

        // After loading the code, the module manager's private module is a CModuleAssembly.
        Assert.IsType<CModuleAssembly>(typeof(CModuleManager).GetField("m_module", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(CModuleManager.GetInstance()));
        // The full path leaves both UI readme versions.
        Assert.True(File.Exists(root + "/fitfunres/UI/readme_v1.txt") && File.Exists(root + "/fitfunres/UI/readme_v2.txt"));
        Assert.Equal(2, CUIResVersionCfg.GetInstance().LocalResVersion);
        Assert.False(GameObject.Find("updatePg"));
    }

    [Fact]
    public void AnInstalledVersionGetsTheNextZipsOneAtATimeAndAllSurvivesARestart()
    {
        string root = Fresh();
        Directory.CreateDirectory(root + "/fitfunres");
        // Version 1001 with resources 1 and the code file already present mean only the next zip
        // is asked for.
        File.WriteAllText(root + "/fitfunres/localVer.bytes", "<root><state localCode=\"1001\" localRes=\"1\"/></root>");
        File.Copy(typeof(CDebugInv).Assembly.Location, root + "/fitfunres/belterio_dyn.bytes");
        Start(m_url + "/proxy.txt");
        UISimpleMsgBox box = Box();
        Assert.Equal(Asks("/res/2.zip"), box.m_label.text);
        box.SendMessage("OnClkOK");
        Assert.True(HandOff());
        Assert.True(File.Exists(root + "/fitfunres/UI/readme_v2.txt"));
        // Only the next zip was unpacked, so the first version's readme is absent.
        Assert.False(File.Exists(root + "/fitfunres/UI/readme_v1.txt"));
        Assert.Equal(2, CUIResVersionCfg.GetInstance().LocalResVersion);

        // The next start finds everything installed, and copies the streaming assets no more.
        Directory.CreateDirectory(Host.StreamingAssetsPath);
        File.WriteAllText(Host.StreamingAssetsPath + "/s.txt", "s");
        Fresh(root);
        Start(m_url + "/proxy.txt");
        Assert.True(HandOff());
        // With everything installed no question is shown.
        Assert.Null(GameObject.Find(c_box));
        Assert.False(File.Exists(root + "/s.txt"));
        Assert.Equal("1001", CUIResVersionCfg.GetInstance().LocalCodeVersion);
        Assert.Equal(2, CUIResVersionCfg.GetInstance().LocalResVersion);
    }

    [Fact]
    public void CancelGoesOnAndAFailedDownloadEndsInTheFailedBox()
    {
        string root = Fresh();
        Start(m_url + "/proxy.txt");
        Box().SendMessage("OnClkCancel");
        Assert.True(HandOff());
        // After cancel neither UI resources nor the code file exist.
        Assert.False(Directory.Exists(root + "/fitfunres/UI") || File.Exists(root + "/fitfunres/belterio_dyn.bytes"));

        root = Fresh();
        Start(m_url + "/proxy_nores.txt");
        Box().SendMessage("OnClkOK");
        UISimpleMsgBox box = Box();
        // After OK this proxy leads to the failure box, whose OK still goes on to the game.
        Assert.Equal("Download failed.", box.m_label.text);
        Assert.Equal("Download failed", GameObject.Find("updatePg").GetComponent<UIGameUpdate>().m_labelText.text);
        box.SendMessage("OnClkOK");
        Assert.True(HandOff());
        // The failed download leaves the resource version at 0.
        Assert.Equal(0, CUIResVersionCfg.GetInstance().LocalResVersion);
    }

    [Fact]
    public void ANewStreamVersionDiscardsTheDownloadedUI()
    {
        string root = Fresh();
        Directory.CreateDirectory(root + "/fitfunres/UI");
        File.WriteAllText(root + "/fitfunres/localVer.bytes", "<root><state localCode=\"1001\" localRes=\"2\"/></root>");
        // The stream version comes from this environment variable; finally clears it so later
        // tests are not affected.
        Environment.SetEnvironmentVariable("BelterioGetStreamVersion", "5");
        try
        {
            // Stream version 5 differs from the saved 2, so reading the version replaces it, drops
            // the code version and deletes the downloaded UI.
            Assert.Equal(5, CUIResVersionCfg.GetInstance().LocalResVersion);
            Assert.Null(CUIResVersionCfg.GetInstance().LocalCodeVersion);
            Assert.False(Directory.Exists(root + "/fitfunres/UI"));

            // The same stream version again keeps what is saved.
            CUIResVersionCfg.GetInstance().LocalCodeVersion = "1002";
            Fresh(root);
            Assert.Equal("1002", CUIResVersionCfg.GetInstance().LocalCodeVersion);
            Assert.Equal(5, CUIResVersionCfg.GetInstance().LocalResVersion);
        }
        finally
        {
            Environment.SetEnvironmentVariable("BelterioGetStreamVersion", null);
        }
    }
}
