// The host example: does the game's part for the plugin. It loads a scene into the stand-in game,
// loads the plugin through the stand-in chainloader, then plays one command a line, a frame of
// 0.1 s each (shared/STANDINS.md, "The host example").
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using OdinsHearth;
using UnityEngine;

namespace Example;

public static class Host
{
    /// <summary>
    /// One frame of simulated time; wait turns seconds into a count of these, so wait 0.5 gives
    /// Math.Round(0.5 / 0.1) = 5 frames, while anything under 0.05 s, or a negative time, gives
    /// none.
    /// </summary>
    private const float FrameSeconds = 0.1f;

    public static int Main(string[] args)
    {
        // Any argument count but one prints the usage line and exits with 2; a normal run always
        // exits with 0, even if some commands were skipped.
        if (args.Length != 1)
        {
            System.Console.Error.WriteLine("usage: dotnet run --project example -- SCENE.json < COMMANDS.txt");
            return 2;
        }
        Run(File.ReadAllText(args[0]), System.Console.In);
        return 0;
    }

    /// <summary>
    /// The object that the chainloader created and put every plugin component on; it is set by Load
    /// and destroyed by Unload.
    /// </summary>
    private static GameObject s_plugins;

    public static void Run(string sceneJson, TextReader commands)
    {
        Load(sceneJson);
        // Lines play in input order until end of input. A malformed line is reported on standard
        // error and skipped without a frame, so later lines still play, and Unload runs only after
        // the last line.
        for (string line; (line = commands.ReadLine()) != null;)
            if (!Command(line)) System.Console.Error.WriteLine($"malformed command, skipped: {line}");
        Unload();
    }

    /// <summary>Loads the scene, then the plugin through the chainloader.</summary>
    public static void Load(string sceneJson)
    {
        // Interpolated numbers in Show use the current culture, so fixing it to the invariant one
        // makes every printed number use a dot, whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The scene is built before the plugins are put onto the new object.
        Scene.Load(sceneJson);
        s_plugins = Chainloader.LoadPlugins(typeof(Plugin).Assembly);
    }

    /// <summary>The end of input: the plugin's object is destroyed.</summary>
    public static void Unload() => UnityEngine.Object.Destroy(s_plugins);

    /// <summary>Plays one command line; false when it is malformed.</summary>
    public static bool Command(string line)
    {
        // RemoveEmptyEntries drops repeated spaces. A blank line leaves an empty array, so
        // FirstOrDefault gives null, and that case returns true without a frame.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (w.FirstOrDefault())
        {
            case null:
                return true;
            // The first key is pressed this frame and the rest are held. For example, press Q
            // LeftControl puts Q in KeysDown and LeftControl in KeysHeld. Names parse ignoring
            // case, and one bad name rejects the whole line before any key is set.
            case "press" when w.Length >= 2:
                KeyCode[] keys = new KeyCode[w.Length - 1];
                for (int i = 0; i < keys.Length; i++)
                    if (!Enum.TryParse(w[i + 1], true, out keys[i])) return false;
                ZInput.KeysDown.Add(keys[0]);
                ZInput.KeysHeld.UnionWith(keys.Skip(1));
                break;
            case "wheel" when w.Length == 2 && TryNumber(w[1], out float delta):
                ZInput.Wheel = delta;
                break;
            // This case returns before the shared Frame call, so wait 1 plays exactly 10 frames
            // and not 11.
            case "wait" when w.Length == 2 && TryNumber(w[1], out float seconds):
                for (int i = (int)Math.Round(seconds / FrameSeconds); i > 0; i--) Frame();
                return true;
            case "set" when w.Length == 3 && (w[2] == "on" || w[2] == "off"):
                // An unknown flag name makes SetFlag return false, so the line counts as malformed
                // and no frame runs.
                if (!Scene.SetFlag(w[1], w[2] == "on")) return false;
                break;
            case "show" when w.Length == 1:
                Show();
                return true;
            default:
                return false;
        }
        // Press, wheel and set each advance exactly one frame, so the plugin sees their input once
        // before Frame clears it.
        Frame();
        return true;
    }

    /// <summary>
    /// The parse uses the invariant culture, so 0.5 parses and 0,5 is rejected as malformed.
    /// </summary>
    private static bool TryNumber(string s, out float value) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    private static void Frame()
    {
        PlayerLoop.RunFrame(FrameSeconds);
        // Clearing after the frame means a press or wheel lasts one frame only; held keys are not
        // carried over either.
        ZInput.KeysDown.Clear();
        ZInput.KeysHeld.Clear();
        ZInput.Wheel = 0f;
    }

    /// <summary>What the screen shows: the panel's fade, place, scroll, title and text, and the camera.</summary>
    private static void Show()
    {
        // The search starts at the root canvas above the inventory and goes depth-first for the
        // first child named OdinsHearth. If there is none, or it is inactive, the output is (no
        // panel).
        Transform canvas = InventoryGui.instance.GetComponentInParent<Canvas>().rootCanvas.transform;
        Transform tooltip = Utils.FindChild(canvas, "OdinsHearth");
        if (tooltip == null || !tooltip.gameObject.activeSelf)
        {
            Print("(no panel)");
        }
        else
        {
            var corners = new Vector3[4];
            ((RectTransform)tooltip.GetChild(0)).GetWorldCorners(corners);
            var viewport = (RectTransform)Utils.FindChild(tooltip, "Scroll");
            var text = (RectTransform)Utils.FindChild(tooltip, "Text");
            // The scroll range is how far the text overflows the viewport, never below 0. For
            // example, text 500 high in a 300 high viewport gives 200, and without a Scroll child
            // the range is 0.
            float range = viewport != null ? Math.Max(0f, text.rect.height - viewport.rect.height) : 0f;
            Print($"panel: alpha {tooltip.GetComponent<CanvasGroup>().alpha:0.00}, from ({corners[0].x:0}, {corners[0].y:0}) to ({corners[2].x:0}, {corners[2].y:0})");
            Print($"scroll: {(viewport != null ? text.anchoredPosition.y : 0f):0.#} of 0 to {range:0.#}");
            Print($"title: {Utils.FindChild(tooltip, "Topic").GetComponent<TMPro.TMP_Text>().text}");
            Print($"text:\n{text.GetComponent<TMPro.TMP_Text>().text}");
        }
        Print($"camera: distance {GameCamera.instance.m_distance:0.##}");
    }

    private static void Print(string line) => System.Console.WriteLine(line);
}
