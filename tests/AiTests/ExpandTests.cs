/*
 * Plays the Expand AI on small text maps, through the host's Program.run and through GameRun, then
 * checks the game's state, the host's printout and the player's log file. Each test builds its own
 * GameRun, so every test gets a fresh game and a fresh log folder. ai() adds the player with its
 * hints, start() begins the game, and play or playUntil advance turns. The commander and immunity
 * tests never call start(), so what they check is already set when the player is added. The log
 * assertions depend on exact phrases the AI writes, such as the waking-up line and the wing-base
 * lines.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EmpireHost;
using Xunit;

namespace AiTests {
   /// <summary>The Expand AI's jobs, played through its factory in the stand-in game.</summary>
   public class ExpandTests {
      /// <summary>
      /// Rows are read top down from the first non-empty line as y from 0, and each unit line gives
      /// type, owner position, x and y. So IN 0 3 1 stands beside the position-0 city at 2,2, and
      /// the neutral city that the island test waits for is at 6,2.
      /// </summary>
      private const string HOME = @"
..........
.+++++++..
.+0+++*+..
.+++++++..
..........
IN 0 3 1
IN 0 2 3
";

      /// <summary>
      /// The position-0 city at 3,2 and the neutral city at 7,7 lie on separate land masses with
      /// water between them, so only a carried unit can reach the target.
      /// </summary>
      private const string ACROSS = @"
............
.+++........
.++0........
.+++........
............
............
.......+++..
.......*++..
.......+++..
............
IN 0 2 1
";

      [Fact]
      public void ListDescribesBothFactories() {
         StringWriter sw = new StringWriter();
         Assert.Equal(0, Program.run(new[] { "--list" }, sw));
         string text = sw.ToString();
         Assert.Contains("Expand: Expand \"Expanding AI\" 1.0", text);
         Assert.Contains("hint GENERAL_NAME \"General Name\" default NULL", text);
         Assert.Contains("hint IMMUNE \"Immune To Drain\" default FALSE", text);
         Assert.Contains("hint GENERAL_FILE_NAME \"General Name File\" default NULL", text);
         Assert.Contains("build sets: EBUNITS ESUNITS EAUNITS EEUNITS", text);
         Assert.Contains("hint AI_SCRIPT \"AI Script Name\" default NULL", text);
      }

      /// <summary>
      /// Takes the text between ': ' and ' waking up' in the first matching log line; an empty
      /// string means no such line was logged.
      /// </summary>
      private static string commander(GameRun run, int pos) {
         return Regex.Match(run.log(pos), @": (.+) waking up").Groups[1].Value;
      }

      [Fact]
      public void CommanderComesFromFileThenHintThenPool() {
         string names = Path.GetTempFileName();
         File.WriteAllLines(names, new[] { "Hornblower" });
         // Both a names file and a GENERAL_NAME hint are given, and the name from the file must
         // win; the name is read from the log right after ai(), before any start().
         GameRun fromFile = new GameRun(HOME).ai(0, "Expand", "GENERAL_FILE_NAME=" + names, "GENERAL_NAME=Nelson");
         Assert.Equal("Hornblower", commander(fromFile, 0));

         // With only the hint, its value becomes the commander.
         GameRun fromHint = new GameRun(HOME).ai(0, "Expand", "GENERAL_NAME=Nelson");
         Assert.Equal("Nelson", commander(fromHint, 0));

         // Neither player has a name source, so each takes a name from a pool, and the two must
         // differ; the added CI line gives position 1 a unit of its own.
         GameRun pool = new GameRun(HOME + "CI 1 7 3\n").ai(0, "Expand").ai(1, "Expand");
         string first = commander(pool, 0), second = commander(pool, 1);
         Assert.NotEqual("", first);
         Assert.NotEqual(first, second);
      }

      [Fact]
      public void TakesTheNeutralCityOfItsIsland() {
         // playUntil checks before each turn, so at most 15 turns are played before the city at
         // 6,2 must belong to position 0.
         GameRun run = new GameRun(HOME).ai(0, "Expand").start();
         Assert.True(run.playUntil(() => run.owner(6, 2) == 0, 15));
      }

      [Fact]
      public void TakesANeutralCityAcrossWaterByTransport() {
         GameRun run = new GameRun(ACROSS).ai(0, "Expand").start();
         // Up to 30 turns are allowed, since the target can only be reached across water.
         Assert.True(run.playUntil(() => run.owner(7, 7) == 0, 30));
         // The printout must also hold an 'execute LA -> SS' line, the order that the test name
         // ties to the transport crossing.
         Assert.Contains("execute LA -> SS", run.printout());
      }

      [Fact]
      public void BuysOnTurnOneAndStartsItsGroupsOnTurnTwo() {
         GameRun run = new GameRun(HOME);
         // The points are set before ai() and start(), so the AI sees 54 on its first turn.
         run.game_.players_[0].buypoints_ = 54;
         run.ai(0, "Expand").start();
         run.play(1);
         // 54 points: a city (30) beside the first city, north of it first, then IN (4), TR (8), DE (8), IN.
         Assert.Equal(0, run.owner(2, 1));
         // All 54 points must be spent.
         Assert.Equal(0, run.game_.players_[0].buypoints_);
         // The two IN from the map plus the two bought give four IN, and with the bought DE and TR
         // that makes six units, compared sorted by type.
         Assert.Equal(new[] { "DE", "IN", "IN", "IN", "IN", "TR" }, run.unitsOf(0).Select(u => u.utype_).OrderBy(t => t).ToArray());
         // The turn-two group work must not have run after one turn; its log line, ending in 2,
         // appears only after the second turn.
         Assert.DoesNotContain("Running Turn One business", run.log(0));
         run.play(1);
         Assert.Contains("Running Turn One business 2", run.log(0));
      }

      [Fact]
      public void AttacksAnEnemyNextToItsInfantry() {
         // The position-1 IN at 4,1 stands next to the AI's IN at 3,1; position 1 has no AI and no
         // city.
         GameRun run = new GameRun(HOME + "IN 1 4 1\n").ai(0, "Expand").start();
         run.play(1);
         // After one turn no unit of position 1 may be left anywhere in the game.
         Assert.DoesNotContain(run.game_.units_, u => u.owner_ == 1);
         Assert.Contains("attacks IN#", run.printout());
      }

      // The first city is the wings' origin: a smaller y is north, a smaller x east, and a distance
      // of half the map or more counts the other way round.
      private const string WINGS_FAR_SOUTH = @"
............
.....0..0...
.+++++++++..
.++0++++++..
.+++++++++..
............
FI 0 5 1
";

      private const string WINGS_FAR_NORTH = @"
............
......0.....
.++++++++++.
.0+++++++++.
.++++++++++.
.++++++++++.
.++++++++++.
.++++++++++.
.++++++++++.
.++++++++++.
.++++++0+++.
............
FI 0 6 1
";

      [Theory]
      [InlineData(WINGS_FAR_SOUTH, 2, 3)]
      [InlineData(WINGS_FAR_NORTH, 3, 2)]
      public void WingGroupsAreBasedInTheirDirectionAndOrderedOnceATurn(string map, int northWest, int southEast) {
         GameRun run = new GameRun(map).ai(0, "Expand").start();
         run.play(3);
         // Each base line becomes group=city, kept in log order, so the expected string checks
         // both which base each group gets and the order in which the groups get them.
         string bases = string.Join(" ", Regex.Matches(run.log(0), @"Setting Base City (\d+) for Wing Group (\d)")
            .Select(m => m.Groups[2].Value + "=" + m.Groups[1].Value));
         // Groups 0 to 2 share the north-west base and groups 4 to 6 the south-east one; group 3
         // must log no base line at all.
         Assert.Equal($"0={northWest} 1={northWest} 2={northWest} 4={southEast} 5={southEast} 6={southEast}", bases);
         // The fighter, in group 0, is sent towards its base once in each turn.
         Assert.Equal(3, Regex.Matches(run.log(0), "Checking Wing Base :").Count);
      }

      [Fact]
      public void ImmuneHintAsksForDrainImmunity() {
         // The hint takes effect when the AI is added; no turn is played and start() is not
         // called.
         GameRun immune = new GameRun(HOME).ai(0, "Expand", "IMMUNE=TRUE");
         GameRun plain = new GameRun(HOME).ai(0, "Expand");
         Assert.True(immune.game_.slots_[0].immune_);
         Assert.False(plain.game_.slots_[0].immune_);
      }
   }
}
