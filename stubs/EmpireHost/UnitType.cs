// Stand-in for the game: one unit type of units.txt, as the game answers it to the players.
using System;
using System.Collections.Generic;
using System.IO;
using com.zennedex.empire.common.game.proc;

namespace EmpireHost {
   public class UnitType : UnitQueryI {
      public string code_;
      public string class_;
      public int mvs_, mvr_, buypoints_, buildTurns_, attack_, defence_, capacity_, rfRange_;
      public string cargo_, morphA_, morphB_, level_;
      private Dictionary<string, UnitType> set_;

      /// <summary>Reads a unit set: one type a line, '#' starts a comment.</summary>
      public static Dictionary<string, UnitType> load(string path) {
         Dictionary<string, UnitType> set = new Dictionary<string, UnitType>();
         foreach (string raw in File.ReadAllLines(path)) {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            UnitType t = new UnitType {
               code_ = f[0], class_ = f[1], mvs_ = int.Parse(f[2]), mvr_ = int.Parse(f[3]), buypoints_ = int.Parse(f[4]),
               buildTurns_ = int.Parse(f[5]), attack_ = int.Parse(f[6]), defence_ = int.Parse(f[7]),
               capacity_ = int.Parse(f[8]), cargo_ = f[9], rfRange_ = int.Parse(f[10]), morphA_ = f[11], morphB_ = f[12], level_ = f[13],
               set_ = set
            };
            set[t.code_] = t;
         }
         return set;
      }

      public string utype() { return code_; }
      public int buypoints() { return buypoints_; }
      public int mvs() { return mvs_; }
      public int mvr() { return mvr_; }
      public bool isCity() { return class_ == "city"; }
      public bool isLand() { return class_ == "land"; }
      public bool isSea() { return class_ == "sea"; }
      public bool isAir() { return class_ == "air"; }
      public bool isOrbital() { return class_ == "orbital"; }
      public bool isProducer() { return isCity(); }

      /// <summary>Terrain codes: "L" land, "C" city, "S" sea.</summary>
      public bool canMove(string terrain) {
         if (isAir() || isOrbital()) return true;
         if (isSea()) return terrain == "S" || terrain == "C";
         return isLand() && (terrain == "L" || terrain == "C");
      }

      public bool canMoveCombat(string utype) {
         if (attack_ == 0 || !set_.ContainsKey(utype)) return false;
         UnitType t = set_[utype];
         if (isAir()) return !t.isOrbital() || level_ == "O";
         if (isLand()) return t.isLand() || t.isCity();
         if (isSea()) return t.isSea();
         return false;
      }

      public bool canRangeFireAttack(string utype) { return rfRange_ > 0 && set_.ContainsKey(utype); }
      public bool canTransportDrop() { return cargo_ == "land"; }
      public bool canProduce(string utype) { return isCity() && utype != "CI" && set_.ContainsKey(utype); }
      public bool canRepair(string utype) { return isCity() || (set_.ContainsKey(utype) && carries(set_[utype])); }
      public bool asRoad() { return false; }
      public int capacity() { return capacity_; }
      /// <summary>The room the unit takes aboard a carrier.</summary>
      public int portage() { return isLand() || isAir() ? 1 : 0; }
      public int initProduce(string utype) { return set_.ContainsKey(utype) ? set_[utype].buildTurns_ : 0; }
      /// <summary>The movement class: "L" land, "S" sea, "A" air, "O" orbit, "C" city.</summary>
      public string lsaCode() { return isLand() ? "L" : isSea() ? "S" : isAir() ? "A" : isOrbital() ? "O" : "C"; }
      public string rfAttackCode() { return rfRange_ > 0 ? "R" : "N"; }
      public int rfRange() { return rfRange_; }
      public string morphAType() { return morphA_ == "-" ? null : morphA_; }
      public string morphBType() { return morphB_ == "-" ? null : morphB_; }

      /// <summary>Whether a unit of this type takes t aboard.</summary>
      public bool carries(UnitType t) {
         if (capacity_ == 0 || t.isCity()) return false;
         return cargo_ == "any" || cargo_ == t.class_;
      }
   }
}
