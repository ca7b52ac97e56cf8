// Stand-in for the game's SDK: changed attributes of a unit ("UUE"); "OW" is the new owner.
using System.Collections.Generic;

namespace com.zennedex.empire.common.game.unit {
   public class CUpdate {
      public uint gid_;
      public Dictionary<string, string> updates_ = new Dictionary<string, string>();
   }
}
