// Stand-in for the game's SDK: the random number source, handed on to System.Random.
using System;

namespace com.zennedex.empire.common.util.random {
   public class CMTRandom {
      private readonly Random random_ = new Random();

      /// <summary>A number in [0, bound).</summary>
      public int nextInt(int bound) {
         return random_.Next(bound);
      }
   }
}
