/*
 * Drives a Session through scripted steps and checks the panel's visibility, fade alpha,
 * placement, scroll and camera distance as Show prints them. The steps are key presses, waits,
 * wheel turns and state flags. Each test builds its own Session, so config and scene start fresh.
 * Show returns the printed state after its steps, while Do runs steps without returning it. The
 * Long scene and the Capped config make the report overflow its height cap, so scrolling can be
 * measured.
 */
using System.IO;
using System.Linq;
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
        // Each setting is written as a line starting "Name = ", so adding or dropping an entry
        // changes this count of 17.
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
        // The panel is still fully shown after 119 s but gone 1.5 s later, so ShowSeconds 500 is
        // held to about two minutes, and FadeOutSeconds 0 removes the fade.
        Assert.Contains("alpha 1.00", s.Show("press N", "wait 119"));
        Assert.Contains("(no panel)", s.Show("wait 1.5"));
    }

    [Fact]
    public void ShowKey_OpensTheReport_FadingInAndRefreshing()
    {
        using var s = new Session(Room(roof: ""));
        Assert.Contains("(no panel)", s.Show());
        Assert.Contains("alpha 0.00", s.Show("press N"));
        // An alpha of 0.33 after 0.1 s points to a fade-in of about 0.3 s.
        Assert.Contains("alpha 0.33", s.Show("wait 0.1"));
        string shown = s.Show("wait 0.5");
        Assert.Contains("alpha 1.00", shown);
        Assert.Contains("title: Comfort level 1\ntext:\n<i>", shown);
        Assert.Contains("sit down or get under a roof", shown);
        Assert.DoesNotContain("sit down", s.Show("set sitting on", "wait 0.5"));
        // With nothing to report the panel stays hidden between refreshes, not back with old text.
        ObjectDB.instance = null;
        Assert.Contains("(no panel)", s.Show("wait 0.6"));
        Assert.Contains("(no panel)", s.Show("press N", "wait 1", "press N", "wait 0.1"));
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
        // Three seconds after opening, 1 s into the 4 s fade-out, alpha is 1 - 1/4 = 0.75. A press
        // during the fade restores full alpha.
        Assert.Contains("alpha 0.75", s.Show("press N", "wait 3"));
        Assert.Contains("alpha 1.00", s.Show("press N", "wait 1.5"));
        Assert.Contains("(no panel)", s.Show("wait 6"));
    }

    [Fact]
    public void Panel_IsHeldBackByEachBlockingState_AndBackWhenItEnds()
    {
        using var s = new Session(Room());
        // Each blocking state stops a press from opening the panel and hides a panel already open.
        // Clearing the state brings the panel back at full alpha.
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

    private static readonly string Long = Room(string.Join(", ", Enumerable.Range(0, 10).Select(i => Piece($"Rug{i}", "None", 1, 1))));
    // Odin's remark is drawn at random, so it is left out where heights are measured.
    private const string Capped = "[Display]\nMaxHeight = 0.2\n[General]\nShowFlavor = false\n";

    [Fact]
    public void LongReport_ScrollsWithinItsRange_WhileTheCameraKeepsStill()
    {
        using var s = new Session(Long, Capped);
        string shown = s.Show("press N", "wait 1");
        Assert.Contains("(scroll for more)", shown);
        // The panel is 810 - 594 = 216 tall, which is 0.2 of the 1080 screen height.
        Assert.Contains("from (1270, 594) to (1610, 810)", shown);
        Assert.Contains("scroll: 0 of 0 to 230", shown);
        // One wheel notch scrolls 57.6. One PageDown moves from 57.6 to 192.6, and the next stops
        // at the 230 limit.
        Assert.Contains("scroll: 57.6 of 0 to 230", s.Show("wheel -1"));
        Assert.Contains("scroll: 192.6 of", s.Show("press PageDown"));
        Assert.Contains("scroll: 230 of", s.Show("press PageDown"));
        shown = s.Show("wheel 1", "wheel 1", "press PageUp", "press PageUp");
        Assert.Contains("scroll: 0 of", shown);
        // The camera is still at its starting 4 because the wheel went to the scroll.
        Assert.Contains("camera: distance 4", shown);
    }

    [Fact]
    public void ShortReport_HasNoHintAndNoScroll()
    {
        using var s = new Session(Room());
        string shown = s.Show("press N", "wait 1", "wheel -1");
        Assert.Contains("scroll: 0 of 0 to 0\ntitle: Comfort level 2\n", shown);
        // A short report cannot scroll, so the wheel moves the camera from 4 to 5.
        Assert.Contains("camera: distance 5", shown);
    }

    [Fact]
    public void Wheel_GoesToTheCamera_InBuildModeAndOnceClosing()
    {
        using var s = new Session(Long, Capped);
        string shown = s.Show("press N", "wait 1", "set placemode on", "wheel -1");
        Assert.Contains("scroll: 0 of", shown);
        Assert.Contains("camera: distance 5", shown);
        // Once build mode ends the wheel scrolls again and the camera stays at 5. After the
        // closing press it goes back to the camera.
        Assert.Contains("camera: distance 5", s.Show("set placemode off", "wheel -1"));
        Assert.Contains("camera: distance 6", s.Show("press N", "wheel -1"));
    }

    [Fact]
    public void Scroll_HoldsAcrossRefreshes_RestartsOnAFreshOpen_AndRefitsToTheScreen()
    {
        using var s = new Session(Long, Capped);
        Assert.Contains("scroll: 57.6 of", s.Show("press N", "wait 1", "wheel -1", "wait 1"));
        Assert.Contains("scroll: 0 of", s.Show("press N", "wait 1", "press N", "wait 1"));
        UnityEngine.Screen.height = 2160;
        // Doubling the screen height raises the 0.2 cap to 432, so the 446 of content leaves only
        // 14 to scroll.
        Assert.Contains("scroll: 0 of 0 to 14", s.Show("wait 0.1"));
    }
}
