// Stand-in for the game's SDK: what a player learns of one map square ("MLE").
namespace com.zennedex.empire.common.game.map {
   public class CMapLocInfo {
      public CLoc loc_;
      /// <summary>"S" sea, "L" land, "C" city, "B" not seen.</summary>
      public string terrain_;
      public bool road_;
      public bool mine_;
      public bool wasteland_;
      public int resource_;
   }
}
