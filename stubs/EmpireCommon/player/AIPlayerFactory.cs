// Stand-in for the game's SDK: what the game holds of a plug-in and of each player it makes.
using System.Collections.Generic;
using com.zennedex.empire.ai.common.cevent;
using com.zennedex.empire.ai.common.proc;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.ai.common.player {
   public abstract class AIPlayerFactory {
      public abstract List<string> bestBuildSets();

      public abstract CDLLHints getHints();

      public abstract AIPlayer createAIPlayer(int position, string logpath, string logname, CDLLHints hints,
                                              AIEventInterfaceI aiEvent, AICommandInterfaceI command,
                                              AIQueryI query, AICheatI cheat, int logLevel);

      /// <summary>bin stands on the start tag the game saved the player under.</summary>
      public abstract AIPlayer reloadAIPlayer(int position, CEncodedObjectInputBufferI bin, string logpath, string logname,
                                              AIEventInterfaceI aiEvent, AICommandInterfaceI command,
                                              AIQueryI query, AICheatI cheat, int logLevel);
   }

   public abstract class AIPlayer {
      /// <summary>Plays the player's turn.</summary>
      public abstract void playTurn();

      /// <summary>Saves the player into the object the game has opened for it.</summary>
      public abstract void encodeInternal(CEncodedObjectOutputBufferI output);

      /// <summary>Called after a reload with the game's state.</summary>
      public abstract void aiRestored(CStateEvent cse);
   }

   /// <summary>A player of the game as the others see it.</summary>
   public class CPlayerInfo {
      public int buypoints_;
      public bool human_;

      /// <summary>True for a human player, false for a computer one.</summary>
      public bool isEvilHuman() {
         return human_;
      }
   }

   public class CGameRules {
      public bool useSupply_;
   }
}
