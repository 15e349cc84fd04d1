/*
 * These tests drive the channel screen (CDebugInv) from a "start" object and point it at the
 * CdnServer fixture through environment variables. Start builds a fresh root with two cache
 * entries and, if asked, a saved channel, then adds CDebugInv and a disabled UIGameStarter. Click
 * waits for a labelled button, clicks it and lets one frame pass. The tests check where the
 * buttons sit, which download address a chosen channel sets, which caches survive each choice, and
 * that a bad or empty list lets the start go on with no buttons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using ZaldaDor;
using ZaldaDor.Net;

// The channel screen (CDebugInv) run from the start object against the update-server stand-in.
public class ChannelTests : IClassFixture<CdnServer>
{
    /// <summary>
    /// Base address of the fixture server; the channel list, proxy and all expected URLs are built
    /// from it.
    /// </summary>
    readonly string m_url;
    public ChannelTests(CdnServer cdn) { m_url = cdn.Url; }

    // A start on the channel list named, with the channel saved last (or none) and old caches.
    string Start(string list, string last)
    {
        string root = TestHost.Fresh();
        Environment.SetEnvironmentVariable("channelCfg", m_url + "/VERSION_CN/android/" + list);
        // The proxy points at a file the server does not have; the first test still reaches the
        // game through it.
        Environment.SetEnvironmentVariable("resProxy", m_url + "/missing.txt");
        Program.RegisterPrefabs();
        Directory.CreateDirectory(root + "/fitfundata");
        // uiResAll.1 and fitfundata are the caches whose survival or removal the tests check.
        File.WriteAllText(root + "/uiResAll.1", "");
        if (null != last)
            File.WriteAllText(root + "/LocalChannel.txt", last);
        GameObject start = new GameObject("start");
        start.AddComponent<CDebugInv>();
        // The starter begins disabled; the third test waits for it to turn enabled, which shows
        // the screen hands over when it has nothing to show.
        start.AddComponent<UIGameStarter>().enabled = false;
        return root;
    }

    static bool Click(string name)
    {
        // If the label never appears, Click returns false so the caller's Assert.True fails,
        // instead of clicking the default rectangle that Find would give.
        if (!TestHost.Until(() => Host.Buttons.Exists(b => b.Value == name)))
            return false;
        // Each button is a rectangle paired with its label; the click lands on the rectangle's
        // centre.
        Host.Click(Host.Buttons.Find(b => b.Value == name).Key.center);
        // One frame lets the screen handle the click before the caller checks its effects.
        TestHost.Frames(1);
        return true;
    }

    [Fact]
    public void TheLastChannelIsInTheCentreAndItsServersReachTheGame()
    {
        string root = Start("cfg_channel.html", "2");
        // With channel "2" saved, the saved channel's button is centred at (480, 320) while
        // "Local" is a 180 by 48 rectangle at the origin.
        Assert.True(TestHost.Until(() => 3 == Host.Buttons.Count));
        Assert.Equal(new Vector2(480, 320), Host.Buttons.Find(b => b.Value == "Local (fallback)").Key.center);
        Assert.Equal(new Rect(0, 0, 180, 48), Host.Buttons.Find(b => b.Value == "Local").Key);

        Assert.True(Click("Local (fallback)"));
        Assert.Equal(m_url + "/missing/", CUIResWWW.GetInstance().m_urlCodeDownLoad.GetUrl());
        Assert.True(File.Exists(root + "/uiResAll.1") && Directory.Exists(root + "/fitfundata"));
        Assert.True(TestHost.Until(() => null != GameObject.Find("updatePg/UI Root (2D)/Camera/msgBox")));
        GameObject.Find("updatePg/UI Root (2D)/Camera/msgBox").SendMessage("OnClkOK");
        Assert.True(TestHost.Until(() => null != GameObject.Find("BelterioLevelProxy")));

        // Each download went on from the missing first address to the second.
        Assert.Equal("1001", CUIResVersionCfg.GetInstance().LocalCodeVersion);
        Assert.Equal(2, CUIResVersionCfg.GetInstance().LocalResVersion);
        // The property values sit in a private field, so they are read by reflection.
        var prop = (Dictionary<string, string>)typeof(CDataProperty).GetField("m_values", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(CNetServerConfig.GetInstance().m_prop);
        Assert.Equal(m_url + "/res/", prop["resServerAndroid"]);
        Assert.Equal(m_url + "/ver.txt", prop["resServerVersionCfg"]);
    }

    [Fact]
    public void DeleteAllAndSwitchingChannelWipeTheCaches()
    {
        string root = Start("cfg_channel.html", "2");
        Assert.True(Click("DeleteAll"));
        Assert.False(File.Exists(root + "/uiResAll.1") || File.Exists(root + "/LocalChannel.txt") || Directory.Exists(root + "/fitfundata"));
        // With the saved channel deleted, the fallback button is no longer centred and lies at x
        // 0.
        Assert.Equal(0, Host.Buttons.Find(b => b.Value == "Local (fallback)").Key.x);

        root = Start("cfg_channel.html", "2");
        Assert.True(Click("Local"));
        Assert.False(File.Exists(root + "/uiResAll.1") || Directory.Exists(root + "/fitfundata"));
        // Switching to "Local" saves "1" as the channel and sets the code address to that
        // channel's /code/ folder.
        Assert.Equal("1", File.ReadAllText(root + "/LocalChannel.txt"));
        Assert.Equal(m_url + "/code/", CUIResWWW.GetInstance().m_urlCodeDownLoad.GetUrl());
    }

    [Fact]
    public void AnEmptyBrokenOrMissingListGoesOnWithNoChannel()
    {
        // Each list gets its own fresh root through Start.
        foreach (string list in new[] { "cfg_empty.html", "cfg_broken.html", "cfg_missing.html" })
        {
            string root = Start(list, "1");
            Assert.True(TestHost.Until(() => GameObject.Find("start").GetComponent<UIGameStarter>().enabled));
            TestHost.Frames(1);
            Assert.Empty(Host.Buttons);
            // None of the three lists may log a line starting with "Error".
            Assert.DoesNotContain(Host.Logs, l => l.StartsWith("Error"));
            // The saved channel and the caches stay as they were.
            Assert.Equal("1", File.ReadAllText(root + "/LocalChannel.txt"));
            Assert.True(File.Exists(root + "/uiResAll.1"));
        }
    }
}
