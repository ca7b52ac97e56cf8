// Stand-in for the game's SDK: reaction codes of the rules of engagement.
namespace com.zennedex.empire.common.game.def {
   public class ROE {
      public const int NONE = 0;
      public const int ATTACK_STACK_ATTACK_NO_COVER = 1;
      public const int GOTO_STACK_ATTACK_NO_COVER = 2;
      public const int ATTACK_STACK_ATTACK = 3;
      public const int SUICIDE = 4;
      public const int HIDE_RADAR = 5;
   }
}
