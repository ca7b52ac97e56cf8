// Stand-in for the game's SDK: the events the game sends a player.
using System.Collections.Generic;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.common.game.unit;

namespace com.zennedex.empire.ai.common.cevent {
   /// <summary>"NUE" new unit, "DOE" object gone, "UUE" unit update, "MLE" map square.</summary>
   public class CGameEvent {
      public string type_;
      public uint gid_;
      public CUnit unit_;
      public CMapLocInfo locInfo_;
      public CUpdate cUpdate_;

      public CGameEvent(string type) {
         type_ = type;
      }

      public override string ToString() {
         return type_ + (gid_ != 0 ? " " + gid_ : "") + (unit_ != null ? " " + unit_ : "");
      }
   }

   /// <summary>"STE": a turn starts.</summary>
   public class CStartTurn : CGameEvent {
      public int turn_;
      public List<CUnit> unitAdds_ = new List<CUnit>();
      public List<CProductionReportData> prodData_ = new List<CProductionReportData>();
      /// <summary>How many more units the player may have before they drain.</summary>
      public int unitsBeforeDrain_;

      public CStartTurn(int turn) : base("STE") {
         turn_ = turn;
      }
   }

   /// <summary>"GSE": the game's state as one player knows it; also handed to aiRestored.</summary>
   public class CStateEvent : CGameEvent {
      public int w_;
      public int h_;
      public bool hwrap_;
      public bool vwrap_;
      public int turn_;
      public CGameMap map_;
      public List<CPlayerInfo> players_ = new List<CPlayerInfo>();
      public CGameRules rules_ = new CGameRules();
      /// <summary>Own units and cities.</summary>
      public List<CUnit> units_ = new List<CUnit>();
      /// <summary>Foreign units the player sees.</summary>
      public List<CUnit> spots_ = new List<CUnit>();

      public CStateEvent() : base("GSE") {
      }
   }
}
