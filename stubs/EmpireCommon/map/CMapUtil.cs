// Stand-in for the game's SDK: map geometry. Directions run 0..7 clockwise from north; y grows southwards.
using System;

namespace com.zennedex.empire.common.game.map {
   /// <summary>
   /// Direction offsets come from the XD and YD tables masked to three bits, so direction 9 acts as
   /// 1. On a wrapping 10-wide map, x 9 plus 2 gives 1, and columns 0 and 9 are 1 apart.
   /// </summary>
   public class CMapUtil {
      private static readonly int[] XD = { 0, 1, 1, 1, 0, -1, -1, -1 };
      private static readonly int[] YD = { -1, -1, 0, 1, 1, 1, 0, -1 };

      public readonly int width_;
      public readonly int height_;
      public readonly bool hwrap_;
      public readonly bool vwrap_;

      public CMapUtil(int width, int height, bool hwrap, bool vwrap) {
         width_ = width;
         height_ = height;
         hwrap_ = hwrap;
         vwrap_ = vwrap;
      }

      public static int XDir(int dir) {
         return XD[dir & 7];
      }

      public static int YDir(int dir) {
         return YD[dir & 7];
      }

      /// <summary>The larger of |dx| and |dy|, the shorter way round on a wrapping axis.</summary>
      public int getLocRange(CLoc a, CLoc b) {
         return Math.Max(axisRange(a.x, b.x, width_, hwrap_), axisRange(a.y, b.y, height_, vwrap_));
      }

      private static int axisRange(int a, int b, int size, bool wrap) {
         int d = Math.Abs(a - b);
         return wrap ? Math.Min(d, size - d) : d;
      }

      public CLoc getLocationFromDir(CLoc from, int dir, int range) {
         return getLocationFromAdjustment(from, XDir(dir) * range, YDir(dir) * range);
      }

      public CLoc getLocationFromDir(int x, int y, int dir, int range) {
         return getLocationFromDir(new CLoc(x, y), dir, range);
      }

      /// <summary>Null off the map, unless that axis wraps.</summary>
      public CLoc getLocationFromAdjustment(CLoc from, int xadj, int yadj) {
         int x = from.x + xadj;
         int y = from.y + yadj;
         if (x < 0 || x >= width_) {
            if (!hwrap_) return null;
            x = ((x % width_) + width_) % width_;
         }
         if (y < 0 || y >= height_) {
            if (!vwrap_) return null;
            y = ((y % height_) + height_) % height_;
         }
         return new CLoc(x, y);
      }
   }
}
