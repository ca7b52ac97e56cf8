// Stand-in for the game: the start. Loads the AI plug-ins into a game of a map and plays its turns.
using System;
using System.Collections.Generic;
using System.IO;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.game.hints;

namespace EmpireHost {
   public static class Program {
      private const string USAGE = "usage: EmpireHost MAP [--ai POS=Expand|Standard]... [--turns N] [--hint POS:KEY=VALUE]... " +
                                   "[--buypoints POS=N]... [--supply] [--reload-at T] [--log DIR] [--list]";

      public static int Main(string[] args) {
         return run(args, Console.Out);
      }

      public static int run(string[] args, TextWriter output) {
         string map = null, logDir = "logs";
         int turns = 10, reloadAt = -1;
         bool list = false, supply = false;
         Dictionary<int, string> ais = new Dictionary<int, string>();
         Dictionary<int, Dictionary<string, string>> hints = new Dictionary<int, Dictionary<string, string>>();
         Dictionary<int, int> buypoints = new Dictionary<int, int>();
         for (int i = 0; i < args.Length; i++) {
            string a = args[i];
            string v = i + 1 < args.Length ? args[i + 1] : null;
            switch (a) {
               case "--list": list = true; continue;
               case "--supply": supply = true; continue;
               case "--ai": ais[int.Parse(v.Split('=')[0])] = v.Split('=')[1]; break;
               case "--turns": turns = int.Parse(v); break;
               case "--log": logDir = v; break;
               case "--reload-at": reloadAt = int.Parse(v); break;
               case "--buypoints": buypoints[int.Parse(v.Split('=')[0])] = int.Parse(v.Split('=')[1]); break;
               case "--hint": {
                     int colon = v.IndexOf(':'), eq = v.IndexOf('=');
                     int pos = int.Parse(v.Substring(0, colon));
                     if (!hints.ContainsKey(pos)) hints[pos] = new Dictionary<string, string>();
                     hints[pos][v.Substring(colon + 1, eq - colon - 1)] = v.Substring(eq + 1);
                     break;
                  }
               default:
                  if (a.StartsWith("--") || map != null) {
                     output.WriteLine(USAGE);
                     return 2;
                  }
                  map = a;
                  continue;
            }
            i++;
         }
         if (list) {
            foreach (string name in new[] { "Expand", "Standard" }) describe(name, Game.factory(name), output);
            return 0;
         }
         if (map == null || !File.Exists(map)) {
            output.WriteLine("no map file: " + map);
            return 1;
         }
         foreach (string name in ais.Values) {
            if (Game.factory(name) == null) {
               output.WriteLine("unknown AI: " + name);
               return 1;
            }
         }
         string units = Path.Combine(AppContext.BaseDirectory, "units.txt");
         Game game = new Game(File.ReadAllText(map), UnitType.load(units), output);
         game.logDir_ = logDir;
         game.rules_.useSupply_ = supply;
         game.reloadAt_ = reloadAt;
         foreach (KeyValuePair<int, int> bp in buypoints) game.players_[bp.Key].buypoints_ = bp.Value;
         foreach (KeyValuePair<int, string> ai in ais) {
            game.addAI(ai.Key, ai.Value, hints.ContainsKey(ai.Key) ? hints[ai.Key] : new Dictionary<string, string>());
         }
         game.start();
         for (int t = 0; t < turns; t++) game.playTurn();
         return 0;
      }

      /// <summary>A factory's description: its name, its hints with their defaults, its best build sets.</summary>
      public static void describe(string name, AIPlayerFactory factory, TextWriter output) {
         CDLLHints hints = factory.getHints();
         output.WriteLine(name + ": " + hints.info_.name_ + " \"" + hints.info_.title_ + "\" " + hints.info_.version_ +
                          " - " + hints.info_.description_);
         foreach (CDLLHintInfo h in hints.hints_.Values) {
            output.WriteLine("  hint " + h.key_ + " \"" + h.title_ + "\" default " + h.default_ + " - " + h.description_);
         }
         output.WriteLine("  build sets: " + string.Join(" ", factory.bestBuildSets()));
      }
   }
}
