// Stand-in for the game's SDK: the interfaces through which a player reaches the game.
using System.Collections.Generic;
using com.zennedex.empire.ai.common.cevent;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.common.game.unit;

namespace com.zennedex.empire.ai.common.proc {
   /// <summary>The game's events for a player, and its requests to hold.</summary>
   public interface AIEventInterfaceI {
      /// <summary>The next queued event of the player, null when there is none.</summary>
      CGameEvent nextEvent(int position);
      bool holdRequested(int position);
      void acknowledgeHold(int position);
      void setProgress(int position, uint progress);
   }

   /// <summary>A player's commands; each returns the game's result code.</summary>
   public interface AICommandInterfaceI {
      string setUnitOrder(int position, uint gid, COrder order);
      string executeUnitOrder(int position, uint gid);
      string setProduction(int position, uint gid, string utype, int option);
      string disbandUnit(int position, uint gid);
      string placeBPUnit(int position, string utype, CLoc loc);
   }

   public interface AIQueryI {
      /// <summary>Null for a type the game does not have.</summary>
      UnitQueryI unitQuery(string utype);
   }

   /// <summary>Answers from the whole game, not only what the player has seen.</summary>
   public interface AICheatI {
      void immuneToDrain(int position);
      int getLandMassId(int position, CLoc loc);
      int getSeaMassId(int position, CLoc loc);
      int getSeaMassSize(int position, int smid);
      List<uint> getCitiesByLandMass(int position, int lmid);
      List<uint> getCitiesBySeaMass(int position, int smid);
      CProducerUnit getCity(int position, uint gid);
      bool is_path(int position, CLoc from, CLoc to, string lsaCode);
      List<CUnit> getUnitsInRange(int position, string level, CLoc loc, int range);
      List<CLoc> buildPath(int position, CLoc from, CLoc to, string utype);
   }
}
