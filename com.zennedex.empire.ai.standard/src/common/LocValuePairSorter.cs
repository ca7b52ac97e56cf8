/*
 * Orders LocationValuePair items by value, so List.Sort with this comparer puts the lowest value
 * first.
 */
using System.Collections.Generic;

namespace com.zennedex.empire.ai.standard.common {
    public class LocValuePairSorter : IComparer<LocationValuePair> {

        public int Compare(LocationValuePair A, LocationValuePair B) {
            if (A.value > B.value)
                return 1;
            else if (A.value < B.value)
                return -1;
            else
                return 0;
        }
    }
}
