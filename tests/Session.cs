using System;
using System.IO;
using BepInEx;
using Example;
using OdinsHearth;
using Xunit;

// The plugin keeps static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Runs the plugin as the host example does: a scene, the plugin through the chainloader, commands
/// a frame at a time, and what `show` prints. Each session has a config folder of its own.
/// </summary>
public sealed class Session : IDisposable
{
    public const string Roof = """{ "from": [-6, 0, -6], "to": [6, 3, 6] }""";
    private readonly StringWriter _out = new();
    private readonly TextWriter _console = System.Console.Out;
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private bool _loaded;

    public Session(string scene, string config = null)
    {
        Paths.ConfigPath = _folder;
        if (config != null) File.WriteAllText(ConfigFile, config);
        System.Console.SetOut(_out);
        Host.Load(scene);
        _loaded = true;
        // The better-spot scan is cached for 3 s, across scenes too.
        Do("wait 3.5");
    }

    public string ConfigFile => Path.Combine(_folder, Plugin.Guid + ".cfg");
    public string Log => _out.ToString();

    /// <summary>A roofed room (or none) around the player at the origin, with the rested template.</summary>
    public static string Room(string pieces = "", string player = "", string more = "", string roof = Roof) => $$"""
        { "screen": [1920, 1080], "player": { "at": [0, 0, 0] {{player}} },
          "restedTemplate": { "baseTTL": 480, "perLevel": 60 },
          "roofs": [ {{roof}} ], "pieces": [ {{pieces}} ] {{more}} }
        """;

    public static string Piece(string name, string group, int comfort, float x, float z = 0, string more = "") =>
        FormattableString.Invariant($$"""{ "name": "{{name}}", "group": "{{group}}", "comfort": {{comfort}}, "at": [{{x}}, 0, {{z}}] {{more}} }""");

    public static string Fire(float fuel, float secPerFuel = 250, string more = "") => FormattableString.Invariant(
        $$""", "fire": { "fuel": {{fuel}}, "maxFuel": 10, "secPerFuel": {{secPerFuel}}, "canRefill": true, "fuelItem": "$item_wood" {{more}} }""");

    public void Do(params string[] commands)
    {
        foreach (string command in commands) Assert.True(Host.Command(command), command);
    }

    /// <summary>Plays the commands, then returns what `show` prints.</summary>
    public string Show(params string[] commands)
    {
        Do(commands);
        int from = _out.GetStringBuilder().Length;
        Do("show");
        return _out.GetStringBuilder().ToString(from, _out.GetStringBuilder().Length - from);
    }

    public void Unload()
    {
        if (_loaded) Host.Unload();
        _loaded = false;
    }

    public void Dispose()
    {
        Unload();
        System.Console.SetOut(_console);
        Directory.Delete(_folder, true);
    }
}
