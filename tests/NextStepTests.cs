/*
 * Checks the next-step and road-to-max sections of the comfort report by building small scenes out
 * of JSON fragments, opening the panel and matching the rendered rich text. Prefab, Tables,
 * Carrying and the station strings each yield a fragment that starts with a comma, so they can be
 * concatenated into the extra text passed to Room. Open then runs a fresh Session over that scene,
 * presses the show key, waits a second and returns everything shown. Config lines are appended to
 * a base that turns the flavour remark off.
 */
using Xunit;
using static Tests.Session;

namespace Tests;

/// <summary>The cheapest next piece, and the road to the most comfort this spot gives.</summary>
public class NextStepTests
{
    /// <summary>
    /// This station sits at (0, 0, 4) with range 20. The free-building test contrasts it with one
    /// at z 50, which reports that a Workbench is needed nearby.
    /// </summary>
    private const string Workbench = """, "stations": [ { "name": "Workbench", "at": [0, 0, 4], "range": 20 } ]""";

    /// <summary>
    /// cost is the inside of a JSON object, such as "Wood": 4. more is appended raw after cost, so
    /// it must begin with a comma, as ", "enabled": false" does.
    /// </summary>
    private static string Prefab(string name, string group, int comfort, string cost, string more = "", string station = "Workbench") =>
        $$"""{ "name": "{{name}}", "group": "{{group}}", "comfort": {{comfort}}, "station": "{{station}}", "cost": { {{cost}} } {{more}} }""";

    /// <summary>
    /// All prefabs go into a single table inside the outer array.
    /// </summary>
    private static string Tables(params string[] prefabs) => $""", "buildTables": [ [ {string.Join(", ", prefabs)} ] ]""";

    /// <summary>
    /// items and known are inserted as bare JSON contents, so empty strings give an empty inventory
    /// or no known pieces.
    /// </summary>
    private static string Carrying(string items, string known) => $$""", "carrying": { {{items}} }, "known": [ {{known}} ]""";

    /// <summary>
    /// Each call disposes its Session before returning, so nothing carries over from one Open to
    /// the next.
    /// </summary>
    private static string Open(string scene, string config = "")
    {
        using var s = new Session(scene, "[General]\nShowFlavor = false\n" + config);
        return s.Show("press N", "wait 1");
    }

    /// <summary>
    /// Chair and Stool share the Chair group, so only the better of the two counts toward the road,
    /// while Table is alone in its group.
    /// </summary>
    private static readonly string Chairs = Tables(Prefab("Chair", "Chair", 2, "\"Wood\": 4"), Prefab("Stool", "Chair", 1, "\"Wood\": 2"),
        Prefab("Table", "Table", 1, "\"Wood\": 8"));

    /// <summary>
    /// The room is empty and the player carries 4 Wood. That covers Stool (2) and Chair (4) but
    /// leaves Table (8) 4 short.
    /// </summary>
    private static readonly string Stocked = Room("", Carrying("\"Wood\": 4", "\"Chair\", \"Stool\", \"Table\""), Workbench + Chairs);

    [Fact]
    public void NextStep_IsTheCheapestPiece_WithItsMaterialsAndRunnersUp()
    {
        // Stool wins at 2 Wood. The runners-up show their shortfall, with Table's 8 minus the 4
        // carried giving 4 to fetch.
        Assert.Contains("""

            Cheapest next step: <color=orange>Stool</color> <color=#9CCC65>+1</color> <color=#B0B0B0>(chair)</color>
              Wood <color=#9CCC65>4/2</color>
              <color=#9CCC65>You can build it right now.</color>
              <color=#B0B0B0>Or: Chair +2 (ready), Table +1 (4 to fetch)</color>
            """, Open(Stocked));
    }

    [Fact]
    public void Road_TakesTheBestOfEachGroup_CheapestFirst_WithMaterialsPooled()
    {
        // Chair's +2 beats Stool's +1 in its group and Table adds +1. The pooled wood is 4 + 8 =
        // 12 against the 4 carried, and Chair comes first as the cheaper piece.
        Assert.EndsWith("""

            Road to comfort <color=#9CCC65>5</color> <color=#B0B0B0>(2 pieces, cheapest first)</color>
              Chair, Table
              All told: Wood <color=#E57373>4/12</color>
            camera: distance 4

            """, Open(Stocked));
        string off = Open(Stocked, "ShowNextStep = false\nShowRoadToMax = false\n");
        Assert.DoesNotContain("next step", off);
        Assert.DoesNotContain("Road", off);
    }

    [Fact]
    public void Suggestions_AreOrderedByMissingTotalGainStationThenName()
    {
        // Only a Forge stands here, so Yoke is the one piece whose station is in range and it is
        // shown as ready. Tied with Anvil and Bell on shortfall and cost, it comes ahead of them,
        // and they fall back to name order. Drum follows on its higher cost, and Cask is last, 2
        // short of its 12 Wood.
        string tables = Tables(Prefab("Cask", "Fire", 1, "\"Wood\": 12"), Prefab("Drum", "Chair", 1, "\"Wood\": 3"),
            Prefab("Bell", "Bed", 1, "\"Wood\": 2"), Prefab("Anvil", "Banner", 1, "\"Wood\": 2"),
            Prefab("Yoke", "Carpet", 1, "\"Wood\": 2", station: "Forge"), Prefab("Zither", "Table", 2, "\"Wood\": 2"));
        string scene = Room("", Carrying("\"Wood\": 10", "\"Cask\", \"Drum\", \"Bell\", \"Anvil\", \"Yoke\", \"Zither\""),
            """, "stations": [ { "name": "Forge", "at": [0, 0, 4], "range": 20 } ]""" + tables);
        // Five alternatives let every runner-up through.
        string shown = Open(scene, "Alternatives = 5\n");
        Assert.Contains("Cheapest next step: <color=orange>Zither</color>", shown);
        Assert.Contains("Or: Yoke +1 (ready), Anvil +1, Bell +1, Drum +1, Cask +1 (2 to fetch)", shown);
    }

    [Fact]
    public void Suggestions_SkipWhatAddsNothing_IsDisabled_NeedsAMissingDlc_OrIsUnknown()
    {
        string tables = Tables(Prefab("Stool", "Chair", 1, "\"Wood\": 1"), Prefab("Throne", "Chair", 3, "\"Wood\": 9"),
            Prefab("Lamp", "None", 1, "\"Wood\": 1", ", \"enabled\": false"), Prefab("Harp", "None", 1, "\"Wood\": 2", ", \"dlc\": \"beyond\""),
            Prefab("Secret", "None", 1, "\"Wood\": 1"));
        string known = Carrying("", "\"Stool\", \"Throne\", \"Lamp\", \"Harp\"");
        // A placed Chair of comfort 2 leaves Stool adding nothing and Throne only +1. Lamp is
        // disabled, Harp needs an absent dlc and Secret is unknown, so no runner-up remains.
        string shown = Open(Room(Piece("Chair", "Chair", 2, 1), known, Workbench + tables));
        Assert.Contains("Cheapest next step: <color=orange>Throne</color> <color=#9CCC65>+1</color>", shown);
        Assert.DoesNotContain("Or:", shown);

        // With the dlc present and unknown pieces allowed, Secret at 1 Wood becomes the cheapest,
        // but it is flagged as not unlocked. Lamp stays out because it is disabled.
        shown = Open(Room(Piece("Chair", "Chair", 2, 1), known, Workbench + tables + """, "dlc": ["beyond"]"""), "KnownPiecesOnly = false\n");
        Assert.Contains("""
            Cheapest next step: <color=orange>Secret</color> <color=#9CCC65>+1</color>
              <color=#B0B0B0>(not unlocked yet)</color>
            """, shown);
        Assert.Contains("Or: Harp +1 (2 to fetch), Throne +1 (9 to fetch)", shown);
    }

    [Fact]
    public void FreeBuilding_CostsNothing_ButStillNeedsAStationInRangeUnlessNoWorkbench()
    {
        // The station at z 50 lies outside its range of 20. With costs free the Chair's +2 puts it
        // ahead of Stool, and adding NoWorkbench drops the station need. Without either key,
        // Stool's 2 Wood against the 1 carried shows both needs.
        string far = """, "stations": [ { "name": "Workbench", "at": [0, 0, 50], "range": 20 } ]""" + Chairs;
        string player = Carrying("\"Wood\": 1", "\"Chair\", \"Stool\", \"Table\"");
        string shown = Open(Room("", player, far + """, "globalKeys": ["NoBuildCost"]"""));
        Assert.Contains("Costs: <color=#9CCC65>nothing (free building is on)</color>\n  <color=#E57373>Needs a Workbench nearby.</color>", shown);
        Assert.Contains("Cheapest next step: <color=orange>Chair</color>", shown);
        Assert.Contains("You can build it right now.", Open(Room("", player, far + """, "globalKeys": ["NoBuildCost", "NoWorkbench"]""")));
        Assert.Contains("Wood <color=#E57373>1/2</color>\n  <color=#E57373>Needs 1 more material and a Workbench nearby.</color>",
            Open(Room("", player, far)));
    }

    [Fact]
    public void NextStep_OutdoorsAsksForARoof_AndSaysWhenNothingIsLeft()
    {
        Assert.Contains("Next step: <color=orange>get under a roof</color>\n  <color=#B0B0B0>Shelter is +1, and furniture only counts indoors. With a roof here: comfort 4.</color>",
            Open(Room(Piece("Chair", "Chair", 2, 1), roof: "")));
        // Only Stool is known, and it adds nothing next to the placed Chair. Once Chair and Table
        // both stand and every piece counts, nothing in the game is left.
        string done = Room(Piece("Chair", "Chair", 2, 1), Carrying("", "\"Stool\""), Workbench + Chairs);
        string shown = Open(done);
        Assert.Contains("Next step: <color=#B0B0B0>nothing you know how to build would add comfort here. Unlock new pieces to go higher.</color>", shown);
        Assert.DoesNotContain("Road", shown);
        Assert.Contains("Next step: <color=#B0B0B0>nothing in the game would add comfort here. You've done it.</color>",
            Open(Room(Piece("Chair", "Chair", 2, 1) + ", " + Piece("Table", "Table", 1, 1)), "KnownPiecesOnly = false\n"));
    }

    [Fact]
    public void RoadMaterials_PoolLackingFirst_AndStopAtSix()
    {
        // Pooled, A needs 1 + 2 = 3. B is the only material already covered by the 5 carried, so
        // the six lacking ones fill the list and B becomes "and 1 more".
        string tables = Tables(Prefab("Altar", "None", 1, "\"A\": 1, \"B\": 1, \"C\": 1, \"D\": 1"),
            Prefab("Bench", "Chair", 1, "\"E\": 1, \"F\": 1, \"G\": 1, \"A\": 2"));
        Assert.Contains("All told: A <color=#E57373>0/3</color>, C <color=#E57373>0/1</color>, D <color=#E57373>0/1</color>, E <color=#E57373>0/1</color>, F <color=#E57373>0/1</color>, G <color=#E57373>0/1</color> <color=#B0B0B0>and 1 more</color>",
            Open(Room("", Carrying("\"B\": 5", "\"Altar\", \"Bench\""), Workbench + tables)));
    }
}
