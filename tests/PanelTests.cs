using System.IO;
using System.Text.RegularExpressions;
using HarmonyLib;
using OdinsHearth;
using Xunit;
using static Tests.Session;

namespace Tests;

/// <summary>Loading, the key, the fades, what holds the panel back, where it sits, and scrolling.</summary>
public class PanelTests
{
    [Fact]
    public void PluginLoads_WritesEveryEntry_AndUnloadTakesPatchesAndPanel()
    {
        using var s = new Session(Room());
        Assert.Contains("[Info   : Odin's Hearth] Odin's Hearth 0.1.5 loaded. Odin has pulled up a chair.", s.Log);
        Assert.Equal(17, Regex.Matches(File.ReadAllText(s.ConfigFile), @"^\w+ = ", RegexOptions.Multiline).Count);
        Assert.Contains("title: Comfort level 2", s.Show("press N", "wait 1"));
        Assert.True(Harmony.HasAnyPatches(Plugin.Guid));
        s.Unload();
        Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
        Assert.Contains("(no panel)", s.Show());
    }

    [Fact]
    public void SettingsInTheFile_AreUsedAndClamped()
    {
        using var s = new Session(Room(), "[Display]\nShowSeconds = 500\nFadeOutSeconds = 0\n");
        Assert.Contains("alpha 1.00", s.Show("press N", "wait 119"));
        Assert.Contains("(no panel)", s.Show("wait 1.5"));
    }

    [Fact]
    public void ShowKey_OpensTheReport_FadingInAndRefreshing()
    {
        using var s = new Session(Room(roof: ""));
        Assert.Contains("(no panel)", s.Show());
        Assert.Contains("alpha 0.00", s.Show("press N"));
        Assert.Contains("alpha 0.33", s.Show("wait 0.1"));
        string shown = s.Show("wait 0.5");
        Assert.Contains("alpha 1.00", shown);
        Assert.Contains("title: Comfort level 1\ntext:\n<i>", shown);
        Assert.Contains("sit down or get under a roof", shown);
        Assert.DoesNotContain("sit down", s.Show("set sitting on", "wait 0.5"));
    }

    [Fact]
    public void ShowKey_WithModifiers_OpensOnlyWhileTheyAreHeld()
    {
        using var s = new Session(Room(), "[Display]\nShowKey = N + LeftShift\n");
        Assert.Contains("(no panel)", s.Show("press N", "wait 1"));
        Assert.Contains("alpha 1.00", s.Show("press N LeftShift", "wait 1"));
    }

    [Fact]
    public void ShowKey_ClosesQuicklyWhenShown_AndBringsBackWhileFading()
    {
        using var s = new Session(Room(), "[Display]\nShowSeconds = 2\nFadeOutSeconds = 4\n");
        Assert.Contains("(no panel)", s.Show("press N", "wait 1", "press N", "wait 0.5"));
        Assert.Contains("alpha 0.75", s.Show("press N", "wait 3"));
        Assert.Contains("alpha 1.00", s.Show("press N", "wait 1.5"));
        Assert.Contains("(no panel)", s.Show("wait 6"));
    }

    [Fact]
    public void Panel_IsHeldBackByEachBlockingState_AndBackWhenItEnds()
    {
        using var s = new Session(Room());
        foreach (string flag in new[] { "inventory", "menu", "map", "textinput", "console", "chat", "hud", "dead" })
        {
            Assert.Contains("(no panel)", s.Show($"set {flag} on", "press N", $"set {flag} off"));
            Assert.Contains("(no panel)", s.Show("press N", "wait 1", $"set {flag} on"));
            Assert.Contains("alpha 1.00", s.Show($"set {flag} off"));
            s.Do("press N", "wait 1");
        }
    }

    [Fact]
    public void Panel_SitsOnItsBottomCentre_PulledBackOnScreen()
    {
        using (var s = new Session(Room()))
            Assert.Matches(@"from \(1270, 594\) to \(1610, \d+\)", s.Show("press N", "wait 1"));
        using (var s = new Session(Room(), "[Display]\nPositionX = 1\nPositionY = 1\n"))
            Assert.Matches(@"from \(1580, \d+\) to \(1920, 1080\)", s.Show("press N", "wait 1"));
    }
}
