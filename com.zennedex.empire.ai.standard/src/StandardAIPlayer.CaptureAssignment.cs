/*
 * Recruits units for a CaptureMission and then steps the assigned units toward their goals.
 * On-shore methods send attackers straight to the objective. Off-shore methods first fill
 * transports, moving them to the staging locations, and then gather attackers and land or naval
 * support for them. Each assignment method tries existing units type by type through
 * UM_RequestUnit, checks that the unit has a path and accepts its orders, and keeps rejects in a
 * per-call BadMatches map. Where an assignment method turns to production, it counts production
 * already pending from caches keyed by land-mass id, which the caller shares between calls, and
 * then asks PM_ReqProduction for more. The Execute methods return false to end the current pass as
 * soon as one unit's move calls for it, and true once every unit has been handled.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.ai.standard.common;
using com.zennedex.empire.ai.standard.defs;
using com.zennedex.empire.ai.standard.mass;
using com.zennedex.empire.ai.standard.unit;

namespace com.zennedex.empire.ai.standard
{
    public partial class StandardAIPlayer : AIPlayerData
    {
        /// <summary>
        /// Fills the mission's direct attackers up to NumAttackers. Units already in attackers,
        /// att_for_tr or att_for_stg count toward that target. Existing units are tried first. As
        /// soon as none is found, pending and newly requested production count toward the target
        /// instead, and the method returns. CntProdMap belongs to the caller and is keyed by the
        /// objective's land-mass id, so production counted here is drawn down and not counted again
        /// for another mission on the same land mass.
        /// </summary>
        private void OnShoreAssign(CaptureMission cm, Dictionary<int, int> CntProdMap, int NumAttackers,
            SAIMTypes mission_type, SAIAType mission_sel)
        {
            List<string> types = GetUnitTypes(mission_sel);

            // Pending production for this land mass is summed over all selected types only once
            // and then cached. For example, two types with 2 and 1 units pending give an entry of
            // 3, which later calls only reduce.
            if (!CntProdMap.ContainsKey(cm.objective.m_lm_id))
            {
                int cnt = 0;
                for (int i = 0; i < types.Count; i++)
                    cnt += PM_GetProductionCount(types[i], true, cm.objective.m_lm_id, mission_type);

                CntProdMap.Add(cm.objective.m_lm_id, cnt);
            }

            int attack_count = cm.attackers.Count + cm.att_for_tr.Count + cm.att_for_stg.Count;

            Dictionary<uint,SAIUnit> BadMatches = new Dictionary<uint, SAIUnit>();
            // Each unit rejected for having no path or refusing its orders goes into BadMatches,
            // which is passed to every request. Three rejects end the search even when the target
            // is not met.
            while (attack_count < NumAttackers && 3 > BadMatches.Count)
            {
                int i = 0;
                // req_res starts at 1 in every round and then carries the previous type's result
                // into the request for the next type.
                int req_res = 1;
                SAIUnit sai = null;
                // Types are tried in list order. The first type that yields a unit wins, and
                // SAI_REQ_MAKE_NO_MORE stops the scan of the remaining types.
                while (i < types.Count)
                {
                    UM_Result res = UM_RequestUnit("OnShoreAssign #1 : " + mission_type.desc_, types[i], true, cm.objective.m_lm_id, true, 
                            cm.objective_loc, req_res,BadMatches, basicRange);
                    sai = res.saiu_;
                    req_res = res.res_;

                    if (sai != null || req_res == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                    {
                        break;
                    }
                    ++i;
                }
                if (sai != null)
                {
                    // A unit with no path to the objective is rejected. The outer loop then
                    // retries without counting it.
                    if (!GetUnitPath(sai,cm.objective_loc))
                    {
                        BadMatches.Add(sai.unit_.gid_, sai);
                        sai = null;
                        continue;
                    } 
                    // Only the "SS" reply counts as accepted. The unit is then tagged with the
                    // mission type and the objective uid and joins attackers.
                    string resp = GiveMoveToOrders(sai, cm.objective_loc,false, "OnShoreAssign");
                    if (resp == "SS")
                    {
                        ++attack_count;
                        sai.m_mission_type = mission_type;
                        sai.m_mission_ref_id = cm.objective_uid;
                        cm.attackers.Add(sai);
                    } else {
                        BadMatches.Add(sai.unit_.gid_, sai);
                        sai = null;
                        continue;
                    } 
                    
                }
                else
                {
                    // When no unit is found, cached production fills the gap, capped at what is
                    // still needed. Example: NumAttackers 5, attack_count 2 and a cache of 4.
                    // Since 4 > 3, the cache drops to 1 and 3 are counted, giving attack_count 5.
                    // With a cache of 2 instead, the cache drops to 0 and attack_count becomes 4.
                    if (attack_count < NumAttackers)
                    {
                        int cnt_prod=CntProdMap[cm.objective.m_lm_id];
                        if (cnt_prod > NumAttackers-attack_count)
                        {
                            CntProdMap[cm.objective.m_lm_id] = CntProdMap[cm.objective.m_lm_id] - (NumAttackers - attack_count);
                            cnt_prod = NumAttackers - attack_count;
                        } else if (cnt_prod > 0) 
                        {
                            CntProdMap[cm.objective.m_lm_id] = 0;
                        }
                        attack_count += cnt_prod;
                    }
                    // Production is requested only for the first remaining type. A reply that is
                    // neither SAI_REQ_SURE_THING nor SAI_REQ_MAKE_NO_MORE removes that type from
                    // the local list, so the next type comes first. SAI_REQ_MAKE_NO_MORE stops all
                    // further requests.
                    while (attack_count < NumAttackers && types.Count > 0)
                    {
                        int prod_res =
                            PM_ReqProduction("OnShoreAssign #2 : " + mission_type.desc_, types[0], true, cm.objective.m_lm_id, true, mission_type);
                        if (prod_res == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                        {
                            break;
                        }
                        if (prod_res == SAIConstants.SAI_REQ_SURE_THING)
                        {
                            ++attack_count;
                        }
                        else RemoveType(types[0], types);
                    }
                    // After the production step the method returns, so no more existing units are
                    // searched for in this call.
                    return;
                }
            }
        }

        /// <summary>
        /// Appends sai to uv unless an entry equal to it by == is already there, which keeps each
        /// transport listed at most once.
        /// </summary>
        private void AddToVectorIfNeeded(SAIUnit sai, List<SAIUnit> uv)
        {
            foreach (SAIUnit si in uv)
            {
                if (sai == si) return;
            }
            uv.Add(sai);
        }

        /// <summary>
        /// Removes only the first entry equal to type, and does nothing when the type is absent.
        /// The caller's list is changed in place.
        /// </summary>
        private void RemoveType(string type, List<string> types)
        {
            for (int i = 0; i < types.Count; i++)
            {
                if (type == types[i])
                {
                    types.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Uses the same unit search as OnShoreAssign, but attack_count starts at zero. So up to
        /// NumAttackers more attackers are added on top of those already assigned. It never counts
        /// or requests production, and returns as soon as no unit is found.
        /// </summary>
        private void OnShoreAdditionalAtt(CaptureMission cm, int NumAttackers,
            SAIMTypes att_mission, SAIAType att_sel)
        {
            List<string> types = GetUnitTypes(att_sel);

            int attack_count = 0;
            Dictionary<uint, SAIUnit> BadMatches = new Dictionary<uint, SAIUnit>();
            while (attack_count < NumAttackers && 3 > BadMatches.Count)
            {
                int i = 0;
                int req_res = 1;
                SAIUnit sai = null;
                while (i < types.Count)
                {
                    UM_Result res = UM_RequestUnit("OnShoreAdditionalAtt", types[i], true, cm.objective.m_lm_id, true, 
                            cm.objective_loc, req_res,BadMatches, basicRange);
                    sai = res.saiu_;
                    req_res = res.res_;

                    if (sai != null || req_res == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                    {
                        break;
                    }
                    ++i;
                }
                if (sai != null)
                {
                    if (!GetUnitPath(sai,cm.objective_loc))
                    {
                        BadMatches.Add(sai.unit_.gid_, sai);
                        sai = null;
                        continue;
                    } 
                    string resp = GiveMoveToOrders(sai, cm.objective_loc,false, "OnShoreAdditionalAtt");
                    if (resp == "SS")
                    {
                        ++attack_count;
                        sai.m_mission_type = att_mission;
                        sai.m_mission_ref_id = cm.objective_uid;
                        cm.attackers.Add(sai);
                    } else {
                        BadMatches.Add(sai.unit_.gid_, sai);
                        sai = null;
                        continue;
                    } 
                    
                } else return;
            }
        }

        /// <summary>
        /// Works in two phases. First it brings transports up to NumAllowedTR, using CntTrProdMap
        /// for pending transport production. Then it gathers NumAttackers attackers per transport,
        /// using CntProdMap. Both caches are keyed by the id of the land mass holding
        /// m_staging_loc.
        /// </summary>
        private void OffShoreAssignments(CaptureMission cm, Dictionary<int, int> CntProdMap, 
            Dictionary<int,int> CntTrProdMap, int NumAllowedTR, int NumAttackers,
            SAIMTypes tr_mission,SAIAType tr_sel,
            SAIMTypes att_mission, SAIAType att_sel)
        {
            List<string> att_types = GetUnitTypes(att_sel);
            List<string> tr_types = GetUnitTypes(tr_sel);

            LandMass lm = LocBelongsToLM(cm.m_staging_loc);

            int transport_count = cm.NumTransports();
            Dictionary<UInt32, SAIUnit> BadMatches = new Dictionary<UInt32, SAIUnit>();

            while (transport_count < NumAllowedTR)
            {
                SAIUnit sai = null;
                int i = 0;
                while (i < tr_types.Count)
                {
                    string type = tr_types[i];
                    UnitQueryI ui = query_.unitQuery(type);
                    // A type that can make transport drops is considered only when
                    // m_staging_loc_tr is a city and m_landing_type lacks the NCM_LT_SEA_ONLY bit.
                    // Types that cannot drop pass both checks.
                    if (!ui.canTransportDrop() || IsACityLoc(cm.m_staging_loc_tr))
                    {
                        if ( !ui.canTransportDrop() || !((cm.m_landing_type & CaptureMission.NCM_LT_SEA_ONLY) > 0))
                        {
                            int req_res = 1;
                            // Range filter: a type with mvr 0 always passes. Otherwise half of
                            // mvr*mvs, by integer division, must be at least the distance from
                            // m_staging_loc to m_landing_zone. Example: mvr 4 and mvs 6 give 12,
                            // so a zone 10 away passes and one 15 away fails.
                            if (ui.mvr() == 0 || !(ui.mvr()*ui.mvs()/2 < mapUtil_.getLocRange(cm.m_staging_loc, cm.m_landing_zone)))
                            {
                                // Sea types are requested on the sea mass holding
                                // m_staging_loc_tr, and are skipped when there is none. Other
                                // types are requested with SAIConstants.NO_LM and no target
                                // location.
                                if (ui.isSea())
                                {
                                    LandMass sm = LocBelongsToSM(cm.m_staging_loc_tr);
                                    if (sm != null)
                                    {
                                        UM_Result res = UM_RequestUnit("OffShoreAssignments1",type, false, sm.GetId(), true, null, 
                                            req_res,BadMatches, basicRange);
                                        sai = res.saiu_;
                                        req_res = res.res_;
                                    }

                                }
                                else
                                {
                                    UM_Result res = UM_RequestUnit("OffShoreAssignments2",type, true, SAIConstants.NO_LM, false, null, 
                                        req_res,BadMatches, basicRange);
                                    sai = res.saiu_;
                                    req_res = res.res_;
                                }

                                // The first unit found ends the type scan. Unlike
                                // OffShoreAdditionalTr, this scan does not stop on
                                // SAI_REQ_MAKE_NO_MORE.
                                if (sai != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    ++i;
                }
                if (sai != null)
                {
                    // Sea transports head for m_staging_loc_tr and others for m_staging_loc. A
                    // transport joins stg_transports only after PlotSafeCourse succeeds; otherwise
                    // it goes into BadMatches.
                    CLoc dest = cm.m_staging_loc;
                    if (sai.unit_.entry_.isSea()) dest = cm.m_staging_loc_tr;
                    if (PlotSafeCourse(sai,dest))
                    {
                        sai.m_mission_type = tr_mission;
                        sai.m_mission_ref_id = cm.objective_uid;
                        cm.stg_transports.Add(sai);
                        // m_first_tr_done is set whenever a transport is assigned here or its
                        // production is granted.
                        m_first_tr_done = true;
                        ++transport_count;
                    } else {
                        BadMatches.Add(sai.unit_.gid_, sai);
                        sai = null;
                        continue;
                    }
                }
                else
                {
                    // Same caching and clamping as for attackers, applied to transports. Example:
                    // NumAllowedTR 3, transport_count 1 and a cache of 5 leave the cache at 3 and
                    // transport_count at 3. A cache of 1 gives transport_count 2 and a cache of 0.
                    if (!CntTrProdMap.ContainsKey(lm.GetId()))
                    {
                        int cnt = 0;
                        for (int i2 = 0; i2 < tr_types.Count; i2++)
                            cnt += PM_GetProductionCount(tr_types[i2], true, lm.GetId(), tr_mission);

                        CntTrProdMap.Add(lm.GetId(), cnt);
                    }
                    if (CntTrProdMap.ContainsKey(lm.GetId()) && CntTrProdMap[lm.GetId()] > 0)
                    {
                        if (CntTrProdMap[lm.GetId()] > NumAllowedTR-transport_count)
                        {
                            CntTrProdMap[lm.GetId()] = CntTrProdMap[lm.GetId()] - (NumAllowedTR-transport_count);
                            transport_count = NumAllowedTR;
                        } else {
                            transport_count += CntTrProdMap[lm.GetId()];
                            CntTrProdMap[lm.GetId()] = 0;
                        }
                    }
                    // Requests transport production using the same drop filter as the unit search,
                    // but without the range check. A granted request counts as one transport; any
                    // other reply except SAI_REQ_MAKE_NO_MORE drops the type.
                    while (tr_types.Count > 0 && transport_count < NumAllowedTR)
                    {
                        UnitQueryI ut = query_.unitQuery(tr_types[0]);
                        // prod_res starts at SAI_REQ_NONE_AVAIL so a type that fails the drop filter is
                        // removed instead of requested.
                        int prod_res = SAIConstants.SAI_REQ_NONE_AVAIL;
                        if ((!ut.canTransportDrop() || IsACityLoc(cm.m_staging_loc_tr)))
                        {
                            if ((!ut.canTransportDrop() || 
                                !((cm.m_landing_type & CaptureMission.NCM_LT_SEA_ONLY) > 0)))
                            {
                                prod_res = PM_ReqProduction("offshore looking for TR", ut.utype(), true, lm.GetId(), true, tr_mission);
                                if (prod_res == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                                {
                                    break;
                                }
                            }
                        }
                        if (prod_res == SAIConstants.SAI_REQ_SURE_THING)
                        {
                            m_first_tr_done = true;
                            ++transport_count;
                        }
                        else RemoveType(ut.utype(), tr_types);
                    }
                    // Once production has been handled, the transport phase ends whether or not
                    // the target was met.
                    break;
                }
            }
            // The attacker phase runs only when the mission has transports. Its target is
            // NumAttackers per transport, for example 2 per transport with 3 transports gives 6.
            Dictionary<UInt32, SAIUnit> BadMatches2 = new Dictionary<UInt32, SAIUnit>();
            if (cm.NumTransports() > 0 && 3 > BadMatches2.Count)
            {
                int attack_count = cm.NumAttackers();
                while (attack_count < NumAttackers * cm.NumTransports())
                {
                    int req_res = 1;
                    SAIUnit sai = null;
                    bool have_one = false;
                    // An unused unit of an attacker type already aboard one of the mission's
                    // transports is preferred. have_one marks that case, so the unit gets no move
                    // orders.
                    if (att_types.Count > 0) sai = UM_FindUnusedUnitOnTR(cm, att_types);
                    if (sai != null) have_one = true;
                    int i = 0;
                    while (sai == null && i < att_types.Count)
                    {
                        UM_Result res = UM_RequestUnit("Looking for offshore attacker", att_types[i], true, lm.GetId(), true,
                            cm.m_staging_loc_tr, req_res,BadMatches2,basicRange);
                        sai = res.saiu_;
                        req_res = res.res_;

                        // A requested unit that can move and is not already at m_staging_loc_tr
                        // must have a path there. Otherwise it is rejected, and continue retries
                        // the same type index because i is not advanced.
                        if (sai != null && sai.unit_.entry_.mvr() > 0 && !cm.m_staging_loc_tr.areEqual(sai.unit_.getLoc()))
                        {
                            if (!GetUnitPath(sai,cm.m_staging_loc_tr))
                            {
                                BadMatches2.Add(sai.unit_.gid_, sai);
                                sai = null;
                                continue;
                            }
                        } 
                        if (sai != null || req_res == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                        {
                            break;
                        }
                        ++i;
                    }
                    if (sai != null)
                    {
                        // Units found by request are ordered to the land staging location
                        // m_staging_loc and join att_for_stg. Units already aboard join att_for_tr
                        // instead.
                        if (!have_one)
                        {
                            string resp = GiveMoveToOrders(sai, cm.m_staging_loc, false, "OffShoreAssignments");
                            if (resp == "SS")
                            {
                                ++attack_count;
                                sai.m_mission_type = att_mission;
                                sai.m_mission_ref_id = cm.objective_uid;
                                cm.att_for_stg.Add(sai);
                            } else {
                                BadMatches2.Add(sai.unit_.gid_, sai);
                                sai = null;
                                continue;
                            } 
                        }
                        else
                        {
                            ++attack_count;
                            sai.m_mission_type = att_mission;
                            sai.m_mission_ref_id = cm.objective_uid;
                            cm.att_for_tr.Add(sai);
                            // For a unit already aboard, the host transport is found through
                            // unit_.host_. It is moved from stg_transports to att_transports,
                            // without duplicates, and its orders are cleared.
                            SAIUnit host_tr = SAIGetAnyUnitById(sai.unit_.host_);
                            RemoveFromUnitVector(host_tr, cm.stg_transports);
                            AddToVectorIfNeeded(host_tr, cm.att_transports);
                            ClearOrders(host_tr.unit_);
                        }
                    }
                    else
                    {
                        // Cached attacker production is drawn down against the per-transport
                        // target in the same way as in OnShoreAssign.
                        if (attack_count < NumAttackers * cm.NumTransports() )
                        {
                            if (!CntProdMap.ContainsKey(lm.GetId()))
                            {
                                int cnt = 0;
                                for (int i2 = 0; i2 < att_types.Count; i2++)
                                    cnt += PM_GetProductionCount(att_types[i2], true, lm.GetId(), att_mission);

                                CntProdMap.Add(lm.GetId(), cnt);
                            }
                            if (attack_count < NumAttackers * cm.NumTransports())
                            {
                                int cnt_prod=CntProdMap[lm.GetId()];
                                if (cnt_prod > NumAttackers * cm.NumTransports()-attack_count)
                                {
                                    CntProdMap[lm.GetId()] = CntProdMap[lm.GetId()] - (NumAttackers * cm.NumTransports() - attack_count);
                                    cnt_prod = NumAttackers * cm.NumTransports() - attack_count;
                                } else if (cnt_prod > 0) 
                                {
                                    CntProdMap[lm.GetId()] = 0;
                                }
                                attack_count += cnt_prod;
                            }
                        }
                        while (attack_count < NumAttackers * cm.NumTransports() && att_types.Count > 0)
                        {
                            int prod_res =
                                PM_ReqProduction("OffShoreAssignments", att_types[0], true, lm.GetId(), true, att_mission);
                            if (prod_res == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                            {
                                break;
                            }
                            // Unlike the on-shore case, a granted request (3) ends the loop; it
                            // still counts, so the transports wait for the queued attacker.
                            if (prod_res == SAIConstants.SAI_REQ_SURE_THING)
                            {
                                ++attack_count;
                                break;
                            }
                            RemoveType(att_types[0], att_types);
                        }
                        // After the production step the attacker loop ends.
                        break;
                    }
                }
                // When no attacker was counted or assigned and the mission holds none, every unit
                // is released from the mission after a log line.
                if (attack_count == 0 && cm.NumAttackers() == 0) 
                {
                    elogger_.info("TRs to be cleared from mission " + cm);
                    ClearUnitsFromMission(cm);
                }
            }
        }

        /// <summary>
        /// Searches for transports with the same filters as the first phase of OffShoreAssignments,
        /// but never requests production and returns as soon as no unit is found. This scan also
        /// stops on SAI_REQ_MAKE_NO_MORE.
        /// </summary>
        private void OffShoreAdditionalTr(CaptureMission cm, int NumAllowedTR,
            SAIMTypes tr_mission,SAIAType tr_sel)
        {
            List<string> tr_types = GetUnitTypes(tr_sel);
            int transport_count = cm.NumTransports();
            Dictionary<UInt32, SAIUnit> BadMatches = new Dictionary<UInt32, SAIUnit>();
            while (transport_count < NumAllowedTR)
            {
                SAIUnit sai = null;
                int i = 0;
                while (i < tr_types.Count)
                {
                    string type = tr_types[i];
                    UnitQueryI ui = query_.unitQuery(type);
                    if (!ui.canTransportDrop() || IsACityLoc(cm.m_staging_loc_tr))
                    {
                        if (!ui.canTransportDrop() || 
                            !((cm.m_landing_type & CaptureMission.NCM_LT_SEA_ONLY) > 0))
                        {
                            int req_res = 1;
                            if (ui.mvr() == 0 || !(ui.mvr()*ui.mvs()/2 < mapUtil_.getLocRange(cm.m_staging_loc, cm.m_landing_zone)))
                            {
                                if (ui.isSea())
                                {
                                    LandMass sm = LocBelongsToSM(cm.m_staging_loc_tr);
                                    if (sm != null)
                                    {
                                        UM_Result res = UM_RequestUnit("OffShoreAdditionalTr1",type, false, sm.GetId(), true, null, req_res,
                                            BadMatches,basicRange);
                                        sai = res.saiu_;
                                        req_res = res.res_;
                                    }
                                }
                                else
                                {
                                    UM_Result res = UM_RequestUnit("OffShoreAdditionalTr2",type, true, SAIConstants.NO_LM, false, 
                                        null, req_res,BadMatches,basicRange);
                                    sai = res.saiu_;
                                    req_res = res.res_;
                                }

                                if (sai != null)
                                {
                                    break;
                                }
                                if (req_res == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    ++i;
                }
                if (sai != null)
                {
                    CLoc dest = cm.m_staging_loc;
                    if (sai.unit_.entry_.isSea()) dest = cm.m_staging_loc_tr;
                    if (PlotSafeCourse(sai,dest))
                    {
                        sai.m_mission_type = tr_mission;
                        sai.m_mission_ref_id = cm.objective_uid;
                        cm.stg_transports.Add(sai);
                        m_first_tr_done = true;
                        ++transport_count;
                    } else 
                    {
                        BadMatches.Add(sai.unit_.gid_, sai);
                        sai = null;
                        continue;
                    }
                }
                else return;
            }
        }

        /// <summary>
        /// Adds attackers starting from zero, up to NumAttackers per transport, or NumAttackers in
        /// total when the mission has no transports. Example: 0 transports and NumAttackers 2 give
        /// a target of 2. It never requests production.
        /// </summary>
        private void OffShoreAdditionalAtt(CaptureMission cm, int NumAttackers,
            SAIMTypes mission_type,SAIAType mission_sel)
        {
            List<string> types = GetUnitTypes(mission_sel);
            LandMass lm = LocBelongsToLM(cm.m_staging_loc);
            int attack_count = 0;
            // BadMatches is kept for the whole call, so a rejected unit is not picked again and
            // the three-reject limit ends the search.
            Dictionary<UInt32, SAIUnit> BadMatches = new Dictionary<UInt32, SAIUnit>();
            while (attack_count < NumAttackers * (cm.NumTransports() > 0 ? cm.NumTransports():1))
            {
                int req_res = 1;
                SAIUnit sai = null;
                bool have_one = false;
                if (types.Count > 0) sai = UM_FindUnusedUnitOnTR(cm, types);
                if (sai != null) have_one = true;
                int i = 0;
                // The three-reject limit is checked inside the type scan. Once it is reached sai
                // stays null, so the method returns.
                while (sai == null && i < types.Count && 3 > BadMatches.Count)
                {
                    UM_Result res = UM_RequestUnit("OffShoreAdditionalAtt1", types[i], true, lm.GetId(), true, cm.m_staging_loc_tr, req_res,BadMatches,
                        basicRange);
                    sai = res.saiu_;
                    req_res = res.res_;

                    if (sai != null && sai.unit_.entry_.mvr() > 0 && !cm.m_staging_loc_tr.areEqual(sai.unit_.getLoc()))
                    {
                        if (!GetUnitPath(sai,cm.m_staging_loc_tr))
                        {
                            BadMatches.Add(sai.unit_.gid_, sai);
                            sai = null;
                            continue;
                        }
                    } 
                    if (sai != null || req_res == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                    {
                        break;
                    }
                    ++i;
                }
                if (sai != null)
                {
                    // Aboard units follow the same paths as in OffShoreAssignments: move orders to
                    // m_staging_loc for requested units, and a host-transport handoff for units
                    // already carried.
                    if (!have_one)
                    {
                        string resp = GiveMoveToOrders(sai, cm.m_staging_loc, false, "OffShoreAdditionalAtt");
                        if (resp == "SS")
                        {
                            ++attack_count;
                            sai.m_mission_type = mission_type;
                            sai.m_mission_ref_id = cm.objective_uid;
                            cm.att_for_stg.Add(sai);
                        } else {
                            BadMatches.Add(sai.unit_.gid_, sai);
                            sai = null;
                            continue;
                        } 
                    }
                    else
                    {
                        ++attack_count;
                        sai.m_mission_type = mission_type;
                        sai.m_mission_ref_id = cm.objective_uid;
                        cm.att_for_tr.Add(sai);
                        SAIUnit host_tr = SAIGetAnyUnitById(sai.unit_.host_);
                        RemoveFromUnitVector(host_tr, cm.stg_transports);
                        AddToVectorIfNeeded(host_tr, cm.att_transports);
                        ClearOrders(host_tr.unit_);
                    }
                }
                else return;
            }
        }

        /// <summary>
        /// Adds land support up to NumSupport, counting from cm.NumLandSupport(). It does nothing
        /// when the mission has no transports. A support unit already aboard joins
        /// land_supp_for_tr, and its host transport's lists and orders are left unchanged, unlike
        /// the attacker case.
        /// </summary>
        private void OffShoreLandSupport(CaptureMission cm, int NumSupport, 
            SAIMTypes mission_type, SAIAType mission_sel)
        {
            if (cm.NumTransports() == 0) return;
            int sup_count = cm.NumLandSupport();
            List<string> types = GetUnitTypes(mission_sel);
            LandMass lm = LocBelongsToLM(cm.m_staging_loc);
            Dictionary<UInt32, SAIUnit> BadMatches = new Dictionary<UInt32, SAIUnit>();
            while (sup_count < NumSupport )
            {
                int req_res = 1;
                SAIUnit sai = null;
                bool have_one = false;
                if (types.Count > 0) sai = UM_FindUnusedUnitOnTR(cm, types);
                if (sai != null) have_one = true;
                int i = 0;
                while (sai == null && i < types.Count && 3 > BadMatches.Count)
                {
                    UM_Result res = UM_RequestUnit("OffShoreLandSupport1", types[i], true, lm.GetId(), true, cm.m_staging_loc_tr, req_res,BadMatches,
                        basicRange);
                    sai = res.saiu_;
                    req_res = res.res_;

                    if (sai != null && sai.unit_.entry_.mvr() > 0 && !cm.m_staging_loc_tr.areEqual(sai.unit_.getLoc()))
                    {
                        if (!GetUnitPath(sai,cm.m_staging_loc_tr))
                        {
                            BadMatches.Add(sai.unit_.gid_, sai);
                            sai = null;
                            continue;
                        }
                    } 
                    if (sai != null || req_res == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                    {
                        break;
                    }
                    ++i;
                }
                if (sai != null)
                {
                    if (!have_one)
                    {
                        string resp = GiveMoveToOrders(sai, cm.m_staging_loc, false, "OffShoreLandSupport");
                        if (resp == "SS")
                        {
                            ++sup_count;
                            sai.m_mission_type = mission_type;
                            sai.m_mission_ref_id = cm.objective_uid;
                            cm.land_supp_for_stg.Add(sai);
                        } else {
                            BadMatches.Add(sai.unit_.gid_, sai);
                            sai = null;
                            continue;
                        } 
                    }
                    else
                    {
                        ++sup_count;
                        sai.m_mission_type = mission_type;
                        sai.m_mission_ref_id = cm.objective_uid;
                        cm.land_supp_for_tr.Add(sai);
                    }
                }
                else return;
            }
        }

        /// <summary>
        /// Adds naval escorts up to NumSupport, and only when the mission has sea transports. Units
        /// are requested on the sea mass holding m_landing_zone_tr and must have a path there.
        /// </summary>
        private void OffShoreNavalSupport(CaptureMission cm, int NumSupport, 
            SAIMTypes mission_type, SAIAType mission_sel)
        {
            if (cm.NumSeaTR() == 0) return;
            int sup_count = cm.sea_supp.Count;
            List<string> types = GetUnitTypes(mission_sel);
            LandMass lm = LocBelongsToSM(cm.m_landing_zone_tr);
            Dictionary<UInt32, SAIUnit> BadMatches = new Dictionary<UInt32, SAIUnit>();

            while (sup_count < NumSupport )
            {
                int req_res = 1;
                SAIUnit sai = null;
                int i = 0;
                while (i < types.Count && 3 > BadMatches.Count)
                {
                    UM_Result res = UM_RequestUnit("OffShoreNavalSupport", types[i], false, lm.GetId(), true, cm.m_landing_zone_tr, req_res,
                        BadMatches,basicRange);
                    sai = res.saiu_;
                    req_res = res.res_;

                    if (sai != null && sai.unit_.entry_.mvr() > 0 && !cm.m_landing_zone_tr.areEqual(sai.unit_.getLoc()))
                    {
                        if (!GetUnitPath(sai,cm.m_landing_zone_tr))
                        {
                            BadMatches.Add(sai.unit_.gid_, sai);
                            sai = null;
                            continue;
                        }
                    } 
                    if (sai != null || req_res == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                    {
                        break;
                    }
                    ++i;
                }
                if (sai != null)
                {
                    // The escort target is the sea transport chosen by
                    // GetMostAdvancedSeaTransport. Only the "SS" reply counts the escort.
                    uint id = GetMostAdvancedSeaTransport(cm);
                    string resp = GiveEscortOrders(sai.unit_.gid_, id, false);
                    if (resp == "SS")
                    {
                        ++sup_count;
                        sai.m_mission_type = mission_type;
                        sai.m_mission_ref_id = cm.objective_uid;
                        cm.sea_supp.Add(sai);
                    } else {
                        BadMatches.Add(sai.unit_.gid_, sai);
                        sai = null;
                        continue;
                    } 
                }
                else return;
            }
        }

        /// <summary>
        /// Returns the gid of the sea transport in att_transports closest to m_landing_zone_tr.
        /// Only when none is found does it take the sea transport in stg_transports closest to
        /// m_staging_loc_tr. Ties keep the earlier entry, and 0 is returned when neither list holds
        /// a sea transport.
        /// </summary>
        private uint GetMostAdvancedSeaTransport(CaptureMission cm)
        {
            uint id = 0;
            int range = int.MaxValue;
            for (int i = 0; i < cm.att_transports.Count; i++)
            {
                SAIUnit sai = cm.att_transports[i];
                if (sai.unit_.entry_.isSea())
                {
                    int mrange = mapUtil_.getLocRange(sai.unit_.getLoc(), cm.m_landing_zone_tr);
                    if (mrange < range)
                    {
                        range = mrange;
                        id = sai.unit_.gid_;
                    }
                }
            }
            if (id != 0) return id;

            for (int i = 0; i < cm.stg_transports.Count; i++)
            {
                SAIUnit sai = cm.stg_transports[i];
                if (sai.unit_.entry_.isSea())
                {
                    int mrange = mapUtil_.getLocRange(sai.unit_.getLoc(), cm.m_staging_loc_tr);
                    if (mrange < range)
                    {
                        range = mrange;
                        id = sai.unit_.gid_;
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// Returns true when lm.mission_count is below a cap that rises with lm.loss_count. Fewer
        /// than 3 losses give a cap of 1, 3 to 4 give 2, 5 to 6 give 3, and 7 or more give 4.
        /// Example: 4 losses and 1 mission give true.
        /// </summary>
        private bool ClearMissionOnLandMass(LandMass lm)
        {
            int mission_cap = 1;
            int loss_thresh = 3;
            while (mission_cap < 4)
            {
                if (lm.loss_count < loss_thresh)
                {
                    if (lm.mission_count < mission_cap) return true;
                    else return false;
                }
                ++mission_cap;
                loss_thresh += 2;
            }
            if (lm.mission_count < mission_cap) return true;
            else return false;
        }

        /// <summary>
        /// Advances each attacker that has moves left. It issues new move orders to the objective
        /// when the attacker has none, and otherwise runs its existing orders. It returns false at
        /// the first reply that ends the pass, and true once every attacker has been handled.
        /// </summary>
        private bool ExecuteAttackerPhase(CaptureMission ecm)
        {
            // Reset first, so that only a flip raised during this call's moves stops the pass.
            m_process_flip = false;
            foreach (SAIUnit sai in ecm.attackers)
            {
                if (sai.unit_.rmvs_ > 0)
                {
                    string resp = null;
                    if (NoOrders(sai))
                    {
                        resp = GiveMoveToOrders(sai, ecm.objective_loc,true, "ExecuteAttackerPhase");
                    }
                    else 
                    {
                        resp = ExecuteUnitOrders(sai);
                    }

                    // On a sighting, EngageReactions is called repeatedly until it returns true,
                    // and then the pass ends.
                    if (SightingCode(resp))
                    {
                        while (!EngageReactions(sai.unit_.gid_)) ;
                        return false;
                    }
                    switch (resp)
                    {
                        case "UD":
                        case "UDA":
                            return false;
                        case "MOR":
                            // A MOR reply sends the unit home. The pass stops only when that reply
                            // is UD or UDA; otherwise the loop goes on to the flip check.
                            resp = SendHome(sai.unit_.gid_, true);
                            if (resp == "UD" || resp == "UDA") return false;
                            break;

                        case "NP":
                            RemoveUnitFromMission(sai, ecm);
                            return false;

                        default:
                            break;
                    }
                    if (m_process_flip)
                    {
                        m_process_flip = false;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Moves each staging transport toward its staging location, using m_staging_loc_tr for sea
        /// units. Unlike the attacker phase, a MOR reply ends the pass directly.
        /// </summary>
        private bool ExecuteStageTransports(CaptureMission ecm)
        {
            m_process_flip = false;
            foreach (SAIUnit sai in ecm.stg_transports)
            {
                CLoc loc = ecm.m_staging_loc;
                if (sai.unit_.entry_.isSea()) loc = ecm.m_staging_loc_tr;
                if (!sai.unit_.getLoc().areEqual(loc) && sai.unit_.rmvs_ > 0)
                {
                    string resp = null;
                    if (NoOrders(sai))
                    {
                        resp = GiveMoveToOrders(sai, loc, true, "ExecuteStageTransports");
                    }
                    else 
                    {
                        resp = ExecuteUnitOrders(sai);
                    }
                    if (SightingCode(resp))
                    {
                        while (!EngageReactions(sai.unit_.gid_)) ;
                        return false;
                    }
                    switch (resp)
                    {
                        case "UD":
                        case "UDA":
                        case "MOR":
                            return false;
                        case "NP":
                            RemoveUnitFromMission(sai, ecm);
                            return false;
                        default:
                            if (m_process_flip)
                            {
                                m_process_flip = false;
                                return false;
                            }
                            break;
                    }
                }
                // This check also covers transports that did not move in this call. The return
                // right after Remove matters, because continuing the foreach over the changed list
                // would throw. At most one transport moves to att_transports per call.
                if (sai.unit_.getLoc().areEqual(loc))
                {
                    ecm.stg_transports.Remove(sai);
                    ecm.att_transports.Add(sai);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves att_for_stg, then land_supp_for_stg, to m_staging_loc, with l selecting the list:
        /// 0 for attackers and 1 for land support. Units already there or without moves left are
        /// skipped. It returns false under the same reply rules as ExecuteStageTransports.
        /// </summary>
        private bool ExecuteMoveStagedUnits(CaptureMission ecm)
        {
            m_process_flip = false;
            for (int l = 0; l < 2; l++)
            {
                List<SAIUnit> unit_vec = null;
                switch (l)
                {
                    default:
                        return true;

                    case 0:
                        unit_vec = ecm.att_for_stg;

                        break;

                    case 1:
                        unit_vec = ecm.land_supp_for_stg;
                        break;
                }
                
                foreach (SAIUnit sai in unit_vec)
                {
                    if (!sai.unit_.getLoc().areEqual(ecm.m_staging_loc) && sai.unit_.rmvs_ > 0)
                    {
                        string resp = null;
                        if (NoOrders(sai))
                        {
                            resp = GiveMoveToOrders(sai, ecm.m_staging_loc,true, "ExecuteMoveStagedUnits");
                        }
                        else 
                        {
                            resp = ExecuteUnitOrders(sai);
                        }
                        if (SightingCode(resp))
                        {
                            while (!EngageReactions(sai.unit_.gid_)) ;
                            return false;
                        }
                        switch (resp)
                        {
                            case "UD":
                            case "UDA":
                            case "MOR":
                                return false;
                            case "NP":
                                RemoveUnitFromMission(sai, ecm);
                                return false;
                            default:
                                if (m_process_flip)
                                {
                                    m_process_flip = false;
                                    return false;
                                }
                                break;
                        }
                    }
                }
            }
            return true;
        }
    }
}
