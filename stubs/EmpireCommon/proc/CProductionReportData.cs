// Stand-in for the game's SDK: one production report of a turn start; "PC" = pkey_ completed ckey_.
namespace com.zennedex.empire.common.game.proc {
   public class CProductionReportData {
      public string rtype_;
      public uint pkey_;
      public uint ckey_;
   }
}
