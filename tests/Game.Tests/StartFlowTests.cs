using System;
using System.IO;
using UnityEngine;
using Xunit;
using ZaldaDor.Framework;
using ZaldaDor.Framework.Level;

public class StartFlowTests : IClassFixture<CdnServer>
{
    readonly CdnServer m_cdn;
    public StartFlowTests(CdnServer cdn) { m_cdn = cdn; }

    [Fact]
    public void TheStartPicksTheChannelUpdatesAndHandsOffToTheLevel()
    {
        string root = TestHost.Fresh();
        Environment.SetEnvironmentVariable("channelCfg", m_cdn.Url + "/VERSION_CN/android/cfg_channel.html");
        Environment.SetEnvironmentVariable("resProxy", m_cdn.Url + "/proxy.txt");
        Program.RegisterPrefabs();
        GameObject start = new GameObject("start");
        start.AddComponent<CDebugInv>();
        start.AddComponent<UIGameStarter>().enabled = false;

        Assert.True(TestHost.Until(() => Host.Buttons.Exists(b => b.Value == "Local")));
        // The click lands at the centre of the rectangle drawn for the Local button.
        Host.Click(Host.Buttons.Find(b => b.Value == "Local").Key.center);

        Assert.True(TestHost.Until(() => null != GameObject.Find("updatePg/UI Root (2D)/Camera/msgBox")));
        GameObject box = GameObject.Find("updatePg/UI Root (2D)/Camera/msgBox");
        Assert.StartsWith("Download the update (", box.GetComponent<UISimpleMsgBox>().m_label.text);
        Assert.Equal("Waiting for confirmation", GameObject.Find("updatePg").GetComponent<UIGameUpdate>().m_labelText.text);
        // OnClkOK confirms the download. The update then continues, and the update page is gone by
        // the end.
        box.SendMessage("OnClkOK");

        Assert.True(TestHost.Until(() => null != GameObject.Find("BelterioLevelProxy")));
        // After the handoff, the saved channel is 1 and the resource version is 2. The new package
        // file and the hot-code bytes are both on disk.
        Assert.Equal("1", File.ReadAllText(root + "/LocalChannel.txt"));
        Assert.Equal(2, CUIResVersionCfg.GetInstance().LocalResVersion);
        Assert.True(File.Exists(root + "/fitfunres/UI/readme_v2.txt"));
        Assert.True(File.Exists(root + "/fitfunres/belterio_dyn.bytes"));
        Assert.True(CLevelManager.GetInstance().EnableAutoLoad);
        Assert.False(GameObject.Find("updatePg"));
    }
}
