// Stand-in for the game's SDK: a bound on the passes of a loop.
using com.zennedex.empire.common.util.log;

namespace com.zennedex.empire.common.util.loops {
   public class LoopCheck {
      private readonly int max_;
      private readonly CSubLog log_;
      private string key_;
      private int left_;
      private bool reported_;

      public LoopCheck(int max, CSubLog log) {
         max_ = max;
         log_ = log;
      }

      /// <summary>Allows count + max passes from now.</summary>
      public void reset(string key, int count) {
         key_ = key;
         left_ = count + max_;
         reported_ = false;
      }

      /// <summary>False once the passes are used up; the key is logged once.</summary>
      public bool loopCheck() {
         if (left_ > 0) {
            left_--;
            return true;
         }
         if (!reported_) {
            reported_ = true;
            log_.info("Loop check stopped " + key_);
         }
         return false;
      }
   }
}
