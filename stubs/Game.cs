// Stand-in for the game's own classes (global namespace): the player, pieces, comfort, status
// effects, fires, stations and the UI flags, each read off the scene that Scene.Load built.
// Not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    internal bool m_sitting, m_dead, m_sensed, m_placeMode, m_noCost;
    internal readonly HashSet<string> m_known = [];
    internal readonly Inventory m_inventory = new();
    internal readonly SEMan m_seman = new();

    public bool InShelter() => Scene.Roofs.Any(r => r.Covers(transform.position));
    public Vector3 GetCenterPoint() => transform.position + Vector3.up * 0.9f;
    public bool IsSitting() => m_sitting;
    public bool IsDead() => m_dead;
    public bool IsSensed() => m_sensed;
    public bool InPlaceMode() => m_placeMode;
    public bool NoCostCheat() => m_noCost;
    public bool IsRecipeKnown(string name) => m_known.Contains(name);
    public Inventory GetInventory() => m_inventory;
    public SEMan GetSEMan() => m_seman;

    public bool HaveRequirements(Piece piece) =>
        piece.m_resources.All(r => m_inventory.CountItems(r.m_resItem.m_itemData.m_shared.m_name) >= r.m_amount)
        && (piece.m_craftingStation == null || CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, transform.position) != null);
}

public class Inventory
{
    internal readonly Dictionary<string, int> m_items = [];

    public int CountItems(string name) => m_items.TryGetValue(name, out int n) ? n : 0;
}

public class Piece : MonoBehaviour
{
    public enum ComfortGroup { None, Fire, Bed, Banner, Chair, Table, Carpet }

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
    }

    internal static readonly List<Piece> s_placed = [];

    public string m_name = "";
    public int m_comfort;
    public ComfortGroup m_comfortGroup;
    public bool m_enabled = true;
    public string m_dlc = "";
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = [];

    public GlobalKeys FreeBuildKey() => GlobalKeys.NoBuildCost;

    public int GetComfort()
    {
        var fire = GetComponent<Fireplace>();
        return fire != null && !fire.IsBurning() ? 0 : m_comfort;
    }

    public static void GetAllComfortPiecesInRadius(Vector3 p, float radius, List<Piece> pieces) =>
        pieces.AddRange(s_placed.Where(pc => pc && pc.m_comfort > 0 && Vector3.Distance(pc.transform.position, p) <= radius));
}

public class StatusEffect
{
    public float m_ttl, m_time;

    public float GetRemaningTime() => m_ttl - m_time;
    public float GetDuration() => m_time;
}

public class SE_Cozy : StatusEffect
{
    public float m_delay;
}

public class SE_Rested : StatusEffect
{
    public const float c_ComfortRadius = 10f;
    public float m_baseTTL, m_TTLPerComfortLevel;

    /// <summary>1 outdoors; under a roof 2, plus the best of each group and of each ungrouped name.</summary>
    public static int CalculateComfortLevel(bool sheltered, Vector3 position)
    {
        if (!sheltered) return 1;
        var nearby = new List<Piece>();
        Piece.GetAllComfortPiecesInRadius(position, c_ComfortRadius, nearby);
        return 2 + nearby
            .GroupBy(p => p.m_comfortGroup == Piece.ComfortGroup.None ? "name:" + p.m_name : "group:" + p.m_comfortGroup)
            .Sum(g => g.Max(p => p.GetComfort()));
    }
}

public class SEMan
{
    public static readonly int s_statusEffectRested = 1, s_statusEffectResting = 2, s_statusEffectCampFire = 3,
        s_statusEffectWet = 4, s_statusEffectCold = 5, s_statusEffectFreezing = 6, s_statusEffectBurning = 7;

    internal readonly Dictionary<int, StatusEffect> m_effects = [];

    internal static int Id(string name) => (int)typeof(SEMan).GetField("s_statusEffect" + name).GetValue(null);

    public bool HaveStatusEffect(int nameHash) => m_effects.ContainsKey(nameHash);
    public StatusEffect GetStatusEffect(int nameHash) => m_effects.TryGetValue(nameHash, out var se) ? se : null;
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public string m_name = "";
            public PieceTable m_buildPieces;
        }

        public SharedData m_shared = new();
    }

    public ItemData m_itemData = new();
}

public class PieceTable
{
    public List<GameObject> m_pieces = [];
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = [];
    internal SE_Rested m_restedTemplate;

    public StatusEffect GetStatusEffect(int nameHash) => nameHash == SEMan.s_statusEffectRested ? m_restedTemplate : null;
}

public class CraftingStation : MonoBehaviour
{
    internal static readonly List<CraftingStation> s_placed = [];
    public string m_name = "";
    public float m_rangeBuild;

    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point) =>
        s_placed.FirstOrDefault(s => s && s.m_name == name && Vector3.Distance(s.transform.position, point) <= s.m_rangeBuild);
}

public enum GlobalKeys { NoBuildCost, NoWorkbench }

public class ZoneSystem
{
    public static ZoneSystem instance;
    internal readonly HashSet<GlobalKeys> m_keys = [];

    public bool GetGlobalKey(GlobalKeys key) => m_keys.Contains(key);
}

public class DLCMan
{
    public static DLCMan instance;
    internal readonly HashSet<string> m_installed = [];

    public bool IsDLCInstalled(string name) => m_installed.Contains(name);
}

public enum PlayerStatType { LongestComfortStreak }

public class PlayerProfile
{
    internal readonly Dictionary<PlayerStatType, float> m_stats = [];

    public float GetStat(PlayerStatType type) => m_stats.TryGetValue(type, out float v) ? v : 0f;
}

public class Game
{
    public static Game instance;
    internal readonly PlayerProfile m_profile = new();

    public PlayerProfile GetPlayerProfile() => m_profile;
}

public class Fireplace : MonoBehaviour
{
    public bool m_infiniteFuel, m_canRefill;
    public float m_secPerFuel, m_maxFuel;
    public ItemDrop m_fuelItem;

    public bool IsBurning() => m_infiniteFuel || GetComponent<ZNetView>().GetZDO().GetFloat(ZDOVars.s_fuel) > 0f;
}

public class ZNetView : MonoBehaviour
{
    internal ZDO m_zdo;

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
}

public class ZDO
{
    internal readonly Dictionary<int, float> m_floats = [];

    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out float v) ? v : defaultValue;
}

public static class ZDOVars
{
    public static readonly int s_fuel = 1;
}

public static class Cover
{
    /// <summary>Under a roof box, the depth is the point's horizontal distance to its nearest side.</summary>
    public static void GetCoverForPoint(Vector3 startPos, out float coverPercentage, out bool underRoof, float offset = 0.5f)
    {
        Box roof = Scene.Roofs.FirstOrDefault(r => r.Covers(startPos));
        underRoof = roof != null;
        coverPercentage = roof == null ? 0f
            : Math.Min(Math.Min(startPos.x - roof.min.x, roof.max.x - startPos.x), Math.Min(startPos.z - roof.min.z, roof.max.z - startPos.z));
    }
}

public class EffectArea : MonoBehaviour
{
    public enum Type { WarmCozyArea }

    internal static readonly List<EffectArea> s_cozy = [];
    internal float m_radius;

    /// <summary>The scene's areas are all warm and cozy.</summary>
    public static EffectArea IsPointInsideArea(Vector3 point, Type type, float radius = 0f) =>
        s_cozy.FirstOrDefault(a => a && Vector3.Distance(a.transform.position, point) <= a.m_radius + radius);
}

public class Localization
{
    public static Localization instance;
    internal readonly Dictionary<string, string> m_words = [];

    public string Localize(string text) => m_words.TryGetValue(text, out string word) ? word : text;
}

public static class Utils
{
    public enum IterativeSearchType { DepthFirst }

    internal static Camera s_camera;

    public static Camera GetMainCamera() => s_camera;

    public static Transform FindChild(Transform aParent, string aName, IterativeSearchType searchType = IterativeSearchType.DepthFirst)
    {
        for (int i = 0; i < aParent.childCount; i++)
        {
            Transform child = aParent.GetChild(i);
            Transform found = child.name == aName ? child : FindChild(child, aName, searchType);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>Moves the rect so its corners lie within the screen.</summary>
    public static void ClampUIToScreen(RectTransform transform)
    {
        var corners = new Vector3[4];
        transform.GetWorldCorners(corners);
        float dx = corners[0].x < 0f ? -corners[0].x : corners[2].x > Screen.width ? Screen.width - corners[2].x : 0f;
        float dy = corners[0].y < 0f ? -corners[0].y : corners[2].y > Screen.height ? Screen.height - corners[2].y : 0f;
        transform.position += new Vector3(dx, dy);
    }
}

public class InventoryGrid : MonoBehaviour
{
    public GameObject m_elementPrefab;
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    internal static bool s_visible;
    public InventoryGrid m_playerGrid;

    public static bool IsVisible() => s_visible;
}

public class UITooltip : MonoBehaviour
{
    public GameObject m_tooltipPrefab;
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    internal static bool s_userHidden;

    public bool IsVisible() => true;
    public static bool IsUserHidden() => s_userHidden;
}

public class Menu
{
    internal static bool s_visible;

    public static bool IsVisible() => s_visible;
}

public class Minimap
{
    internal static bool s_open;

    public static bool IsOpen() => s_open;
}

public class TextInput
{
    internal static bool s_visible;

    public static bool IsVisible() => s_visible;
}

public class Console
{
    internal static bool s_visible;

    public static bool IsVisible() => s_visible;
}

public class Chat
{
    public static Chat instance;
    internal bool m_focus;

    public bool HasFocus() => m_focus;
}

/// <summary>The keys and wheel of the current frame, set by the host.</summary>
public static class ZInput
{
    public static readonly HashSet<KeyCode> KeysDown = [], KeysHeld = [];
    public static float Wheel;

    /// <summary>
    /// The logWarning argument is ignored, and keys come from the sets the host fills each frame
    /// rather than from input devices. A key down this frame also counts as held.
    /// </summary>
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => KeysDown.Contains(key);
    public static bool GetKey(KeyCode key, bool logWarning = true) => KeysHeld.Contains(key) || KeysDown.Contains(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float GetMouseScrollWheel() => Wheel;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public float m_distance = 4f;

    private void LateUpdate() => UpdateCamera();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateCamera() => m_distance -= ZInput.GetMouseScrollWheel();
}
