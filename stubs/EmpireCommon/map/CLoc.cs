// Stand-in for the game's SDK: a map location.
using System;

namespace com.zennedex.empire.common.game.map {
   public class CLoc {
      public int x;
      public int y;

      public CLoc(int x, int y) {
         this.x = x;
         this.y = y;
      }

      public CLoc(CLoc other) : this(other.x, other.y) {
      }

      /// <summary>"x,y"; fromKey is its inverse.</summary>
      public string getKey() {
         return Convert.ToString(x) + "," + Convert.ToString(y);
      }

      public static CLoc fromKey(string key) {
         string[] parts = key.Split(',');
         return new CLoc(int.Parse(parts[0].Trim()), int.Parse(parts[1].Trim()));
      }

      public bool areEqual(CLoc other) {
         return other != null && other.x == x && other.y == y;
      }

      public CLoc copy() {
         return new CLoc(x, y);
      }

      public override string ToString() {
         return getKey();
      }
   }
}
