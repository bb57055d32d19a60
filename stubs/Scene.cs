// Stand-in for the game's world: builds the player, pieces, stations, item tables, camera and UI
// of the stand-in game from a scene file (JSON, see shared/STANDINS.md). Not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using TMPro;
using UnityEngine;

public static class Scene
{
    public static readonly List<Box> Roofs = [];
    private static readonly Dictionary<string, ItemDrop> Items = [];

    /// <summary>Destroys the last world and builds the one the JSON text describes.</summary>
    public static void Load(string json)
    {
        PlayerLoop.Clear();
        Roofs.Clear();
        Physics.Walls.Clear();
        Items.Clear();
        Piece.s_placed.Clear();
        CraftingStation.s_placed.Clear();
        EffectArea.s_cozy.Clear();
        InventoryGui.s_visible = Menu.s_visible = Minimap.s_open = TextInput.s_visible = Console.s_visible = Hud.s_userHidden = false;

        using var doc = JsonDocument.Parse(json);
        JsonElement root = doc.RootElement;
        JsonElement[] screen = Array(root, "screen");
        // Screen.width and Screen.height are assigned here, which this stub allows; Unity's Screen
        // gives them read-only, and a real game changes them only through Screen.SetResolution.
        if (screen.Length == 2) (Screen.width, Screen.height) = (screen[0].GetInt32(), screen[1].GetInt32());

        Localization.instance = new Localization();
        foreach (JsonProperty word in Props(root, "translations")) Localization.instance.m_words[word.Name] = word.Value.GetString();
        ZoneSystem.instance = new ZoneSystem();
        foreach (JsonElement key in Array(root, "globalKeys")) ZoneSystem.instance.m_keys.Add((GlobalKeys)Enum.Parse(typeof(GlobalKeys), key.GetString()));
        DLCMan.instance = new DLCMan();
        foreach (JsonElement dlc in Array(root, "dlc")) DLCMan.instance.m_installed.Add(dlc.GetString());
        Game.instance = new Game();
        Chat.instance = new Chat();

        foreach (JsonElement box in Array(root, "roofs")) Roofs.Add(Box(box));
        foreach (JsonElement box in Array(root, "walls")) Physics.Walls.Add(Box(box));
        foreach (JsonElement area in Array(root, "cozyAreas"))
        {
            var cozy = Place<EffectArea>("CozyArea", area);
            cozy.m_radius = Float(area, "radius");
            EffectArea.s_cozy.Add(cozy);
        }
        foreach (JsonElement station in Array(root, "stations"))
        {
            var s = Place<CraftingStation>(Str(station, "name"), station);
            s.m_name = Str(station, "name");
            s.m_rangeBuild = Float(station, "range");
            CraftingStation.s_placed.Add(s);
        }
        foreach (JsonElement piece in Array(root, "pieces")) Piece.s_placed.Add(MakePiece(piece));

        var db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
        ObjectDB.instance = db;
        if (Has(root, "restedTemplate", out JsonElement template))
            db.m_restedTemplate = new SE_Rested { m_baseTTL = Float(template, "baseTTL"), m_TTLPerComfortLevel = Float(template, "perLevel") };
        foreach (JsonElement table in Array(root, "buildTables"))
        {
            var tool = new GameObject("Tool").AddComponent<ItemDrop>();
            tool.m_itemData.m_shared.m_buildPieces = new PieceTable { m_pieces = Array(table).Select(p => MakePiece(p).gameObject).ToList() };
            db.m_items.Add(tool.gameObject);
        }
        db.m_items.AddRange(Items.Values.Select(i => i.gameObject));

        LoadPlayer(root);

        var camera = new GameObject("Main Camera", typeof(Camera), typeof(GameCamera));
        Utils.s_camera = camera.GetComponent<Camera>();
        GameCamera.instance = camera.GetComponent<GameCamera>();
        if (Array(root, "cameraForward").Length == 3) camera.transform.forward = Vec(root.GetProperty("cameraForward"));

        LoadUi();
        foreach (JsonProperty flag in Props(root, "ui")) SetFlag(flag.Name, flag.Value.GetBoolean());
    }

    /// <summary>A UI or player flag by the host's name for it; false for a name it doesn't know.</summary>
    public static bool SetFlag(string flag, bool on)
    {
        Player player = Player.m_localPlayer;
        switch (flag)
        {
            case "inventory": InventoryGui.s_visible = on; break;
            case "menu": Menu.s_visible = on; break;
            case "map": Minimap.s_open = on; break;
            case "textinput": TextInput.s_visible = on; break;
            case "console": Console.s_visible = on; break;
            case "chat": Chat.instance.m_focus = on; break;
            case "hud": Hud.s_userHidden = on; break;
            case "dead": player.m_dead = on; break;
            case "sitting": player.m_sitting = on; break;
            case "placemode": player.m_placeMode = on; break;
            default: return false;
        }
        return true;
    }

    private static void LoadPlayer(JsonElement root)
    {
        Has(root, "player", out JsonElement p);
        var player = Place<Player>("Player", p);
        Player.m_localPlayer = player;
        player.m_sitting = Bool(p, "sitting");
        player.m_dead = Bool(p, "dead");
        player.m_sensed = Bool(p, "sensed");
        player.m_placeMode = Bool(p, "placeMode");
        player.m_noCost = Bool(p, "noCost");
        foreach (JsonElement known in Array(p, "known")) player.m_known.Add(known.GetString());
        foreach (JsonProperty item in Props(p, "carrying")) player.m_inventory.m_items[item.Name] = item.Value.GetInt32();
        foreach (JsonElement effect in Array(p, "effects")) player.m_seman.m_effects[SEMan.Id(effect.GetString())] = new StatusEffect();
        if (Has(p, "rested", out JsonElement rested))
            player.m_seman.m_effects[SEMan.s_statusEffectRested] = new SE_Rested { m_time = Float(rested, "time"), m_ttl = Float(rested, "ttl") };
        if (Has(p, "resting", out JsonElement resting))
            player.m_seman.m_effects[SEMan.s_statusEffectResting] = new SE_Cozy { m_time = Float(resting, "time"), m_delay = Float(resting, "delay") };
        Game.instance.m_profile.m_stats[PlayerStatType.LongestComfortStreak] = Float(p, "bestStreak");
    }

    /// <summary>The inventory under a root canvas, and the game's tooltip: a root with one panel holding Topic and Text.</summary>
    private static void LoadUi()
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        Hud.instance = new GameObject("Hud").AddComponent<Hud>();

        var tooltip = new GameObject("InventoryTooltip", typeof(RectTransform));
        var panel = UiChild("Bkg", tooltip, 340f, 0f);
        // TMP_Text is added straight onto the object, which works because this stub's TMP_Text is
        // a concrete class; in TextMeshPro TMP_Text is abstract, and a UI text is a
        // TextMeshProUGUI.
        UiChild("Topic", panel, 320f, 25f).AddComponent<TMP_Text>().fontSize = 20f;
        UiChild("Text", panel, 320f, 0f).AddComponent<TMP_Text>().fontSize = 16f;

        var element = new GameObject("InventoryElement", typeof(RectTransform));
        UiChild("Tooltip", element, 0f, 0f).AddComponent<UITooltip>().m_tooltipPrefab = tooltip;
        var gui = UiChild("Inventory_screen", canvas, 0f, 0f).AddComponent<InventoryGui>();
        gui.m_playerGrid = gui.gameObject.AddComponent<InventoryGrid>();
        gui.m_playerGrid.m_elementPrefab = element;
        InventoryGui.instance = gui;
    }

    private static GameObject UiChild(string name, GameObject parent, float width, float height)
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform, false);
        ((RectTransform)child.transform).sizeDelta = new Vector2(width, height);
        return child;
    }

    private static Piece MakePiece(JsonElement e)
    {
        var piece = Place<Piece>(Str(e, "name"), e);
        piece.m_name = Str(e, "name");
        piece.m_comfort = (int)Float(e, "comfort");
        piece.m_comfortGroup = Has(e, "group", out JsonElement group) ? (Piece.ComfortGroup)Enum.Parse(typeof(Piece.ComfortGroup), group.GetString()) : 0;
        piece.m_enabled = !Has(e, "enabled", out JsonElement enabled) || enabled.GetBoolean();
        piece.m_dlc = Str(e, "dlc");
        if (Has(e, "station", out JsonElement station))
        {
            piece.m_craftingStation = new GameObject(station.GetString()).AddComponent<CraftingStation>();
            piece.m_craftingStation.m_name = station.GetString();
        }
        piece.m_resources = Props(e, "cost").Select(c => new Piece.Requirement { m_resItem = Item(c.Name), m_amount = c.Value.GetInt32() }).ToArray();
        if (!Has(e, "fire", out JsonElement f)) return piece;

        var fire = piece.gameObject.AddComponent<Fireplace>();
        fire.m_infiniteFuel = Bool(f, "infinite");
        fire.m_canRefill = Bool(f, "canRefill");
        fire.m_secPerFuel = Float(f, "secPerFuel");
        fire.m_maxFuel = Float(f, "maxFuel");
        fire.m_fuelItem = Has(f, "fuelItem", out JsonElement fuel) ? Item(fuel.GetString()) : null;
        var zdo = new ZDO();
        zdo.m_floats[ZDOVars.s_fuel] = Float(f, "fuel");
        piece.gameObject.AddComponent<ZNetView>().m_zdo = zdo;
        return piece;
    }

    private static ItemDrop Item(string token)
    {
        if (!Items.TryGetValue(token, out ItemDrop item))
        {
            item = new GameObject(token).AddComponent<ItemDrop>();
            item.m_itemData.m_shared.m_name = token;
            Items[token] = item;
        }
        return item;
    }

    private static T Place<T>(string name, JsonElement e) where T : Component
    {
        var go = new GameObject(name, typeof(T));
        if (Array(e, "at").Length == 3) go.transform.position = Vec(e.GetProperty("at"));
        return go.GetComponent<T>();
    }

    private static Box Box(JsonElement e)
    {
        Vector3 a = Vec(e.GetProperty("from")), b = Vec(e.GetProperty("to"));
        return new Box
        {
            min = new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)),
            max = new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)),
        };
    }

    private static bool Has(JsonElement e, string key, out JsonElement value)
    {
        value = default;
        return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out value) && value.ValueKind != JsonValueKind.Null;
    }

    private static JsonElement[] Array(JsonElement e) => e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().ToArray() : [];
    private static JsonElement[] Array(JsonElement e, string key) => Has(e, key, out JsonElement v) ? Array(v) : [];
    private static IEnumerable<JsonProperty> Props(JsonElement e, string key) =>
        Has(e, key, out JsonElement v) && v.ValueKind == JsonValueKind.Object ? v.EnumerateObject().ToArray() : [];
    private static Vector3 Vec(JsonElement e) => new(e[0].GetSingle(), e[1].GetSingle(), e[2].GetSingle());
    private static float Float(JsonElement e, string key) => Has(e, key, out JsonElement v) ? v.GetSingle() : 0f;
    private static bool Bool(JsonElement e, string key) => Has(e, key, out JsonElement v) && v.GetBoolean();
    private static string Str(JsonElement e, string key) => Has(e, key, out JsonElement v) ? v.GetString() : "";
}
