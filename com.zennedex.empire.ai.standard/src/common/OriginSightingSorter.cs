/*
 * Orders sightings by the range from each sighting's spot_ location to an origin, so an ascending
 * sort puts the nearest first.
 */
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.common.game.map;
using System.Collections.Generic;

namespace com.zennedex.empire.ai.standard.common {
    public class OriginSightingSorter : IComparer<SAISighting> {
        private readonly CMapUtil mu_;
        private readonly CLoc org_loc_;

        public OriginSightingSorter(CMapUtil mu, CLoc org_loc) {
            this.mu_ = mu;
            // Stores the result of copy() rather than the location object the caller passed in.
            if (org_loc != null)
                this.org_loc_ = org_loc.copy();
            else
                this.org_loc_ = null;
        }
        public int Compare(SAISighting X, SAISighting Y) {
            // With no origin every pair compares equal, so a sort gives no meaningful order and
            // the order it leaves is unspecified.
            if (org_loc_ == null)
                return 0;
            int aRange = mu_.getLocRange(X.spot_.getLoc(),org_loc_);
            int bRange = mu_.getLocRange(Y.spot_.getLoc(),org_loc_);
            if (aRange < bRange)
                return -1;
            else if (bRange < aRange)
                return 1;
            else
                return 0;
        }
    }
}
