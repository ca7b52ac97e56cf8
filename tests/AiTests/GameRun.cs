/*
 * Wraps one host Game for a test. It builds the game from a map text and from the units.txt that
 * sits beside the test binaries, sends the printout to a StringWriter and puts the player logs in
 * a fresh temp folder. Setup calls (ai, start) return the run itself so they can be chained, and
 * play or playUntil drive the turns. The read helpers look up cities, owners, non-city units and
 * log text straight from the game's public fields, so they always show the state after the last
 * turn played.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.zennedex.empire.common.game.unit;
using EmpireHost;

namespace AiTests {
   /// <summary>A game of the stand-in on a small map, with its printout and its players' logs.</summary>
   public class GameRun {
      public readonly Game game_;
      public readonly StringWriter out_;
      /// <summary>
      /// Each GameRun gets a new folder name, so tests that run side by side never read each
      /// other's logs.
      /// </summary>
      public readonly string logDir_ = Path.Combine(Path.GetTempPath(), "aitests-" + Guid.NewGuid().ToString("N"));

      public GameRun(string map, StringWriter output = null) {
         out_ = output ?? new StringWriter();
         // units.txt must be in the test output folder; the map text carries its unit lines along
         // with the terrain.
         game_ = new Game(map, UnitType.load(Path.Combine(AppContext.BaseDirectory, "units.txt")), out_);
         game_.logDir_ = logDir_;
      }

      public GameRun ai(int pos, string name, params string[] hints) {
         Dictionary<string, string> values = new Dictionary<string, string>();
         // Each hint is split at its first '=', so a value may itself contain '='. A hint without
         // '=' makes Substring throw, and a repeated key keeps its last value.
         foreach (string h in hints) values[h.Substring(0, h.IndexOf('='))] = h.Substring(h.IndexOf('=') + 1);
         game_.addAI(pos, name, values);
         return this;
      }

      public GameRun start() {
         game_.start();
         return this;
      }

      /// <summary>Plays turns until the condition holds; false when it never does within max turns.</summary>
      public bool playUntil(Func<bool> condition, int max) {
         // The condition is tested before each turn and once more after the last, so a condition
         // already true plays no turn, and a max of 15 plays at most 15 turns.
         for (int t = 0; t < max; t++) {
            if (condition()) return true;
            game_.playTurn();
         }
         return condition();
      }

      public void play(int turns) {
         for (int t = 0; t < turns; t++) game_.playTurn();
      }

      public CUnit at(int x, int y) {
         // cityAt gives null where no city stands, as the nuke test expects, so owner() at such a
         // place throws a NullReferenceException.
         return game_.cityAt(new com.zennedex.empire.common.game.map.CLoc(x, y));
      }

      public int owner(int x, int y) {
         return at(x, y).owner_;
      }

      public List<CUnit> unitsOf(int pos) {
         // Cities are CProducerUnit and are left out, so the list holds only non-city units.
         return game_.units_.Where(u => u.owner_ == pos && !(u is CProducerUnit)).ToList();
      }

      public string log(int pos) {
         string path = Path.Combine(logDir_, game_.logName(pos));
         // FileShare.ReadWrite lets the read open the file while a writer still has it open for
         // appending.
         using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
         using (StreamReader r = new StreamReader(fs)) return r.ReadToEnd();
      }

      public string printout() {
         return out_.ToString();
      }
   }
}
