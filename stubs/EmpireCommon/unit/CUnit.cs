// Stand-in for the game's SDK: a unit. Own units are the game's live objects; foreign ones are snapshots.
using System.Collections.Generic;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.proc;

namespace com.zennedex.empire.common.game.unit {
   public class CUnit {
      public uint gid_;
      /// <summary>Player position, -1 neutral.</summary>
      public int owner_ = -1;
      public string utype_;
      public UnitQueryI entry_;
      public CLoc loc_;
      /// <summary>Gid of the city or carrier holding the unit, 0 for none.</summary>
      public uint host_;
      public List<uint> cunits_ = new List<uint>();
      public int rmvs_;
      public int rmvr_;
      public int dmg_;
      /// <summary>"U" submerged, "L" surface, "O" orbit.</summary>
      public string level_ = "L";
      /// <summary>At level "L": 0 ground, 1 overflight.</summary>
      public uint stackLayer_;
      /// <summary>Turn the unit was last seen.</summary>
      public int turn_;
      public bool fired_;
      public bool inReentry_;
      public bool landed_;
      public COrder ord_ = new COrder("NO");

      public CLoc getLoc() {
         return loc_;
      }

      public bool hasLoad() {
         return cunits_.Count > 0;
      }

      public int realCapacity() {
         return entry_.capacity();
      }

      public override string ToString() {
         return utype_ + "#" + gid_ + "@" + (loc_ == null ? "?" : loc_.getKey());
      }
   }
}
