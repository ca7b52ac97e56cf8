// Stand-in for the game's SDK: what the game tells of one unit type.
namespace com.zennedex.empire.common.game.proc {
   public interface UnitQueryI {
      string utype();
      int buypoints();
      int mvs();
      int mvr();
      bool isCity();
      bool isLand();
      bool isSea();
      bool isAir();
      bool isProducer();
      bool canMove(string terrain);
      bool canMoveCombat(string utype);
      bool canRangeFireAttack(string utype);
      bool canTransportDrop();
      bool canProduce(string utype);
      bool canRepair(string utype);
      bool asRoad();
      int capacity();
      int portage();
      int initProduce(string utype);
      string lsaCode();
      string rfAttackCode();
      int rfRange();
      string morphAType();
      string morphBType();
   }
}
