// Stand-in for the game's SDK: a unit order.
using System.Collections.Generic;
using com.zennedex.empire.common.game.map;

namespace com.zennedex.empire.common.game.order {
   public class COrder {
      public string ordType_;
      public List<CLoc> locs_ = new List<CLoc>();
      /// <summary>Unit the order names ("ES", "LSO").</summary>
      public uint gid_;
      /// <summary>Unit type ("MO") or construction code ("CS").</summary>
      public string arg_;
      /// <summary>"CS": build (true) or remove a road or mine.</summary>
      public bool flag_;

      public COrder(string type) {
         ordType_ = type;
      }

      public COrder(string type, CLoc loc) : this(type) {
         locs_.Add(loc);
      }

      public COrder(string type, uint gid) : this(type) {
         gid_ = gid;
      }

      public COrder(string type, string arg) : this(type) {
         arg_ = arg;
      }

      public COrder(string type, string arg, bool flag) : this(type, arg) {
         flag_ = flag;
      }

      public override string ToString() {
         string s = ordType_;
         if (locs_.Count > 0) s += " " + locs_[0].getKey();
         if (gid_ != 0) s += " #" + gid_;
         if (arg_ != null) s += " " + arg_ + (flag_ ? "+" : "");
         return s;
      }
   }
}
