using System.IO;
using System.Linq;
using Xunit;

namespace AiTests {
   /// <summary>Both AIs saved, rebuilt through their factories and played on.</summary>
   public class SaveTests {
      private static string map(string name) {
         return File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "maps", name));
      }

      [Theory]
      [InlineData("Expand", "islands.map")]
      [InlineData("Standard", "forces.map")]
      public void SaveReloadSaveGivesTheSameXml(string ai, string mapName) {
         GameRun run = new GameRun(map(mapName)).ai(0, ai).start();
         run.play(12);
         string first = run.game_.save(Path.Combine(run.logDir_, "a.xml"));
         run.game_.reload(first);
         Assert.Equal(first, run.game_.save(Path.Combine(run.logDir_, "b.xml")));
      }

      private const string ISLAND = @"
............
.0+++++++*..
.+++++++++..
............
IN 0 2 2
IN 0 3 2
";

      [Theory]
      [InlineData("Expand")]
      [InlineData("Standard")]
      public void ReloadedPlayerGoesOnWithItsPlans(string ai) {
         GameRun run = new GameRun(ISLAND).ai(0, ai).start();
         run.game_.reloadAt_ = 3;
         run.play(3);
         Assert.Contains("T3 saved the AIs to", run.printout());
         Assert.True(File.Exists(Path.Combine(run.logDir_, "save-3.xml")));
         Assert.NotEqual(0, run.owner(9, 1));
         Assert.True(run.playUntil(() => run.owner(9, 1) == 0, 20));
         if (ai == "Expand") {
            // The conquered island's stage city gathers its infantry, and the first one in is dropped.
            Assert.True(run.playUntil(() => run.log(0).Contains("Removing Inf"), 10));
         }
      }

      /// <summary>Asks position 0 to hold as soon as it has carried out its first order.</summary>
      private class HoldAfterFirstOrder : StringWriter {
         public GameRun run_;

         public override void WriteLine(string value) {
            base.WriteLine(value);
            if (value.Contains(" execute ") && run_ != null) run_.game_.slots_[0].holdAsked_ = true;
         }
      }

      [Theory]
      [InlineData("Expand")]
      [InlineData("Standard")]
      public void HoldAskedInMidTurnStopsTheTurn(string ai) {
         HoldAfterFirstOrder output = new HoldAfterFirstOrder();
         GameRun run = new GameRun(ISLAND, output).ai(0, ai).start();
         output.run_ = run;
         // The player holds at its next check: the Standard AI checks between its turn's steps, the
         // Expand AI when its next turn starts.
         Assert.True(run.playUntil(() => run.game_.slots_[0].holdAcked_, 2));
         string[] lines = run.printout().Split('\n');
         int held = System.Array.FindIndex(lines, l => l.Contains("P0 holds"));
         Assert.True(held > 0);
         Assert.DoesNotContain(lines.Skip(held + 1), l => l.Contains(" execute ") || l.Contains(" set "));
      }
   }
}
