/*
 * Orders capture missions by the range that CMapUtil.getLocRange gives from each mission's
 * objective_loc to a fixed origin. An ascending sort therefore puts the nearest objective first,
 * and missions at equal range compare as equal.
 */
using com.zennedex.empire.common.game.map;
using System.Collections.Generic;

namespace com.zennedex.empire.ai.standard.common {
    public class OriginMissionSorter : IComparer<CaptureMission> {
        public readonly CMapUtil mapUtil_;
        public readonly CLoc org_loc;

        public OriginMissionSorter(CLoc orgLoc, CMapUtil mapUtil) {
            org_loc = orgLoc;
            this.mapUtil_ = mapUtil;
        }
        public int Compare(CaptureMission X, CaptureMission Y) {
            int aRange = mapUtil_.getLocRange(X.objective_loc, org_loc);
            int bRange = mapUtil_.getLocRange(Y.objective_loc, org_loc);
            if (aRange > bRange)
                return 1;
            else if (aRange < bRange)
                return -1;
            else
                return 0;
        }
    }
}
