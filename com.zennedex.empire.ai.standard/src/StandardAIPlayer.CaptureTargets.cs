/*
 * Builds and maintains the AI's capture missions against cities it does not own.
 * BuildCaptureTargets collects sighted cities, groups the AI's own cities by land mass and trims
 * the enemy and neutral mission dictionaries with CullCaptureMission. It then adds a mission for
 * each target and controlled land mass, and overseas missions get staging and landing tiles from
 * SetCaptureAreas, FindClosestLandBetweenSea and FindLandMassEdge. Other helpers remove units from
 * a mission's ten role lists and split missions into land and offshore groups. Combat helpers let
 * support units fire at or attack threats near a mission's attackers, or choose an evade tile.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.ai.standard.mass;
using com.zennedex.empire.ai.standard.common;

namespace com.zennedex.empire.ai.standard
{
    public partial class StandardAIPlayer : AIPlayerData
    {
        /// <summary>
        /// Scans the square of side 2*dist+1 centred on the unit. It keeps tiles the unit may enter
        /// and that stay on its own land mass (land units) or sea mass (sea units). It returns a
        /// random tile among those farthest from loc. Because bestRange starts at 0, tiles at range
        /// 0 from loc still count when nothing is farther. Example: dist 2 checks 25 offsets, the
        /// unit's own tile included.
        /// </summary>
        private CLoc GetEvadeLoc(SAIUnit a_unit, CLoc loc)
        {
            // A zero evade distance means this unit type does not evade, so it keeps a copy of its
            // current tile.
            int dist = GetEvadeDistance(a_unit.unit_.utype_);
            if (dist == 0)
                return a_unit.unit_.getLoc().copy();
            // Both masses come from the unit's current tile. If the mass for the unit's domain is
            // null, every candidate for that domain is rejected and the method falls through to
            // the current location.
            LandMass lm = LocBelongsToLM(a_unit.unit_.getLoc());
            LandMass sm = LocBelongsToSM(a_unit.unit_.getLoc());
            int bestRange = 0;
            List<CLoc> bestLocs = new List<CLoc>();
            for (int x = -dist; x <= dist; x++)
            {
                for (int y = -dist; y <= dist; y++)
                {
                    // Offsets that fall off the map yield null and are skipped.
                    CLoc xyloc = mapUtil_.getLocationFromAdjustment(a_unit.unit_.getLoc(), x, y);
                    if (xyloc == null)
                        continue;
                    String xymap = map_.getMapLocation(xyloc);
                    if (!a_unit.unit_.entry_.canMove(xymap))
                        continue;
                    if (a_unit.unit_.entry_.isLand() && (lm == null || !lm.HasLand(xyloc)))
                        continue;
                    if (a_unit.unit_.entry_.isSea() && (sm == null || !sm.HasLand(xyloc)))
                        continue;
                    // Range is measured to loc, the tile being evaded. Example: candidate ranges
                    // 3, 4, 4 leave bestLocs holding the two tiles at 4.
                    int r = mapUtil_.getLocRange(xyloc, loc);
                    if (r > bestRange)
                    {
                        bestLocs.Clear();
                        bestRange = r;
                        bestLocs.Add(xyloc);
                    }
                    else if (r == bestRange)
                    {
                        bestLocs.Add(xyloc);
                    }
                }
            }
            if (bestLocs.Count > 0)
            {
                // Random choice breaks ties between equally distant tiles, so repeated calls may
                // give different tiles.
                int choice = random_.nextInt(bestLocs.Count);
                return bestLocs[choice];
            }
            return a_unit.unit_.getLoc();
        }

        /// <summary>
        /// Chooses a landing tile on obj_lm's shore facing sea mass sm, scored against a fixed
        /// staging tile. perc lies in -50..49. When it is negative, the score adds the distance to
        /// the objective and the first sorted entry is taken. Otherwise only the distance to
        /// staging counts, and rank = perc/10 (0..4) picks a lower entry. Example: perc 37 gives
        /// rank 3, the fourth entry. If obj_lm has no usable shore, land_loc stays null.
        /// </summary>
        private void FindClosestLandBetweenSea(LandMass sm, LandMass obj_lm, CLoc obj_loc, out CLoc land_loc, CLoc stg_loc)
        {
            List<CLoc> obj_edges = new List<CLoc>();
            FindLandMassEdge(obj_lm, sm, obj_edges);
            land_loc = null;
            int rank = 0;
            int perc = random_.nextInt(100) - (50);
            bool obj = true;
            if (perc >= 0)
            {
                obj = false;
                rank = perc / 10;
            }
            List<LocationValuePair> lplist = new List<LocationValuePair>();
            for (int i = 0; i < obj_edges.Count; i++)
            {
                CLoc a = obj_edges[i];
                int ra = mapUtil_.getLocRange(a, stg_loc);
                int oa = 0;
                if (obj)
                {
                    oa = mapUtil_.getLocRange(a, obj_loc);
                }
                lplist.Add(new LocationValuePair(a, null, ra + oa));
            }

            lplist.Sort(new LocValuePairSorter());
            if (lplist.Count > 0)
            {
                LocationValuePair chosen = null;
                // A rank past the end of a short list falls back to the last entry instead of
                // indexing out of range.
                if (rank >= lplist.Count)
                    chosen = lplist[lplist.Count - 1];
                else
                    chosen = lplist[rank];
                land_loc = chosen.loc_a;
            }
        }

        /// <summary>
        /// Chooses both a landing tile on obj_lm and a staging tile on stg_lm, each on the shore of
        /// sm. Every pair of shore tiles is scored by the distance between them. The distances of
        /// both tiles to the objective are added when the roll falls below m_dir_assault_per.
        /// Example: m_dir_assault_per 60 and a roll of 83 give perc 23, so obj is false and rank is
        /// 3. If either shore list is empty, both outputs stay null.
        /// </summary>
        private void FindClosestLandBetweenSea(LandMass sm, LandMass obj_lm, CLoc obj_loc, out CLoc land_loc, LandMass stg_lm, out CLoc stg_loc)
        {
            List<CLoc> obj_edges = new List<CLoc>();
            List<CLoc> stg_edges = new List<CLoc>();

            FindLandMassEdge(obj_lm, sm, obj_edges);
            FindLandMassEdge(stg_lm, sm, stg_edges);

            land_loc = null;
            stg_loc = null;

            int rank = 0;
            int perc = random_.nextInt(100) - (m_dir_assault_per);
            bool obj = true;
            if (perc >= 0)
            {
                obj = false;
                rank = perc % 10;
            }
            List<LocationValuePair> lplist = new List<LocationValuePair>();

            // The pair count is the product of the two shore sizes, so large coastlines make this
            // list grow quickly.
            for (int i = 0; i < obj_edges.Count; i++)
            {
                CLoc a = obj_edges[i];

                for (int j = 0; j < stg_edges.Count; j++)
                {
                    CLoc s = stg_edges[j];

                    int rs = mapUtil_.getLocRange(a, s);

                    int oa = 0;
                    if (obj)
                    {
                        oa = mapUtil_.getLocRange(a, obj_loc);
                    }
                    int os = 0;
                    if (obj)
                    {
                        os = mapUtil_.getLocRange(s, obj_loc);
                    }

                    lplist.Add(new LocationValuePair(a, s, rs + oa + os));
                }
            }

            lplist.Sort(new LocValuePairSorter());

            if (lplist.Count > 0)
            {
                LocationValuePair chosen = null;
                if (rank >= lplist.Count)
                    chosen = lplist[lplist.Count - 1];
                else
                    chosen = lplist[rank];

                land_loc = chosen.loc_a;
                stg_loc = chosen.loc_b;
            }
        }

        /// <summary>
        /// Appends to edge every non-wasteland tile of for_lm that connects to with_lm, leaving out
        /// mined tiles. The list is appended to, not cleared, so callers pass a fresh one. Mined
        /// shore tiles are used only when no unmined shore exists. Even then they never go into
        /// edge: their keys are queued in mines_to_remove and edge stays empty.
        /// </summary>
        private void FindLandMassEdge(LandMass for_lm, LandMass with_lm, List<CLoc> edge)
        {
            List<CLoc> mined_edge = new List<CLoc>();
            foreach (String s in for_lm.m_land.Keys)
            {
                CLoc a = CLoc.fromKey(s);
                if (LocHasWasteland(a)) continue;
                if (LocConnectsToLM(a, with_lm))
                {
                    if (!LocHasMine(a))
                        edge.Add(a);
                    else
                        mined_edge.Add(a);
                }
            }
            if (edge.Count == 0 && mined_edge.Count > 0)
            {
                for (int r = 0; r < mined_edge.Count; r++)
                {
                    // The key check keeps the dictionary free of duplicates, since Add would throw
                    // on a repeated key.
                    if (!mines_to_remove.ContainsKey(mined_edge[r].getKey()))
                        mines_to_remove.Add(mined_edge[r].getKey(), true);
                }
            }
        }

        /// <summary>
        /// Wraps the single unit in a list so the removal and unassignment path is shared with
        /// RemoveUnitsFromMission.
        /// </summary>
        private void RemoveUnitFromMission(SAIUnit unit, CaptureMission cm)
        {
            List<SAIUnit> sv = new List<SAIUnit>();
            sv.Add(unit);
            RemoveUnitsFromMission(sv, cm);
        }

        /// <summary>
        /// Removes each unit from all ten role lists of cm, then unassigns the whole batch. A unit
        /// whose mission reference does not match the objective is only logged and is still
        /// removed.
        /// </summary>
        private void RemoveUnitsFromMission(List<SAIUnit> uv, CaptureMission cm)
        {
            for (int i = 0; i < uv.Count; i++)
            {
                SAIUnit sai = uv[i];
                if (sai.m_mission_ref_id != cm.objective_uid)
                {
                    elogger_.info("Unit Refered Mission " + sai.unit_.gid_ + " r:" + sai.m_mission_ref_id + " does not contain obj " + cm.objective_uid);
                }
                RemoveFromUnitVector(sai, cm.attackers);
                RemoveFromUnitVector(sai, cm.att_for_tr);
                RemoveFromUnitVector(sai, cm.att_for_stg);
                RemoveFromUnitVector(sai, cm.stg_transports);
                RemoveFromUnitVector(sai, cm.att_transports);
                RemoveFromUnitVector(sai, cm.air_supp);
                RemoveFromUnitVector(sai, cm.land_supp);
                RemoveFromUnitVector(sai, cm.land_supp_for_stg);
                RemoveFromUnitVector(sai, cm.land_supp_for_tr);
                RemoveFromUnitVector(sai, cm.sea_supp);
            }
            UnassignUnits(uv);
        }

        /// <summary>
        /// Removes only the first entry equal to sai and then stops. Equality is by object
        /// reference.
        /// </summary>
        private void RemoveFromUnitVector(SAIUnit sai, List<SAIUnit> uv)
        {
            for (int i = 0; i < uv.Count; i++)
            {
                if (sai == uv[i])
                {
                    uv.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// True when the unit appears in any of the mission's ten role lists. It checks the same
        /// lists that RemoveUnitsFromMission and ClearUnitsFromMission handle.
        /// </summary>
        private bool MissionHasUnit(CaptureMission cm, SAIUnit unit)
        {
            if (!UnitInVector(unit, cm.att_for_tr) &&
                !UnitInVector(unit, cm.att_for_stg) &&
                !UnitInVector(unit, cm.attackers) &&
                !UnitInVector(unit, cm.stg_transports) &&
                !UnitInVector(unit, cm.att_transports) &&
                !UnitInVector(unit, cm.air_supp) &&
                !UnitInVector(unit, cm.land_supp) &&
                !UnitInVector(unit, cm.land_supp_for_stg) &&
                !UnitInVector(unit, cm.land_supp_for_tr) &&
                !UnitInVector(unit, cm.sea_supp))
                return false;
            return true;
        }

        private bool UnitInVector(SAIUnit unit, List<SAIUnit> uv)
        {
            for (int i = 0; i < uv.Count; i++)
            {
                SAIUnit sai = uv[i];
                if (sai == unit)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Calls CheckAttackSupport on every mission. Whenever m_process_flip is found set after a
        /// call, the current pass is abandoned and a new pass starts from the first mission. The
        /// method returns only after a full pass in which the flag stays false.
        /// </summary>
        private void RunSupportMissions(Dictionary<uint, List<CaptureMission>> missions)
        {
            m_process_flip = false;

            while (true)
            {


                foreach (List<CaptureMission> ecml in missions.Values)
                {
                    foreach (CaptureMission ecm in ecml)
                    {
                        CheckAttackSupport(ecm);
                        if (m_process_flip)
                        {
                            break;
                        }
                    }
                    if (m_process_flip)
                    {
                        break;
                    }
                }
                if (!m_process_flip)
                    break;
                m_process_flip = false;
            }
        }

        /// <summary>
        /// Does nothing unless the mission has attackers and at least one support unit. It lists
        /// threats: sighted units other than the objective that lie within m_threat_tolerance of an
        /// attacker able to attack them by movement or by range fire. It sorts them with
        /// ThreatSorter and handles them one at a time. Land support fires first, then air support
        /// moves in to attack.
        /// </summary>
        private void CheckAttackSupport(CaptureMission ecm)
        {
            if (ecm.attackers.Count == 0) return;
            if (ecm.air_supp.Count == 0 && ecm.sea_supp.Count == 0 && ecm.land_supp.Count == 0) return;

            List<ThreatStruct> lt = new List<ThreatStruct>();
            foreach (CUnit spot in spots_)
            {
                ThreatStruct ts = new ThreatStruct();
                // int.MaxValue marks a sighting with no qualifying attacker nearby, and such
                // sightings are dropped below. For each kept threat, range holds the distance to
                // its nearest qualifying attacker.
                ts.range = int.MaxValue;
                SAISighting ss = SAIGetAnySightingById(spot.gid_);
                if (ss == ecm.objective)
                    continue;
                for (int i = 0; i < ecm.attackers.Count; i++)
                {
                    SAIUnit sainit = ecm.attackers[i];
                    int range = mapUtil_.getLocRange(ss.spot_.getLoc(), sainit.unit_.getLoc());
                    if (range <= m_threat_tolerance)
                    {
                        if (range < ts.range)
                        {
                            bool move = sainit.unit_.entry_.canMoveCombat(ss.spot_.utype_);
                            // An rfAttackCode of "N" means the unit has no range-fire attack.
                            bool rf = (sainit.unit_.entry_.rfAttackCode() != "N");
                            if (move || rf)
                            {
                                ts.etype = ss.spot_.utype_;
                                ts.L = ss.spot_.getLoc().copy();
                                ts.tid = ss.spot_.gid_;
                                ts.range = range;
                            }
                        }
                    }
                }
                if (ts.range < int.MaxValue)
                    lt.Add(ts);
            }
            lt.Sort(new ThreatSorter());

            while (lt.Count > 0)
            {
                ThreatStruct ts = lt[0];
                lt.RemoveAt(0);
                // A threat may already be gone after handling earlier threats, so it is looked up
                // again before any unit is committed.
                if (SAIGetAnySightingById(ts.tid) == null)
                    continue;
                foreach (SAIUnit sainit in ecm.land_supp)
                {
                    // Each land support unit with range fire that has not fired yet this turn
                    // fires if the threat is strictly inside its rfRange. The loop stops once the
                    // threat's sighting disappears.
                    if (sainit.unit_.entry_.rfAttackCode() != "N" && !sainit.unit_.fired_)
                    {
                        int range = mapUtil_.getLocRange(ts.L, sainit.unit_.getLoc());
                        if (range < sainit.unit_.entry_.rfRange())
                        {
                            SetRangeFire(sainit.unit_.gid_, ts.L, true);
                            if (SAIGetAnySightingById(ts.tid) == null)
                            {
                                break;
                            }
                        }
                    }
                }
                bool cont = true;
                // The air pass repeats from the first air support unit whenever a move produced a
                // sighting code or a UD/UDA code. It ends when a full scan triggers none of these.
                while (cont)
                {
                    cont = false;
                    foreach (SAIUnit sainit in ecm.air_supp)
                    {
                        if (SAIGetAnySightingById(ts.tid) == null)
                        {
                            break;
                        }
                        int range = mapUtil_.getLocRange(sainit.unit_.getLoc(), ts.L);
                        // Only units with moves left and the threat within that many tiles are
                        // tried. Example: rmvs_ 4 allows a threat at range 4 but not at range 5.
                        if (sainit.unit_.rmvs_ > 0 && range <= sainit.unit_.rmvs_)
                        {
                            if (sainit.unit_.entry_.canMoveCombat(ts.etype))
                            {
                                // An adjacent threat needs no path; any farther threat requires
                                // GetUnitPath to succeed first.
                                if (range == 1 || GetUnitPath(sainit, ts.L))
                                {
                                    bool mor = false;
                                    // The first pass issues the move order. Each "MOR" result
                                    // makes the next pass call ExecuteUnitOrders to continue the
                                    // same orders. Any other code ends this unit's attempt.
                                    while (true)
                                    {
                                        String code;
                                        if (!mor)
                                            code = GiveMoveToOrders(sainit, ts.L, true, "CheckAttackSupport");
                                        else
                                            code = ExecuteUnitOrders(sainit);
                                        mor = false;
                                        if (SightingCode(code))
                                        {
                                            // EngageReactions is called repeatedly until it
                                            // returns true, so the reactions to the new sighting
                                            // are fully handled before the scan restarts.
                                            while (!EngageReactions(sainit.unit_.gid_))
                                            {

                                            }
                                            cont = true;
                                            break;
                                        }
                                        else if (code == "MOR")
                                        {
                                            mor = true;
                                        }
                                        else if (code == "UD" || code == "UDA")
                                        {
                                            cont = true;
                                            break;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (cont)
                        {
                            break;
                        }
                    }
                    if (!cont)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the origin land mass from the friendly city recorded in the target. It uses
        /// fr_ct_id when set and fr_id otherwise. Missions launched from the objective's own land
        /// mass go into land_missions under that mass. The rest go into offshore_missions under the
        /// objective uid, so several origins against one objective share a list.
        /// </summary>
        private void SortLandOrOffshore(CaptureMission cm, Dictionary<LandMass, List<CaptureMission>> land_missions, Dictionary<uint, List<CaptureMission>> offshore_missions)
        {
            LandMass org_lm = null;
            if (cm.ct.fr_ct_id != 0)
            {
                org_lm = GetLandMass(SAIGetAnyUnitById(cm.ct.fr_ct_id).m_lm_id);
            }
            else
            {
                org_lm = GetLandMass(SAIGetAnyUnitById(cm.ct.fr_id).m_lm_id);
            }

            if (cm.ct.fr_ct_id != 0 || org_lm.HasLand(cm.objective_loc))
            {
                // A mission that was recorded with only fr_id but whose objective is on the origin
                // mass is moved to the same-mass field, so later code sees it as a land mission.
                if (cm.ct.fr_ct_id == 0)
                    cm.ct.fr_ct_id = cm.ct.fr_id;
                List<CaptureMission> lcm = null;
                if (land_missions.ContainsKey(org_lm))
                    lcm = land_missions[org_lm];
                else
                {
                    lcm = new List<CaptureMission>();
                    land_missions.Add(org_lm, lcm);
                }
                lcm.Add(cm);
            }
            else
            {
                List<CaptureMission> lcm = null;
                if (offshore_missions.ContainsKey(cm.objective_uid))
                    lcm = offshore_missions[cm.objective_uid];
                else
                {
                    lcm = new List<CaptureMission>();
                    offshore_missions.Add(cm.objective_uid, lcm);
                }
                lcm.Add(cm);
            }
        }

        /// <summary>
        /// Enemy and neutral missions share the same fixed limit, passed to CullCaptureMission as
        /// size_limit.
        /// </summary>
        private int getEnemyMissionSizeLimit()
        {
            return 30;
        }

        private int getNeutralMissionSizeLimit()
        {
            return 30;
        }

        /// <summary>
        /// Acts only when the number of target keys exceeds size_limit. All missions are flattened
        /// and the dictionary is cleared. The closest mission is added back repeatedly until
        /// size_limit distinct keys exist or none are left. Each mission's distance is
        /// dist_to_fr_city, or dist_to_fr_ct_city if the first is int.MaxValue. Missions sharing a
        /// key already added do not raise the count, so more missions than keys can survive.
        /// Leftovers lose their units. Returns true if culling happened.
        /// </summary>
        private bool CullCaptureMission(Dictionary<uint, List<CaptureMission>> caps, ref int mx_dist, int size_limit)
        {
            if (size_limit < caps.Count)
            {
                List<CMPair> lcm = new List<CMPair>();
                foreach (KeyValuePair<uint, List<CaptureMission>> kvp in caps)
                {
                    foreach (CaptureMission cm in kvp.Value)
                    {
                        lcm.Add(new CMPair(kvp.Key, cm));
                    }
                }
                caps.Clear();
                mx_dist = 0;
                while (size_limit > caps.Count && lcm.Count > 0)
                {
                    int low_i = 0;
                    CMPair low_cmp = lcm[0];
                    int low_dist = low_cmp.cm_.ct.dist_to_fr_city;
                    if (low_dist == int.MaxValue)
                        low_dist = low_cmp.cm_.ct.dist_to_fr_ct_city;
                    for (int i = 1; i < lcm.Count; i++)
                    {
                        CMPair cmp = lcm[i];
                        int curr_dist = cmp.cm_.ct.dist_to_fr_city;
                        if (curr_dist == int.MaxValue)
                            curr_dist = cmp.cm_.ct.dist_to_fr_ct_city;
                        // Strict comparison keeps the earliest entry among equal distances.
                        if (curr_dist < low_dist)
                        {
                            low_i = i;
                            low_dist = curr_dist;
                            low_cmp = cmp;
                        }
                    }
                    lcm.RemoveAt(low_i );
                    if (!caps.ContainsKey(low_cmp.uid_))
                        caps.Add(low_cmp.uid_, new List<CaptureMission>());
                    caps[low_cmp.uid_].Add(low_cmp.cm_);
                    // Missions are re-added in rising distance order, so mx_dist ends as the
                    // largest distance kept. It stays 0 if nothing was kept.
                    mx_dist = low_dist;
                }
                while (lcm.Count > 0)
                {
                    CMPair cmp = lcm[0];
                    lcm.RemoveAt(0);
                    ClearUnitsFromMission(cmp.cm_);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unassigns the units in all ten role lists and marks the mission processed, so it is
        /// treated as handled.
        /// </summary>
        private void ClearUnitsFromMission(CaptureMission cm)
        {
            UnassignUnits(cm.att_for_tr);
            UnassignUnits(cm.att_for_stg);
            UnassignUnits(cm.attackers);
            UnassignUnits(cm.stg_transports);
            UnassignUnits(cm.att_transports);
            UnassignUnits(cm.air_supp);
            UnassignUnits(cm.land_supp);
            UnassignUnits(cm.land_supp_for_stg);
            UnassignUnits(cm.land_supp_for_tr);
            UnassignUnits(cm.sea_supp);
            cm.m_processed = true;
        }

        /// <summary>
        /// Rebuilds capture missions on a countdown. A call returns early unless eval_missions is
        /// set, eval_count has reached zero, or both mission dictionaries are empty. Example: with
        /// m_eval_start 5 and missions in place, a rebuild runs every fifth call. The rebuild culls
        /// both dictionaries. It then adds one mission per sighted city and controlled land mass,
        /// led by the closest owned city on that mass. Finally it culls again.
        /// </summary>
        private void BuildCaptureTargets()
        {
            eval_count--;
            if (!eval_missions && eval_count > 0 && (m_neutral_caps.Count > 0 || m_enemy_caps.Count > 0))
                return;
            eval_count = m_eval_start;
            eval_missions = false;

            List<SAISighting> city_sightings = new List<SAISighting>();
            foreach (CUnit cu in spots_)
            {
                SAISighting sai = SAIGetAnySightingById(cu.gid_);
                // Any city sighting not owned by this player's position counts, whether enemy or
                // neutral.
                if (sai.spot_.entry_.isCity() && sai.spot_.owner_ != position_)
                {
                    city_sightings.Add(sai);
                }
            }
            city_sightings.Sort(new OriginSightingSorter(mapUtil_, m_capital_loc));
            // Keeps only the first m_fudge_factor * cities + 4 sightings in OriginSightingSorter
            // order. Example: a factor of 2 and 3 owned cities keep 10.
            while (city_sightings.Count > m_fudge_factor * m_cities.Count + 4)
            {
                city_sightings.RemoveAt(city_sightings.Count - 1);
            }
            // Groups owned cities by land mass, so each mass proposes at most one mission per
            // target, led by its closest city.
            Dictionary<LandMass, ControlledLm> LM_Handling = new Dictionary<LandMass, ControlledLm>();
            for (int i = 0; i < m_cities.Count; i++)
            {
                SAIUnit sunit = m_cities[i];
                LandMass lm = GetLandMass(sunit.m_lm_id);
                ControlledLm clm = null;
                if (LM_Handling.ContainsKey(lm))
                    clm = LM_Handling[lm];
                else
                {
                    clm = new ControlledLm(lm);
                    LM_Handling.Add(lm, clm);
                }
                clm.m_controlled_cities.Add(sunit);
            }
            int mx_enemy_dist = int.MaxValue;
            int mx_neutral_dist = int.MaxValue;
            // When a dictionary is over its limit it is trimmed first, and new targets of that
            // kind are then skipped for this rebuild.
            bool cull_enemy = CullCaptureMission(m_enemy_caps, ref mx_enemy_dist, getEnemyMissionSizeLimit());
            bool cull_neutral = CullCaptureMission(m_neutral_caps, ref mx_neutral_dist, getNeutralMissionSizeLimit());
            for (int i = 0; i < city_sightings.Count; i++)
            {
                SAISighting sai = city_sightings[i];

                // An owner of -1 marks a neutral city; any other owner is treated as an enemy.
                if (sai.spot_.owner_ != -1)
                {
                    if (cull_enemy)
                        continue;
                }
                else
                {
                    if (cull_neutral)
                        continue;
                }
                foreach (ControlledLm olm in LM_Handling.Values)
                {
                    Dictionary<uint, List<CaptureMission>> caps = null;
                    bool cull = false;
                    int mx_dist = 0;
                    if (sai.spot_.owner_ == -1)
                    {
                        caps = m_neutral_caps;
                        mx_dist = mx_neutral_dist;
                        cull = cull_neutral;
                    }
                    else
                    {
                        caps = m_enemy_caps;
                        mx_dist = mx_enemy_dist;
                        cull = cull_enemy;
                    }

                    CaptureMission cm = null;
                    if (caps.ContainsKey(sai.spot_.gid_))
                    {
                        List<CaptureMission> lcm = caps[sai.spot_.gid_];
                        foreach (CaptureMission ecm in lcm)
                        {
                            // A target already has a mission from this land mass when an existing
                            // mission's org_lm_id matches, and no duplicate is created.
                            if (olm.lm.IsId(ecm.org_lm_id))
                            {
                                cm = ecm;
                                break;
                            }
                        }
                    }
                    if (cm != null)
                        continue;
                    int dist = Int32.MaxValue;
                    SAIUnit sunit = null;
                    for (int j = 0; j < olm.m_controlled_cities.Count; j++)
                    {
                        SAIUnit sai_c = olm.m_controlled_cities[j];
                        int r = mapUtil_.getLocRange(sai_c.unit_.getLoc(), sai.spot_.getLoc());
                        if (r < dist)
                        {
                            dist = r;
                            sunit = sai_c;
                        }
                    }
                    if (sunit == null)
                        continue;
                    if (mx_dist < dist && cull)
                        continue;
                    LandMass lm = GetLandMass(sai.m_lm_id);
                    CaptureTarget ct = new CaptureTarget();
                    ct.dist_to_fr_city = int.MaxValue;
                    ct.dist_to_fr_ct_city = int.MaxValue;
                    ct.fr_ct_id = 0;
                    ct.fr_id = 0;
                    ct.sref = sai.spot_.gid_;
                    ct.sref_lm_id = sai.m_lm_id;
                    // When the target lies on the same land mass as the closest owned city, it
                    // becomes a land target (fr_ct_id). Otherwise it becomes an overseas target
                    // (fr_id), which needs sea areas.
                    if (lm == olm.lm)
                    {
                        ct.dist_to_fr_ct_city = dist;
                        ct.fr_ct_id = sunit.unit_.gid_;
                    }
                    else
                    {
                        ct.dist_to_fr_city = dist;
                        ct.fr_id = sunit.unit_.gid_;
                    }
                    cm = new CaptureMission(sai, olm.lm.GetId());
                    cm.ct = ct;

                    if (ct.fr_ct_id == 0)
                    {
                        // Overseas missions with no workable sea route or staging and landing
                        // tiles are dropped before being stored.
                        if (!SetCaptureAreas(cm))
                        {
                            cm = null;
                            continue;
                        }
                    }
                    if (!caps.ContainsKey(ct.sref))
                        caps.Add(ct.sref, new List<CaptureMission>());
                    caps[ct.sref].Add(cm);
                }
            }
            // The second cull only enforces the size limits after the additions, so its distance
            // output is discarded.
            int trash = 0;

            CullCaptureMission(m_enemy_caps, ref trash, getEnemyMissionSizeLimit());
            CullCaptureMission(m_neutral_caps, ref trash, getNeutralMissionSizeLimit());
        }
        /// <summary>
        /// Plans the sea legs of an overseas mission. It finds the sea mass joining the friendly
        /// city's land mass and the objective's, then sets the staging tile, a transport staging
        /// tile, the landing zone and a transport tile beside it. Finally it sets the landing type.
        /// Returns false if any step finds no usable tile, and the caller then drops the mission.
        /// </summary>
        private bool SetCaptureAreas(CaptureMission cm)
        {
            LandMass objlm = LocBelongsToLM(cm.objective_loc);
            SAIUnit fr_city = SAIGetAnyUnitById(cm.ct.fr_id);
            LandMass frlm = LocBelongsToLM(fr_city.unit_.getLoc());
            LandMass sea = JoiningSeaMass(objlm, frlm);
            if (sea == null)
                return false;
            bool found_land;
            // A city tile contained in both the sea mass and its land mass can stage troops
            // directly. Otherwise a port on that sea is tried.
            if (sea.HasLand(fr_city.unit_.getLoc()) && frlm.HasLand(fr_city.unit_.getLoc()))
            {
                cm.m_staging_loc = fr_city.unit_.getLoc().copy();
                FindClosestLandBetweenSea(sea, objlm, cm.objective_loc, out cm.m_landing_zone, cm.m_staging_loc);
            }
            else
            {
                CLoc port_loc = FindPortFor(frlm, sea);
                if (port_loc != null)
                {
                    cm.m_staging_loc = port_loc;
                    FindClosestLandBetweenSea(sea, objlm, cm.objective_loc, out cm.m_landing_zone, cm.m_staging_loc);
                }
                else
                {
                    // Without a port, staging stays at the city unless the AI owns a port-like
                    // city on this sea. In that case a staging shore tile on the friendly land
                    // mass is chosen together with the landing tile.
                    if (!OwnedPortLikeCityOnSeaMass(sea))
                    {
                        cm.m_staging_loc = fr_city.unit_.getLoc().copy();
                        FindClosestLandBetweenSea(sea, objlm, cm.objective_loc, out cm.m_landing_zone, cm.m_staging_loc);
                    }
                    else
                    {
                        FindClosestLandBetweenSea(sea, objlm, cm.objective_loc, out cm.m_landing_zone, frlm, out cm.m_staging_loc);
                        if (cm.m_staging_loc == null)
                            return false;
                    }
                }
            }
            // Transports can wait at the staging tile itself when it is in the sea mass or holds a
            // port. They also do so when no owned port-like city is on this sea and the landing
            // zone is not the objective. Otherwise they take the first free adjacent sea tile.
            if (sea.HasLand(cm.m_staging_loc) || PortAtLocation(cm.m_staging_loc))
            {
                cm.m_staging_loc_tr = cm.m_staging_loc;
            }
            else if (!OwnedPortLikeCityOnSeaMass(sea) && !cm.objective_loc.areEqual(cm.m_landing_zone))
            {
                cm.m_staging_loc_tr = cm.m_staging_loc;
            }
            else
            {
                found_land = false;
                // Neighbours are tried in CMapUtil direction order 0 to 7, and the first suitable
                // tile wins.
                for (int dir = 0; dir < 8; dir++)
                {
                    CLoc gxy = mapUtil_.getLocationFromAdjustment(cm.m_staging_loc, CMapUtil.XDir(dir), CMapUtil.YDir(dir));
                    if (gxy == null)
                        continue;
                    if (sea.HasLand(gxy) && !TrStagingAreaInUse(gxy))
                    {
                        cm.m_staging_loc_tr = gxy;
                        found_land = true;
                        break;
                    }
                }
                if (!found_land)
                    return false;
            }

            found_land = false;
            for (int dir = 0; dir < 8; dir++)
            {
                CLoc gxy = mapUtil_.getLocationFromAdjustment(cm.m_landing_zone, CMapUtil.XDir(dir), CMapUtil.YDir(dir));
                if (gxy == null)
                    continue;
                // The objective's own tile is never used as the transport tile beside the landing
                // zone.
                if (gxy.areEqual(cm.objective_loc))
                    continue;
                if (sea.HasLand(gxy))
                {
                    cm.m_landing_zone_tr = gxy;
                    found_land = true;
                    break;
                }
            }
            if (!found_land)
                return false;

            cm.m_landing_type = 0;
            // Landing on the objective itself, or staging transports at a port, marks the mission
            // sea-only; any other plan allows any landing type.
            if (cm.objective_loc.areEqual(cm.m_landing_zone))
                cm.m_landing_type |= CaptureMission.NCM_LT_SEA_ONLY;
            else if (PortAtLocation(cm.m_staging_loc_tr))
                cm.m_landing_type |= CaptureMission.NCM_LT_SEA_ONLY;
            else
                cm.m_landing_type |= CaptureMission.NCM_LT_ANY;
            return true;
        }
    }

}
