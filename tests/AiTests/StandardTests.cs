/*
 * Plays the Standard AI on small maps and checks both what happens in the game and what the AI
 * keeps in its save. saved() has the game write its save and returns the first AIP element; the
 * script and mission tests read attributes and lists from it through rulesOf and missionTargets.
 * Several tests write a temporary AI script and pass it through the AI_SCRIPT hint to change the
 * AI's data. Places in expected printout lines, such as BB#8@13,2, come from the unit lines of the
 * map strings, so editing those lines can break the matches.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.game.unit;
using Xunit;

namespace AiTests {
   /// <summary>The Standard AI's jobs, played through its factory in the stand-in game.</summary>
   public class StandardTests {
      /// <summary>
      /// The position-0 city at 1,1, the neutral city at 7,1 and both IN share one land mass.
      /// </summary>
      private const string HOME = @"
..........
.0+++++*..
.+++++++..
.+++++++..
..........
IN 0 2 2
IN 0 3 2
";

      /// <summary>
      /// Position 0 has IN, EN, SA and MI in its city at 1,1, a SU at sea and a BB at 13,2.
      /// Position 1 has a SA and a DE at 14,3, one diagonal step from the BB.
      /// </summary>
      private const string FORCES = @"
..................
.0++++++++........
.+++++++++........
.+++++++++........
..................
..........+++.....
..........+++.....
..........+++.....
..................
IN 0 2 2
EN 0 3 2
SA 0 1 1
MI 0 1 1
SU 0 6 6
SA 1 4 3
BB 0 13 2
DE 1 14 3
";

      private static XElement saved(GameRun run) {
         // The save is written under the run's log folder, and the text the game returns is
         // parsed.
         return XElement.Parse(run.game_.save(Path.Combine(run.logDir_, "check.xml"))).Element("AIP");
      }

      private static XElement rulesOf(XElement player, string utype) {
         // Gives null when no rule entry names the unit type.
         return player.Element("S_CNM").Elements("I").FirstOrDefault(i => i.Element("S_UT").Value == utype);
      }

      [Fact]
      public void ScriptFileIsReadOnTheFirstTurnAndBadDataIsLeftOut() {
         string script = Path.GetTempFileName();
         // The script holds a bad BID ZZ next to IN, a drain limit, a default for IN, one valid IN
         // rule, and one DE rule whose EQ is replaced by XX.
         File.WriteAllLines(script, new[] {
            "[SAI_UT_AIR_EXPLORE][IN][ZZ]",
            "[SAI_DRAIN_LIMIT][42]",
            "[SAI_ROE_DEF][IN][ME]",
            "[SAI_ROE][IN][(O)(TYPE)(EQ)(TR)][NA]",
            "[SAI_ROE][DE][(O)(TYPE)(XX)(TR)][ME]",
         });
         GameRun run = new GameRun(HOME).ai(0, "Standard", "AI_SCRIPT=" + script).start();
         // One turn is enough, because the script is read on the first turn.
         run.play(1);
         XElement player = saved(run);
         Assert.Equal("42", player.Attribute("S_DL").Value);
         // Only IN is kept from the list; ZZ is dropped and logged.
         Assert.Equal(new[] { "IN" }, player.Element("S_UAX").Elements("I").Select(i => i.Value).ToArray());
         Assert.Contains("Bad BID: ZZ", run.log(0));
         Assert.Contains("Bad AI Script Data", run.log(0));
         // The valid IN rule gives exactly one RCC element. The DE rule with XX is refused, so DE
         // has no RCC, or no entry at all, which ?? treats as empty.
         Assert.Single(rulesOf(player, "IN").Descendants("RCC"));
         Assert.Empty(rulesOf(player, "DE")?.Descendants("RCC") ?? Enumerable.Empty<XElement>());

         GameRun builtIn = new GameRun(HOME).ai(0, "Standard").start();
         builtIn.play(1);
         XElement standard = saved(builtIn);
         // Without a script, the built-in data must set the drain limit to 6 and hold an entry for
         // BB.
         Assert.Equal("6", standard.Attribute("S_DL").Value);
         Assert.NotNull(rulesOf(standard, "BB"));
      }

      [Fact]
      public void ExplorationRevealsLandAndSea() {
         GameRun run = new GameRun(FORCES).ai(0, "Standard").start();
         // The seen_ array is taken once and read again after the turns, so the test relies on the
         // game updating that same array.
         string[,] seen = run.game_.slots_[0].seen_;
         int land = seen.Cast<string>().Count(c => c == "L"), sea = seen.Cast<string>().Count(c => c == "S");
         run.play(8);
         Assert.True(seen.Cast<string>().Count(c => c == "L") > land);
         // Sea must grow by more than ten cells, and land by at least one.
         Assert.True(seen.Cast<string>().Count(c => c == "S") > sea + 10);
      }

      [Fact]
      public void TakesTheNeutralCityOfItsIsland() {
         GameRun run = new GameRun(HOME).ai(0, "Standard").start();
         Assert.True(run.playUntil(() => run.owner(7, 1) == 0, 15));
      }

      [Fact]
      public void SetsProductionFromTheScriptLists() {
         GameRun run = new GameRun(HOME).ai(0, "Standard").start();
         run.play(1);
         // The city at 1,1 is the AI's; after one turn its production must be one of the four
         // types.
         string producing = ((CProducerUnit)run.at(1, 1)).producing_;
         Assert.Contains(producing, new[] { "IN", "FI", "TR", "DE" });
      }

      [Fact]
      public void SubMorphsSatelliteLaunchesEngineerBuilds() {
         GameRun run = new GameRun(FORCES).ai(0, "Standard").start();
         run.play(2);
         // After two turns the SU must have become SS or SD, a SA must be at level O, and a unit
         // of one of the four listed types must exist.
         Assert.Contains(run.unitsOf(0), u => u.utype_ == "SS" || u.utype_ == "SD");
         Assert.Contains(run.unitsOf(0), u => u.utype_ == "SA" && u.level_ == "O");
         Assert.Contains(run.unitsOf(0), u => new[] { "OF", "PT", "FT", "AB" }.Contains(u.utype_));
         // This line pins the MI's id 5 and its place 1,1, which come from the map's unit lines.
         Assert.Contains("MI#5@1,1 execute LCH -> SS", run.printout());
      }

      [Fact]
      public void NukeIsLaunchedAtAnEnemyCityAndDetonates() {
         // The enemy city is on the AI's home land mass, which loses it with the detonation.
         GameRun run = new GameRun(@"
.........
.0++++1..
.++++++..
.........
NU 0 1 1
IN 0 2 2
FT 1 6 1
").ai(0, "Standard").start();
         // Up to 20 turns are allowed for the detonation line, and the city at 6,1 must then be
         // gone.
         Assert.True(run.playUntil(() => run.printout().Contains("detonation at 6,1"), 20));
         Assert.Null(run.at(6, 1));
         Assert.Matches(@"NU#\d+@\S+ execute REE -> SS", run.printout());
         // Three more turns with no assertion: the game must go on without throwing once the city
         // is gone.
         run.play(3);
      }

      [Fact]
      public void SightedEnemyDrawsItsRoeReaction() {
         GameRun run = new GameRun(FORCES).ai(0, "Standard").start();
         run.play(1);
         // The BB at 13,2 must fire at the DE, and no DE may remain after the turn.
         Assert.Contains("BB#8@13,2 fires at DE#", run.printout());
         Assert.DoesNotContain(run.game_.units_, u => u.utype_ == "DE");

         // In an OR rule a production condition, which a ship cannot meet, leaves the range
         // condition to decide.
         string script = Path.GetTempFileName();
         File.WriteAllLines(script, new[] { "[SAI_ROE_DEF][BB][NA]", "[SAI_ROE][BB][(O)(PEFF)(GE)(0)(RNG)(LE)(FRNG)][FE]" });
         GameRun orRule = new GameRun(FORCES).ai(0, "Standard", "AI_SCRIPT=" + script).start();
         orRule.play(1);
         // The same shot is expected as in the built-in run, now decided by the script's rule.
         Assert.Contains("BB#8@13,2 fires at DE#", orRule.printout());
      }

      [Fact]
      public void ReactingShipGoesBackToItsOrders() {
         GameRun run = new GameRun(@"
..................
.0++++++++........
.+++++++++........
..................
..................
BB 0 16 4
").ai(0, "Standard").start();
         // After one turn the lone BB must be under an HM order.
         run.play(1);
         CUnit bb = run.unitsOf(0).Single();
         Assert.Equal("HM", bb.ord_.ordType_);
         // Two destroyers appear beside it: it fires at one, then, its shot spent, passes over the other.
         run.game_.create("DE", 1, new CLoc(bb.getLoc().x - 1, bb.getLoc().y));
         run.game_.create("DE", 1, new CLoc(bb.getLoc().x + 1, bb.getLoc().y));
         // Only printout written after this point is searched, so the set lines of the first turn
         // do not count.
         int before = run.printout().Length;
         run.play(1);
         string[] orders = System.Text.RegularExpressions.Regex.Matches(run.printout().Substring(before), @"BB#\d+@\S+ set (\w+)")
            .Select(m => m.Groups[1].Value).Take(5).ToArray();
         // Take(5) keeps the first five set lines; any later ones are not checked.
         Assert.Equal(new[] { "NO", "RF", "HM", "NO", "HM" }, orders);
      }

      [Fact]
      public void GeneralsMakeForDifferentCitiesOfTheirIsland() {
         GameRun run = new GameRun(@"
.........
.0++++0..
.++++++..
.........
GE 0 2 1
GE 0 3 1
").ai(0, "Standard").start();
         // The positions are compared as sorted keys, so either general may hold either city, but
         // both cities must be held within 5 turns.
         Assert.True(run.playUntil(() => run.unitsOf(0).Where(u => u.utype_ == "GE").Select(u => u.getLoc().getKey())
            .OrderBy(k => k).SequenceEqual(new[] { "1,1", "6,1" }), 5));
      }

      [Fact]
      public void TakesANeutralCityAcrossWaterWithATransport() {
         GameRun run = new GameRun(@"
..............
.+++..........
.++0..........
.+++....+++...
........*++...
........+++...
..............
IN 0 2 1
IN 0 1 3
IN 0 2 3
TR 0 3 2
").ai(0, "Standard").start();
         // A TR and three IN start on the home land; the neutral city at 8,4 must fall within 35
         // turns, and an LSO order must be executed.
         Assert.True(run.playUntil(() => run.owner(8, 4) == 0, 35));
         Assert.Matches(@"execute LSO #\d+ -> SS", run.printout());
      }

      private static string[] missionTargets(XElement player, string list) {
         // Takes the S_CRID attribute of each S_CAP entry; the values are then compared with the
         // city's gid as text.
         return player.Element(list).Elements("S_CAP").Select(c => c.Attribute("S_CRID").Value).ToArray();
      }

      [Fact]
      public void CityChangingOwnerMovesTheMissionsAimedAtIt() {
         // The neutral city is next to the AI's and on its island; P1's infantry is out of its sight.
         GameRun run = new GameRun(@"
.....
.0*+.
.....
IN 1 3 1
").ai(0, "Standard").start();
         // After one turn the neutral city must be among the S_NCAP targets.
         run.play(1);
         CProducerUnit city = (CProducerUnit)run.at(2, 1);
         string gid = city.gid_.ToString();
         Assert.Contains(gid, missionTargets(saved(run), "S_NCAP"));
         // The host gives the city to position 1's IN directly; the AI sees the change on its next
         // turn.
         run.game_.takeCity(city, run.game_.units_.First(u => u.owner_ == 1));
         run.play(1);
         XElement player = saved(run);
         Assert.DoesNotContain(gid, missionTargets(player, "S_NCAP"));
         // The gid must leave S_NCAP and appear in S_ECAP.
         Assert.Contains(gid, missionTargets(player, "S_ECAP"));
      }

      [Fact]
      public void PlaysOnAfterLosingACityAndSeesItsTaker() {
         // P0's second city is out of the sight of its other city when P1 takes it.
         GameRun run = new GameRun(@"
.........
.0++++0..
.+++++++.
.........
....+....
.........
IN 1 4 4
").ai(0, "Standard").start();
         run.play(1);
         CProducerUnit city = (CProducerUnit)run.at(6, 1);
         run.game_.takeCity(city, run.game_.units_.First(u => u.owner_ == 1));
         // Three turns give the AI time to see the city that was taken.
         run.play(3);
         // getHostAtLoc at 6,1 with L and 0 must return a unit of position 1, so the AI has
         // recorded who took the city.
         CUnit seen = ((AIPlayerData)run.game_.slots_[0].ai_).getHostAtLoc(new CLoc(6, 1), "L", 0);
         Assert.Equal(1, seen.owner_);
      }

      [Fact]
      public void BothAisPlaySixtyTurnsOfOneMap() {
         // islands.map must be in a maps folder beside the test binaries.
         string map = File.ReadAllText(Path.Combine(mapsFolder(), "islands.map"));
         GameRun run = new GameRun(map).ai(0, "Expand").ai(1, "Standard").start();
         run.play(60);
         // An exception written to a log shows its type name, which ends in Exception for the
         // usual types, so neither log may contain the word.
         Assert.DoesNotContain("Exception", run.log(0));
         Assert.DoesNotContain("Exception", run.log(1));
         // Each player must have executed at least one order, shown in lines of the form T<turn>
         // P<pos>.
         Assert.Matches(@"T\d+ P0 \S+ execute", run.printout());
         Assert.Matches(@"T\d+ P1 \S+ execute", run.printout());
      }

      private static string mapsFolder() {
         return Path.Combine(System.AppContext.BaseDirectory, "maps");
      }
   }
}
