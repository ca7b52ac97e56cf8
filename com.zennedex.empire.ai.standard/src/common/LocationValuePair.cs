/*
 * Ties two map locations to one integer value, with all three fixed after construction.
 * LocValuePairSorter orders these pairs by that value.
 */
using com.zennedex.empire.common.game.map;

namespace com.zennedex.empire.ai.standard.common {
    public class LocationValuePair {
        public readonly CLoc loc_a;
        public readonly CLoc loc_b;
        public readonly int value;
        public LocationValuePair(CLoc locA, CLoc locB, int value) {
            this.loc_a = locA;
            this.loc_b = locB;
            this.value = value;
        }
    }
}
