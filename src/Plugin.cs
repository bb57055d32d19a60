/*
 * Entry point of the mod. Awake binds every setting into static entries; HearthTooltip and the
 * rest of the code read each entry's Value when they need it. The panel component and the camera
 * wheel patch are added only after Comfort.Init succeeds. WheelPatches and HearthTooltip share one
 * flag: the tooltip raises HearthTooltip.WheelCaptured while it scrolls, and the patches zero the
 * wheel only inside GameCamera.UpdateCamera while that flag is up. The flag stays set from the
 * tooltip's LateUpdate until its next one, so any camera update in between sees no wheel.
 */
using System;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace OdinsHearth;

/// <summary>
/// Odin's Hearth - at the hearth, nod. A sitting panel that says how warm, dry and safe
/// your spot is, what's counting, what's not and why, what your nearest comfort piece
/// will keep going for, and the cheapest way to make it better - read off the pieces
/// around you when you ask.
/// </summary>
[BepInPlugin(Guid, Name, BuildInfo.Version)]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Also the Harmony id, which UnpatchAll is given to remove only these patches.
    /// </summary>
    public const string Guid = "talvira.valheim.odinshearth";
    public const string Name = "Odin's Hearth";
    public const string Version = BuildInfo.Version;

    /// <summary>
    /// Null-forgiving defaults: every static here is assigned in Awake, before any other code reads
    /// it.
    /// </summary>
    internal static ManualLogSource Log = null!;

    // --- Config ---

    internal static ConfigEntry<KeyboardShortcut> ShowKey = null!;
    /// <summary>
    /// HearthTooltip.Open starts the fade-out this many seconds after the key press, counted from
    /// the press itself rather than from the end of the fade-in.
    /// </summary>
    internal static ConfigEntry<float> ShowSeconds = null!;
    /// <summary>
    /// Alpha treats 0 as fully faded in at once. Close also reuses this as the length of the
    /// fade-out, so closing early fades as quickly as opening.
    /// </summary>
    internal static ConfigEntry<float> FadeInSeconds = null!;
    internal static ConfigEntry<float> FadeOutSeconds = null!;
    /// <summary>
    /// Place multiplies these fractions by the screen size. With 0.75 and 0.55 on a 1920x1080
    /// screen, the panel's bottom centre lands at (1440, 594) before it is clamped to the screen.
    /// </summary>
    internal static ConfigEntry<float> PositionX = null!;
    internal static ConfigEntry<float> PositionY = null!;
    /// <summary>
    /// Fit turns this into canvas units as Screen.height * MaxHeight / scaleFactor. For example,
    /// 1080 * 0.5 / 1.5 gives 360; the panel's chrome is taken off that, with the viewport never
    /// going below 60.
    /// </summary>
    internal static ConfigEntry<float> MaxHeight = null!;

    internal static ConfigEntry<bool> ShowCounted = null!;
    internal static ConfigEntry<bool> ShowIgnored = null!;
    internal static ConfigEntry<int> MaxListed = null!;
    internal static ConfigEntry<bool> ShowNextStep = null!;
    internal static ConfigEntry<int> Alternatives = null!;
    internal static ConfigEntry<bool> ShowRoadToMax = null!;
    internal static ConfigEntry<bool> ShowFires = null!;
    internal static ConfigEntry<bool> ShowBetterSpot = null!;
    internal static ConfigEntry<bool> KnownPiecesOnly = null!;
    internal static ConfigEntry<bool> ShowFlavor = null!;

    /// <summary>
    /// Both stay null when Comfort.Init fails and Awake returns early, which is why OnDestroy
    /// checks them.
    /// </summary>
    private HearthTooltip _tooltip = null!;
    private Harmony _harmony = null!;

    private void Awake()
    {
        Log = Logger;

        // ShowKeyDown treats a main key of None as never pressed, so binding it to None turns the
        // panel off. Every modifier must also be held.
        ShowKey = Config.Bind(
            "Display", "ShowKey",
            new KeyboardShortcut(KeyCode.N),
            "Key that opens the hearth panel. Press again to close it early, or while it's fading to bring it back.");

        ShowSeconds = Config.Bind(
            "Display", "ShowSeconds", 20f,
            new ConfigDescription(
                "How long the panel stays fully visible after pressing ShowKey, before it starts to fade.",
                new AcceptableValueRange<float>(2f, 120f)));

        FadeInSeconds = Config.Bind(
            "Display", "FadeInSeconds", 0.3f,
            new ConfigDescription(
                "How long the panel takes to fade in. Also used when closing it with ShowKey. 0 = instant.",
                new AcceptableValueRange<float>(0f, 2f)));

        FadeOutSeconds = Config.Bind(
            "Display", "FadeOutSeconds", 5f,
            new ConfigDescription(
                "How long the panel takes to fade away once ShowSeconds is up. 0 = vanish at once.",
                new AcceptableValueRange<float>(0f, 30f)));

        PositionX = Config.Bind(
            "Display", "PositionX", 0.75f,
            new ConfigDescription("Horizontal position of the panel, 0 = left edge, 1 = right edge.", new AcceptableValueRange<float>(0f, 1f)));
        PositionY = Config.Bind(
            "Display", "PositionY", 0.55f,
            new ConfigDescription("Vertical position of the panel, 0 = bottom, 1 = top.", new AcceptableValueRange<float>(0f, 1f)));

        MaxHeight = Config.Bind(
            "Display", "MaxHeight", 0.5f,
            new ConfigDescription(
                "Tallest the panel can get, as a fraction of the screen height. Anything longer scrolls: mouse wheel or PageUp/PageDown while the panel is open.",
                new AcceptableValueRange<float>(0.2f, 0.95f)));

        ShowCounted = Config.Bind(
            "General", "ShowCounted", true,
            "List the pieces that are counting toward your comfort.");
        ShowIgnored = Config.Bind(
            "General", "ShowIgnored", true,
            "List the comfort pieces nearby that aren't counting, and why (a better piece of the same kind, a duplicate, or an unlit fire).");
        MaxListed = Config.Bind(
            "General", "MaxListed", 8,
            new ConfigDescription(
                "Most pieces to list in each of the counted and ignored lists before summarising the rest.",
                new AcceptableValueRange<int>(1, 30)));
        ShowNextStep = Config.Bind(
            "General", "ShowNextStep", true,
            "Show the cheapest piece you could build to raise your comfort, with its cost and what you're carrying.");
        Alternatives = Config.Bind(
            "General", "Alternatives", 2,
            new ConfigDescription(
                "How many runner-up pieces to mention after the cheapest next step.",
                new AcceptableValueRange<int>(0, 5)));
        ShowRoadToMax = Config.Bind(
            "General", "ShowRoadToMax", true,
            "Show the highest comfort you could reach here, the pieces that get you there and the materials for all of them.");
        ShowFires = Config.Bind(
            "General", "ShowFires", true,
            "Show how long each comfort fire nearby will keep burning, and how much fuel would fill it.");
        ShowBetterSpot = Config.Bind(
            "General", "ShowBetterSpot", true,
            "Point out a sheltered spot within a few metres where comfort is higher than where you're standing.");
        KnownPiecesOnly = Config.Bind(
            "General", "KnownPiecesOnly", true,
            "Only suggest pieces you've already unlocked. Turn off to see every comfort piece in the game, spoilers and all.");
        ShowFlavor = Config.Bind(
            "General", "ShowFlavor", true,
            "Show Odin's one-line remark about your home.");

        // Without the comfort data there is nothing to report, so the panel isn't added.
        if (!Comfort.Init())
        {
            return;
        }

        _tooltip = gameObject.AddComponent<HearthTooltip>();

        _harmony = new Harmony(Guid);
        // Only WheelPatches is processed, not every patch class in the assembly.
        _harmony.CreateClassProcessor(typeof(WheelPatches)).Patch();

        Logger.LogInfo($"{Name} {Version} loaded. Odin has pulled up a chair.");
    }

    private void OnDestroy()
    {
        // Only the patches registered under this id are removed, leaving other mods' patches on
        // the same methods in place.
        _harmony?.UnpatchAll(Guid);
        if (_tooltip != null)
        {
            Destroy(_tooltip);
        }
    }

    /// <summary>
    /// Stops Valheim's camera from zooming on the wheel while the panel is being scrolled.
    /// The wheel read through ZInput.GetMouseScrollWheel is zeroed while the camera updates,
    /// and only for as long as the panel wants it.
    /// </summary>
    [HarmonyPatch]
    private static class WheelPatches
    {
        /// <summary>
        /// True only while GameCamera.UpdateCamera is running, so a wheel read anywhere else is
        /// left untouched.
        /// </summary>
        private static bool _inCameraUpdate;

        [HarmonyPatch(typeof(GameCamera), "UpdateCamera")]
        [HarmonyPrefix]
        private static void CameraStart() => _inCameraUpdate = true;

        /// <summary>
        /// A finalizer runs even if UpdateCamera throws, so the flag cannot be left stuck on.
        /// </summary>
        [HarmonyPatch(typeof(GameCamera), "UpdateCamera")]
        [HarmonyFinalizer]
        private static void CameraEnd() => _inCameraUpdate = false;

        [HarmonyPatch(typeof(ZInput), nameof(ZInput.GetMouseScrollWheel))]
        [HarmonyPostfix]
        private static void Wheel(ref float __result)
        {
            // Both conditions are needed. The tooltip's own Scroll also calls GetMouseScrollWheel,
            // but that happens outside the camera update, so the panel still gets the real wheel
            // value while the camera sees zero.
            if (_inCameraUpdate && HearthTooltip.WheelCaptured)
            {
                __result = 0f;
            }
        }
    }
}
