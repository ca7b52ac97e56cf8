/*
 * Orders capture missions by how far their transports must travel. Missions without transports
 * sort first and tie with each other. For the rest, the distance runs from the first attack
 * transport straight to the landing zone, or else from the first staging transport to the staging
 * location plus the leg from there to the landing zone. Shorter trips sort earlier.
 */
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.common.game.map;
using System.Collections.Generic;

namespace com.zennedex.empire.ai.standard.common
{
    public class TRProximitySorter : IComparer<CaptureMission>
    {
        public readonly CMapUtil mapUtil_;

        public TRProximitySorter(CMapUtil mapUtil)
        {
            mapUtil_ = mapUtil;
        }

        public int Compare(CaptureMission X, CaptureMission Y)
        {
            // Both have no transports.
            if (X.NumTransports() == 0 && Y.NumTransports() == 0)
                return 0;
            else if (X.NumTransports() > 0 && Y.NumTransports() == 0)
                return 1;
            else if (X.NumTransports() == 0 && Y.NumTransports() > 0)
                return -1;
            SAIUnit cux = null;
            SAIUnit cuy = null;
            // int.MaxValue stands in when neither list has a transport, so such a mission sorts
            // after any measured one. For example, an attack transport 4 from the zone (4) beats a
            // staging transport 2 from staging that is 5 from the zone (7).
            int cxlen = int.MaxValue;
            int cylen = int.MaxValue;
            if (X.att_transports.Count > 0)
            {
                cux = X.att_transports[0];
                cxlen = mapUtil_.getLocRange(X.m_landing_zone, cux.unit_.getLoc());
            }
            else if (X.stg_transports.Count > 0)
            {
                cux = X.stg_transports[0];
                cxlen = mapUtil_.getLocRange(X.m_staging_loc, cux.unit_.getLoc()) +
                        mapUtil_.getLocRange(X.m_landing_zone, X.m_staging_loc);
            }
            if (Y.att_transports.Count > 0)
            {
                cuy = Y.att_transports[0];
                cylen = mapUtil_.getLocRange(Y.m_landing_zone, cuy.unit_.getLoc());
            }
            else if (Y.stg_transports.Count > 0)
            {
                cuy = Y.stg_transports[0];
                cylen = mapUtil_.getLocRange(Y.m_staging_loc, cuy.unit_.getLoc()) +
                        mapUtil_.getLocRange(Y.m_landing_zone, Y.m_staging_loc);
            }
            if (cxlen < cylen)
                return -1;
            else if (cxlen > cylen)
                return 1;
            return 0;
        }
    }
}
