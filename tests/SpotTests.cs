/*
 * Each test places a bed near the player under a large roof, opens the report once and checks the
 * Better spot line. It looks at the distance, direction words and level, or asserts the line is
 * absent. Open passes extra scene JSON, a roof box and a config into a fresh Session, with an
 * empty config by default.
 */
using Xunit;
using static Tests.Session;

namespace Tests;

/// <summary>A better spot nearby: under a roof, reachable, with room to stand, and strictly better.</summary>
public class SpotTests
{
    /// <summary>
    /// The box spans -10 to 10 on two axes, so the far bed is covered unless a test passes a
    /// smaller roof.
    /// </summary>
    private const string BigRoof = """{ "from": [-10, 0, -10], "to": [10, 3, 10] }""";
    // Just out of the radius from the player, within it from 1.5 m to the right.
    private static readonly string FarBed = Piece("Bed", "Bed", 1, 11.4f);

    private static string Open(string pieces, string more = "", string roof = BigRoof, string config = "")
    {
        using var s = new Session(Room(pieces, more: more, roof: roof), config);
        return s.Show("press N", "wait 1");
    }

    [Fact]
    public void BetterSpot_GivesDistanceDirectionAndLevel()
    {
        // The trailing newline checks that nothing follows the level.
        Assert.Contains("Better spot: <color=orange>2 m to your right</color>, comfort <color=#9CCC65>3</color>\n", Open(FarBed));
        Assert.DoesNotContain("Better spot", Open(FarBed, config: "[General]\nShowBetterSpot = false\n"));
    }

    [Fact]
    public void BetterSpot_IsNotOfferedThroughAWall_WithoutARoof_NearItsEdge_OrOnATie()
    {
        // A thin wall from 0.7 to 0.8 stands in the way. A roof ending at 1 or 2 leaves the spot
        // bare or near its edge. A second bed at -1 makes a tie.
        Assert.DoesNotContain("Better spot", Open(FarBed, """, "walls": [ { "from": [0.7, 0, -10], "to": [0.8, 3, 10] } ]"""));
        Assert.DoesNotContain("Better spot", Open(FarBed, roof: """{ "from": [-10, 0, -10], "to": [1, 3, 10] }"""));
        Assert.DoesNotContain("Better spot", Open(FarBed, roof: """{ "from": [-10, 0, -10], "to": [2, 3, 10] }"""));
        Assert.DoesNotContain("Better spot", Open(FarBed + ", " + Piece("Bed", "Bed", 1, -1)));
    }

    [Fact]
    public void BetterSpot_DirectionIsInWordsRelativeToTheCamera()
    {
        (string forward, string words)[] cases =
        [
            ("1, 0, 0", "ahead"), ("1, 0, 1", "ahead, to your right"), ("0, 0, -1", "to your left"),
            ("-1, 0, 0", "behind you"), ("-1, 0, -1", "behind you, to the left"),
        ];
        foreach (var (forward, words) in cases)
            Assert.Contains($"2 m {words}</color>", Open(FarBed, $$""", "cameraForward": [{{forward}}]"""));
    }
}
