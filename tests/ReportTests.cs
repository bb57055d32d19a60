/*
 * Each test builds a scene with Room and Piece, opens the report through Open or its own Session
 * (press N, then wait 1), and asserts on fragments of the shown text or on the session log. Most
 * runs pass NoRemark, so the pooled remark stays out of the blocks matched exactly. Extra config
 * lines under [General] switch report sections off or cap their length. The remark test turns the
 * remark back on and checks it against the pools read by reflection.
 */
using System.Linq;
using System.Reflection;
using OdinsHearth;
using Xunit;
using static Tests.Session;

namespace Tests;

/// <summary>The comfort report: level and rest, what counts and what doesn't, fires, Odin's remark.</summary>
public class ReportTests
{
    /// <summary>
    /// ShowFlavor off keeps the remark out, so the expected text can be matched exactly.
    /// </summary>
    private const string NoRemark = "[General]\nShowFlavor = false\n";
    private static readonly string Bed = Piece("Bed", "Bed", 1, -2);

    /// <summary>
    /// The session is disposed after a single showing, so tests that need a second showing or the
    /// log build their own Session.
    /// </summary>
    private static string Open(string scene, string config = NoRemark)
    {
        using var s = new Session(scene, config);
        return s.Show("press N", "wait 1");
    }

    [Fact]
    public void Status_GivesLevelShelterFireRestAndBest()
    {
        // Level 3 is base 1, shelter +1 and the bed's +1, as the Lists test spells out. The 18:00
        // left is ttl 1200 minus time 120, which is 1080 s.
        string shown = Open(Room(Bed, """, "effects": ["CampFire"], "rested": { "time": 120, "ttl": 1200 }, "bestStreak": 14"""));
        Assert.Contains("""
            title: Comfort level 3
            text:
            Sheltered: <color=#9CCC65>yes</color>
            Near a fire: <color=#9CCC65>yes</color>
            Rested: <color=orange>18:00</color> left, resting here gives 10 min
            Best ever: <color=orange>14</color>
            """, shown);
    }

    [Fact]
    public void RestLine_TakesEachOfItsForms_WithReasonsOnlyWhenNotResting()
    {
        const string resting = """, "effects": ["CampFire"], "resting": { "time": 25, "delay": 20 }""";
        // With time 4 of delay 20, the first case reads rested in 16 s. A 62 s ttl less 0.8 s
        // elapsed still shows 1:02, so the time left is not rounded down.
        const string rested = """, "rested": { "time": 0.8, "ttl": 62 }""";
        (string player, string line)[] cases =
        [
            (resting.Replace("25", "4"), "Rested: resting, rested in <color=orange>16 s</color>, for <color=orange>10 min</color>"),
            (resting, "Rested: <color=#9CCC65>resting</color>, for <color=orange>10 min</color>"),
            (resting + rested, "Rested: <color=orange>1:02</color> left (topping up)"),
            (rested, "Rested: <color=orange>1:02</color> left, resting here gives 10 min"),
            ("", "Rested: <color=#E57373>no</color>, resting here gives <color=orange>10 min</color>"),
        ];
        foreach (var (player, line) in cases)
        {
            string shown = Open(Room(Bed, player));
            Assert.Contains(line, shown);
            // The no-fire reason shows exactly when the player isn't resting. That includes the
            // rested-only and empty cases, which carry no CampFire effect.
            Assert.Equal(!player.Contains("resting"), shown.Contains("Can't rest: no fire close by"));
        }
    }

    [Fact]
    public void CantRest_ListsEachReasonThatHolds_ACozyAreaLiftingWetAndCold()
    {
        const string player = """, "sensed": true, "effects": ["Wet", "Cold", "Burning"]""";
        // With no roof and nothing placed, every reason holds and they are listed in this order.
        Assert.Contains("Can't rest: no fire close by, sit down or get under a roof, you're wet, you're cold, you're on fire, something has your scent",
            Open(Room("", player, roof: "")));
        // A cozy area drops the shelter, wet and cold reasons, even with Freezing in place of
        // Cold. The trailing < checks that nothing follows the scent reason.
        Assert.Contains("Can't rest: no fire close by, you're on fire, something has your scent<",
            Open(Room("", player.Replace("\"Cold\"", "\"Freezing\""), """, "cozyAreas": [ { "at": [0, 0, 0], "radius": 1 } ]""")));
    }

    [Fact]
    public void Lists_SayWhatCountsAndWhyTheRestDoesNot()
    {
        // The Chair-group stools and the extra rugs set up both kinds of exclusion, and the
        // Campfire must land in Not counting as unlit.
        string pieces = string.Join(", ", Bed, Piece("Chair", "Chair", 2, 1), Piece("Stool", "Chair", 1, 2), Piece("Stool", "Chair", 1, 3),
            Piece("Campfire", "Fire", 1, 2, 2, Fire(0)), Piece("Rug", "None", 1, 1, 1), Piece("Rug", "None", 1, 1, 2), Piece("Rug", "None", 1, 1, 3));
        // ShowFires is off, so the block ends after Not counting. The blank lines at both ends pin
        // the whole section.
        Assert.Contains("""

            Counting <color=#B0B0B0>(base 1, shelter +1)</color>
              <color=orange>+1</color>  Rug
              <color=orange>+1</color>  Bed <color=#B0B0B0>(bed)</color>
              <color=orange>+2</color>  Chair <color=#B0B0B0>(chair)</color>

            Not counting
              Rug x2: <color=#B0B0B0>you've already got one</color>
              Campfire: <color=#B0B0B0>not lit</color>
              Stool x2: <color=#B0B0B0>Chair counts instead</color>

            """, Open(Room(pieces), NoRemark + "ShowFires = false\n"));
        // MaxListed = 1 cuts each list to one entry and says how many were left out.
        Assert.Contains("""
              <color=orange>+1</color>  Rug
              <color=#B0B0B0>...and 2 more</color>

            Not counting
              Rug x2: <color=#B0B0B0>you've already got one</color>
              <color=#B0B0B0>...and 2 more</color>
            """, Open(Room(pieces), NoRemark + "MaxListed = 1\n"));
        // Without a roof only the would-count line shows: Rug, Bed and Chair make the three
        // pieces.
        string outdoors = Open(Room(pieces, roof: ""));
        Assert.Contains("Under a roof, 3 pieces here would count.", outdoors);
        Assert.DoesNotContain("Not counting", outdoors);
        Assert.Contains("Nothing yet.", Open(Room()));
    }

    [Fact]
    public void Replay_DropsOnlyACopyDirectlyAhead_AndWarnsOnceWhenTheGameDisagrees()
    {
        // The game's order puts Throne (name descending) between the two rugs, so the replay
        // counts both; the stand-in game counts each ungrouped name once.
        string pieces = string.Join(", ", Piece("Rug", "None", 2, 1), Piece("Rug", "None", 1, 2), Piece("Throne", "None", 1, 3));
        using var s = new Session(Room(pieces), NoRemark);
        // The game's 5 is base 1, shelter 1, Rug 2 and Throne 1. The replay's 6 adds the second
        // Rug's 1.
        Assert.Contains("title: Comfort level 5", s.Show("press N", "wait 1"));
        Assert.Contains("""
              <color=orange>+2</color>  Rug
              <color=orange>+1</color>  Throne
              <color=orange>+1</color>  Rug
            """, s.Show());
        const string warning = "[Warning: Odin's Hearth] Comfort rules may have changed: the game says 5, the hearth's replay says 6.";
        // Show runs twice, yet the warning must appear on exactly one log line.
        Assert.Single(s.Log.Split('\n'), l => l.StartsWith(warning));
    }

    [Fact]
    public void Fires_TellTimeLeftAndRoom_OrOut_OrForever()
    {
        // Two Firepits are placed, but the block expects only one Firepit line.
        string pieces = string.Join(", ", Piece("Firepit", "Fire", 1, 1, 0, Fire(1, 3599)), Piece("Hearth", "Fire", 1, 2, 0, Fire(0)),
            Piece("Brazier", "None", 1, 3, 0, Fire(0.08f)), Piece("Torch", "None", 1, 4, 0, Fire(0, more: ", \"infinite\": true")),
            Piece("Firepit", "Fire", 1, 1, 1, Fire(5)));
        Assert.Contains("""

            Fires
              Torch: <color=#9CCC65>burns forever</color>
              Brazier: <color=#E57373>1 min</color> left <color=#B0B0B0>(room for 9 Wood)</color>
              Firepit: <color=orange>1 h 0 min</color> left <color=#B0B0B0>(room for 9 Wood)</color>
              Hearth: <color=#E57373>out</color>, add Wood

            """, Open(Room(pieces, more: """, "translations": { "$item_wood": "Wood" }""")));
    }

    [Fact]
    public void Remark_ComesFromTheTierPool_HoldsWhileOpen_AndEachPartSwitchesOff()
    {
        // Reads the private static string arrays of HearthText by name, so a shown remark can be
        // checked against its pool.
        string[] Pool(string name) => (string[])typeof(Plugin).Assembly.GetType("OdinsHearth.HearthText")
            .GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // Takes the text between the italic colored tag and its closing tags, which is where the
        // remark sits.
        string Remark(string shown) => shown.Split("<i><color=#B9B3A8>")[1].Split("</color></i>")[0];

        using (var s = new Session(Room(Bed, """, "effects": ["CampFire"]""")))
        {
            string remark = Remark(s.Show("press N", "wait 1"));
            Assert.Contains(remark, Pool("Spartan"));
            // Two seconds later the same remark is shown, so it holds while the report stays open.
            Assert.Equal(remark, Remark(s.Show("wait 2")));
        }
        // An empty config leaves the remark on, and without a roof it comes from the Outdoors
        // pool.
        Assert.Contains(Remark(Open(Room(Bed, roof: ""), "")), Pool("Outdoors"));

        string pieces = string.Join(", ", Bed, Piece("Stool", "Bed", 1, 1, 0, Fire(1)));
        string bare = Open(Room(pieces), NoRemark + "ShowCounted = false\nShowIgnored = false\nShowFires = false\n");
        // Past the first three lines, text: leads straight into Sheltered, since the remark and
        // every list are off.
        Assert.StartsWith("text:\nSheltered:", bare.Split("\n", 4)[3]);
        Assert.DoesNotContain("Counting", bare);
        Assert.DoesNotContain("Not counting", bare);
        Assert.DoesNotContain("Fires", bare);
    }
}
