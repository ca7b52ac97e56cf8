// Stand-in for the game's SDK: a city, the one producer.
namespace com.zennedex.empire.common.game.unit {
   public class CProducerUnit : CUnit {
      public string name_;
      /// <summary>Unit type in production, "CNUT" for none.</summary>
      public string producing_ = "CNUT";
      public int efficiency_ = 100;
      public string specialty_ = "";
      public bool isCapital_;
      public bool isImportant_;
      public int turnsToCompletion_;
   }
}
