/*
 * Creates Expand players for new or restored games, and reports their build sets and hints. A new
 * player takes its name from the name file, then from the hints, and otherwise from a pool of
 * built-in names. A restored player is rebuilt from encoded attributes and the input buffer.
 */
using com.zennedex.empire.ai.expand.player;
using System;
using System.Collections.Generic;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.ai.common.proc;
using com.zennedex.empire.common.util.xml;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.util.random;

public class ExpandAI : AIPlayerFactory {
   /// <summary>
   /// Returns the four build set codes in a new list each call, in a fixed order.
   /// </summary>
   public override List<string> bestBuildSets() {
      List<string> sets = new List<string>();
      sets.Add("EBUNITS");
      sets.Add("ESUNITS");
      sets.Add("EAUNITS");
      sets.Add("EEUNITS");
      return sets;
   }


   public override CDLLHints getHints() {
      return ExpandPlayer.getHints();
   }

   public override AIPlayer createAIPlayer(int position, string logpath, string logname, CDLLHints hints,
                                    AIEventInterfaceI aiEvent, AICommandInterfaceI command,
                                    AIQueryI query, AICheatI cheat, int logLevel)
   {
      // The pool refills from leaders_ whenever it is empty, so randomly drawn names do not repeat
      // until every one has been used.
      if (aiGroup_.Count == 0) { // initialize for a new game.
         for (int i = 0; i < leaders_.Length; i++) {
            aiGroup_.Add(leaders_[i]);
         }
      }
      string generalFileName = hints.getValue(AIPlayerData.GENERAL_FILE_NAME);
      string generalName = AIPlayerData.getRandomNameFromFile(generalFileName);
      // The literal string "NULL" counts as no name, both here and for the hint checked below.
      if (generalName == null || generalName.Equals("NULL")) {
         // It wasn't there or it was bad. Get it from the hints.
         generalName = hints.getValue(AIPlayerData.GENERAL_NAME);
      }
      if (generalName == null || generalName.Equals("NULL")) {
         // It isn't there Get one at random
         int which = random_.nextInt(aiGroup_.Count);
         generalName = aiGroup_[which];
         // Removing the drawn entry keeps this factory from drawing it again until the pool
         // refills.
         aiGroup_.RemoveAt(which);
      }

      return new ExpandPlayer(position, generalName, logpath, logname, hints, 
                               aiEvent, command, query, cheat, logLevel);
   }

   public override AIPlayer reloadAIPlayer(int position, CEncodedObjectInputBufferI bin, string logpath, string logname,
                               AIEventInterfaceI aiEvent, AICommandInterfaceI command,
                               AIQueryI query, AICheatI cheat, int logLevel) {
      // The attribute map goes to the restore constructor, which reads the rest of the state from
      // the same buffer.
      Dictionary<string, string> caMap = bin.getAttributes();
      return new ExpandPlayer(position, caMap, bin, logpath, logname, aiEvent, command, query, cheat, logLevel);
   }

   private readonly List<string> aiGroup_ = new List<string>();
   private static readonly String[] leaders_ = new String[] {"De Balboa","Cabot","Cartier","De Champlain","Columbus","Drake","Da Gama",
         "Hudson","De Leon","Lewis","Clark","Magellan","Pizarro","De Soto","Vespucci"};

   private readonly CMTRandom random_ = new CMTRandom();
}
