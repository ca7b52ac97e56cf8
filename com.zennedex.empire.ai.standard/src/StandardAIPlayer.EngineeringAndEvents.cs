/*
 * Drives this player's per-turn unit work and keeps its unit bookkeeping in step with game events.
 * ProcessEarlyExplore sends early explorer and conqueror units over the home land mass,
 * ProcessEnemyCaptures steps each capture mission through its phases, and ProcessEngineering picks
 * one job per idle engineer and executes its orders. Engineers reserve tiles through their t_loc
 * field, and EngAssignedLoc reads every engineer's t_loc, so two engineers do not pick the same
 * tile. processEvent, addUnit and addCity rebuild the mass id arrays and file each new unit into a
 * role dictionary that these passes read. The processing methods return false as soon as a unit
 * result reports UD/UDA, a sighting or a flip.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.ai.standard.common;
using com.zennedex.empire.ai.standard.defs;
using com.zennedex.empire.ai.standard.mass;
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.util.log;
using com.zennedex.empire.ai.common.cevent;
using com.zennedex.empire.ai.common.player;

namespace com.zennedex.empire.ai.standard {
    public partial class StandardAIPlayer : AIPlayerData {

        /// <summary>
        /// Explores the land mass of the first city in m_cities and returns false only when a
        /// conqueror's MI2 order reports UD or UDA. When an exploring unit is lost, done is set to
        /// false and the scan of units_ starts again from the beginning.
        /// </summary>
        bool ProcessEarlyExplore() {
            // With no city there is no home land mass, so the pass counts as finished.
            if (m_cities.Count == 0) return true;
            if (!m_early_start || !m_primary_exp_done) {
                LandMass lm = GetLandMass(m_cities[0].m_lm_id);
                // The home land mass is already explored, so there is nothing to do.
                if (lm.IsExplored()) return true;
                // is there an explore unit?
                List<string> explorer_types = GetUnitTypes(SAIAType.SAI_UT_EARLY_EX);
                List<string> conqueror_types = GetUnitTypes(SAIAType.SAI_UT_EARLY_CQ);
                bool done;
                do {
                    done = true;
                    foreach (CUnit unit in units_) {
                        if (!TypeIsIn(unit.entry_.utype(), explorer_types) && !TypeIsIn(unit.entry_.utype(), conqueror_types)) continue;
                        SAIUnit mu = SAIGetAnyUnitById(unit.gid_);
                        // Units with no remaining moves are skipped in this pass.
                        if (mu.unit_.rmvs_ == 0) continue;
                        elogger_.info("Explore Unit Test for " + mu.unit_ + " : " + mu.unit_.rmvs_);
                        // Conqueror types attack only when the land mass has more than one city.
                        // Otherwise they fall through and explore like explorer types.
                        if (TypeIsIn(unit.entry_.utype(), conqueror_types) && lm.m_cities.Count > 1) {
                            int range = int.MaxValue;
                            CLoc attackLoc = null;
                            // Picks the nearest city not owned by this player. Because the test is
                            // a strict <, ties keep the first key found: ranges 5, 3, 3 choose the
                            // first city at range 3.
                            foreach (string city in lm.m_cities.Keys) {
                                CLoc cloc = CLoc.fromKey(city);
                                CUnit Hcity = getHostAtLoc(cloc, "L", 0);
                                if (Hcity.owner_ == position_) continue;
                                int cRange = mapUtil_.getLocRange(mu.unit_.getLoc(), cloc);
                                if (cRange < range) {
                                    range = cRange;
                                    attackLoc = cloc;
                                }
                            }
                            if (attackLoc != null) {
                                elogger_.info("conquest Unit " + mu.unit_ + " attacking " + attackLoc);
                                string da = setAndExecuteUnitOrder(mu.unit_.gid_, new COrder("MI2", attackLoc));
                                if (da == "UD" || da == "UDA") return false; // got killed/changed
                                // A conqueror that was given an attack does not also explore in
                                // this pass.
                                continue;
                            }
                        }
                        // Keeps moving the unit until the land mass is explored, its moves run
                        // out, or GetClosestUnexploredLoc finds no target.
                        while (!lm.IsExplored()) {
                            if (mu.unit_.rmvs_ == 0) break;
                            CLoc dest = GetClosestUnexploredLoc(lm, mu.unit_.getLoc());
                            if (dest == null) break;
                            string r = GiveMoveToOrders(mu, dest, true, "ProcessEarlyExplore");
                            elogger_.info("Early Explore: " + mu.unit_ + " explored " + dest + " result: " + r + " mv " + mu.unit_.rmvs_);
                            // The unit is gone, so the foreach is left and the outer loop rescans
                            // units_.
                            if (r == "UD" || r == "UDA") {
                                done = false;
                                break;
                            }
                            // MOR, LIF and NP send the unit home. If SendHome itself reports UD or
                            // UDA, the rescan is triggered as well.
                            if (r == "MOR" || r == "LIF" || r == "NP") {
                                elogger_.info("Sending " + mu.unit_ + " home (" + r + ")");
                                string rx = SendHome(mu.unit_.gid_, true);
                                if (rx == "UD" || rx == "UDA") done = false;
                                break;
                            }
                            // These results end this unit's exploring but do not rescan units_.
                            if (r == "ROP" || r == "ROPED" || r == "PRE" || r == "NEP") break;
                        }
                        // Exploration finished, so the remaining units are not needed.
                        if (lm.IsExplored()) return true;
                        if (!done) break;
                    }
                } while (!done);
            }
            return true;
        }

        /// <summary>
        /// Runs each capture mission with at least one unit through a fixed sequence of phases,
        /// with the attacker phase running both first and last. The while runs at most once because
        /// of the break. A phase returning false aborts the whole pass and leaves m_processed
        /// unset, so a later call enters that mission again.
        /// </summary>
        bool ProcessEnemyCaptures() {
            foreach (List<CaptureMission> mlist in m_enemy_caps.Values) {
                foreach (CaptureMission mcm in mlist) {
                    while (!mcm.m_processed && mcm.NumUnits() > 0) {
                        if (!ExecuteAttackerPhase(mcm)) return false;
                        if (!ExecuteStageTransports(mcm)) return false;
                        if (!ExecuteMoveStagedUnits(mcm)) return false;
                        if (!ExecuteLoadTransports(mcm)) return false;
                        if (!ExecuteLandingAssault(mcm)) return false;
                        if (!ExecuteAttackerPhase(mcm)) return false;
                        if (!ConcludeAttackSupport(mcm)) return false;
                        mcm.m_processed = true;
                        break;
                    }
                }
            }
            return true;
        }
        private void CM_Constructed(UnitIdFamily uif) {
            SAIUnit parent = SAIGetAnyUnitById(uif.parent);
            if (parent.m_mission_type == SAIMTypes.SAI_ENGINEER) { }
        }
        /// <summary>
        /// For each engineer, either issues a pending construct_ order or, if the engineer is idle
        /// with moves, chooses a job in priority order: resource facility, port, base, road, mine
        /// removal, new mine, then return home. Afterwards it executes the engineer's orders.
        /// m_process_flip is cleared first, and if it is set during execution the pass returns
        /// false.
        /// </summary>
        private bool ProcessEngineering() {
            m_process_flip = false;
            foreach (SAIUnit eng in m_engineers.Values) {
                bool no_exec = true;
                // construct_ is cleared before the CS order is set, so the same construction is
                // issued only once.
                if (NoOrders(eng) && eng.construct_ != null) {
                    no_exec = false;
                    string wutype = eng.construct_;
                    eng.construct_ = null;
                    SetOrders(new COrder("CS", wutype, true), eng.unit_.gid_, false);
                } else if (NoOrders(eng) && eng.unit_.rmvs_ > 0) {
                    LandMass lm = null;
                    // Land engineers use the land mass they stand on. Other engineers look for a
                    // sea mass first.
                    if (eng.unit_.entry_.isLand()) {
                        lm = LocBelongsToLM(eng.unit_.getLoc());
                    } else {
                        lm = LocBelongsToSM(eng.unit_.getLoc());
                        // A non-land engineer that is not on a sea mass is sent to a random city
                        // of its land mass that lies on a sea mass. Each city is removed from
                        // plist once tried, so the loop ends after a hit or once every city has
                        // been tried. The continue skips executing orders for this engineer in
                        // this pass.
                        if (lm == null) {
                            lm = LocBelongsToLM(eng.unit_.getLoc());
                            List<string> plist = new List<string>(lm.m_cities.Keys);
                            CLoc dest = null;
                            while (plist.Count > 0 && dest == null) {
                                int xx = random_.nextInt(plist.Count);
                                CLoc cl = CLoc.fromKey(plist[xx]);
                                plist.RemoveAt(xx);
                                if (LocBelongsToSM(cl) != null) 
                                    dest = cl;
                            }
                            if (dest != null) {
                                GiveMoveToOrders(eng, dest, true, "SB to Port");
                                continue;
                            }
                        }
                    }

                    // Finds the nearest resource tile that has no facility yet and no engineer
                    // assigned. GetUnitPath is called only when a tile beats the best range so
                    // far, which keeps path checks to a minimum.
                    List<CLoc> resLocs = new List<CLoc>();
                    if (lm != null)
                        GetResourceLocs(lm, resLocs);
                    CLoc bestLoc = null;
                    int bestRange = int.MaxValue;
                    for (int x = 0; x < resLocs.Count; x++) {
                        CLoc rloc = resLocs[x];
                        if (ResFacInPlace(rloc)) continue;
                        // EngAssignedLoc also counts this engineer's own current t_loc, so a tile
                        // it already targets is treated as taken.
                        if (EngAssignedLoc(rloc)) continue; // some engineer already assigned here.
                        int localRange = mapUtil_.getLocRange(rloc, eng.unit_.getLoc());
                        if (localRange < bestRange && GetUnitPath(eng, rloc)) {
                            bestRange = localRange;
                            bestLoc = rloc;
                        }
                    }
                    // t_loc is written even when it is null, which clears any earlier reservation
                    // held by this engineer.
                    eng.t_loc = bestLoc;
                    if (eng.t_loc != null) {
                        SetConstruction(eng, SAIAType.SAI_UT_RES_FAC, eng.t_loc);
                        no_exec = false;
                    }
                    // A port is considered only for a land engineer on an explored land mass that
                    // needs one, and only when no resource job was found.
                    if (no_exec && lm != null && lm.IsExplored() && NeedsPort(lm) && eng.unit_.entry_.isLand()) {
                        CLoc bestPLoc = FindBestPortLoc(lm);
                        if (bestPLoc != null && !EngAssignedLoc(bestPLoc) && GetUnitPath(eng, bestPLoc)) {
                            no_exec = false;
                            eng.t_loc = bestPLoc;
                            SetConstruction(eng, SAIAType.SAI_UT_PORTS, eng.t_loc);
                        }
                    }
                    if (no_exec && lm != null && lm.IsExplored() && eng.unit_.entry_.isLand()) {
                        CLoc bestCLoc = FindBestBaseLoc(lm);
                        if (bestCLoc != null && !EngAssignedLoc(bestCLoc) && GetUnitPath(eng, bestCLoc)) {
                            no_exec = false;
                            eng.t_loc = bestCLoc;
                            SetConstruction(eng, SAIAType.SAI_UT_BASE, eng.t_loc);
                        }
                    }
                    // Roads are considered only when the land mass holds at least two owned
                    // cities, ports or bases to link.
                    if (no_exec && lm != null && eng.unit_.entry_.isLand()) {
                        // road making: find a road segment that extends beyond or over the border.   if either does not exist AND !EngAssigned then set that as destination and road.
                        List<SAIUnit> ocvp = new List<SAIUnit>();
                        GetOwnedCitiesOnLM(lm, ocvp);
                        GetPortsOnLM(lm, ocvp);
                        GetBasesOnLM(lm, ocvp);

                        if (ocvp.Count > 1) {

                            CLoc bestRLoc = GetARoadLocation(eng, ocvp);
                            
                            if (bestRLoc != null && !EngAssignedLoc(bestRLoc) && GetUnitPath(eng, bestRLoc)) {
                                no_exec = false;
                                SetBuildRoad(eng, bestRLoc, true);
                                eng.t_loc = bestRLoc;
                            }
                        }
                    }
                    // does anyone else own a mine nearby?  remove it (if we don't have the technology we can't remove it).
                    if (no_exec && lm != null) {
                        List<string> gone_mine_keys = new List<string>();
                        // Mine keys whose tile no longer has a mine go into gone_mine_keys. The
                        // first remaining mine on this land mass that is unassigned and reachable
                        // is taken, and the loop stops there.
                        foreach (string mine_key in mines_to_remove.Keys) {
                            CLoc L = CLoc.fromKey(mine_key);
                            if(!LocHasMine(L)) {
                                gone_mine_keys.Add(mine_key);
                                continue;
                            }
                            if (lm.HasLand(L) && !EngAssignedLoc(L) && GetUnitPath(eng, L)) {
                                no_exec = false;
                                SetLayMine(eng, L, false);
                                eng.t_loc = L;
                                // The removed tile is no longer counted as one of this player's
                                // mines.
                                if (mines_i_own.ContainsKey(L.getKey())) mines_i_own.Remove(L.getKey());
                                break;
                            }
                        }
                    }
                    // can the engineer build a new mine?
                    if (no_exec && lm != null) {
                        CLoc minelocale = BestMineLoc(eng, lm);
                        if (minelocale != null && !EngAssignedLoc(minelocale) && GetUnitPath(eng, minelocale)) {
                            no_exec = false;
                            SetLayMine(eng, minelocale, true);
                            eng.t_loc = minelocale;
                            // BestMineLoc skips keys already in mines_i_own, so this Add does not
                            // meet a duplicate key.
                            mines_i_own.Add(minelocale.getKey(), true);
                        }
                    }


                    // if it's not doing anything and is not in a city - send it home.
                    if (no_exec) {
                        // An idle engineer goes home only when it has no host and its land mass is
                        // unknown or holds a city. The continue skips order execution either way.
                        if (eng.unit_.host_ == 0 && (lm == null || CityCount(lm) > 0))
                            SendHome(eng.unit_.gid_, false);
                        continue;
                    }
                }
                string r = ExecuteUnitOrders(eng);
                // On a sighting code, EngageReactions is repeated until it returns true, and then
                // the pass ends early.
                if (SightingCode(r)) {
                    while (!EngageReactions(eng.unit_.gid_)) ;
                    return false;
                }
                if (r == "UD" || r == "UDA") return false;
                // After MOR the engineer is sent home, and its orders are re-executed while the
                // result is still a sighting code.
                if (r == "MOR") {
                    r = SendHome(eng.unit_.gid_, true);
                    while (SightingCode(r)) {
                        r = ExecuteUnitOrders(eng);
                    }
                    if (r == "UD" || r == "UDA") return false;
                } else if (r == "NP") {
                    ClearOrders(eng.unit_);
                    eng.t_loc = null;
                }
                if (m_process_flip) {
                    m_process_flip = false;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Linear scan of the resource facilities for one standing on L.
        /// </summary>
        bool ResFacInPlace(CLoc L) {
            foreach (SAIUnit fac in m_oil_facilities.Values) {
                if (fac.unit_.getLoc().areEqual(L)) return true;
            }
            return false;
        }
        /// <summary>
        /// Reservation check across all engineers, including the one asking.
        /// </summary>
        bool EngAssignedLoc(CLoc L) {
            foreach (SAIUnit eng in m_engineers.Values) {
                if (eng.t_loc != null && eng.t_loc.areEqual(L)) return true;
            }
            return false;
        }
        /// <summary>
        /// Tries every ordered pair of sites A and B. It first returns A's own tile if that tile
        /// lacks a road and is unassigned, then the first unroaded, unassigned tile on the cached
        /// path from A to B. Pairs with no path are skipped and not cached, so they are tried again
        /// on the next call. With three sites there are up to six ordered pairs, but GetRoadData
        /// matches either order, so at most three paths are stored in m_road_work.
        /// </summary>
        CLoc GetARoadLocation (SAIUnit eng, List<SAIUnit> ocv) {
            if (ocv.Count < 2) return null;
            for (int x = 0; x < ocv.Count; x++) {
                SAIUnit A = ocv[x];
                for (int y = 0; y < ocv.Count; y++) {
                    SAIUnit B = ocv[y];
                    if (A == B) continue;
                    if (!RoadHere(A.unit_.getLoc()) && !EngAssignedLoc(A.unit_.getLoc()))
                        return A.unit_.getLoc();
                    RoadData rd = GetRoadData(A.unit_.getLoc(), B.unit_.getLoc());
                    if (rd == null) {
                        List<CLoc> rp = GetPath(eng, A.unit_.getLoc(), B.unit_.getLoc());
                        if (rp == null) continue;
                        rd = new RoadData(A.unit_.getLoc(), B.unit_.getLoc(), rp);
                        m_road_work.Add(rd);
                    }
                    for (int xx = 0; xx < rd.the_path.Count; xx++) {
                        CLoc tile = rd.the_path[xx];
                        if (!RoadHere(tile) && !EngAssignedLoc(tile)) return tile;

                    }
                }
            }
            return null;
        }
        /// <summary>
        /// A tile counts as roaded if the map has a road there or a host unit whose entry reports
        /// asRoad.
        /// </summary>
        bool RoadHere(CLoc L) {
            if (map_.hasRoad(L)) return true;
            CUnit chost = getHostAtLoc(L, "L", 0);
            if (chost != null && chost.entry_.asRoad()) return true;
            return false;
        }
        /// <summary>
        /// Matches a cached path regardless of which end was passed as A or B.
        /// </summary>
        RoadData GetRoadData(CLoc A, CLoc B) {
            for (int x = 0; x < m_road_work.Count; x++) {
                RoadData rd = m_road_work[x];
                if ((rd.A.areEqual(A) || rd.A.areEqual(B)) && (rd.B.areEqual(A) || rd.B.areEqual(B))) return rd;
            }
            return null;
        }
        /// <summary>
        /// Returns the nearest non-city tile of lm that has no mine, is not in mines_i_own, is not
        /// blocked, is reachable, and has none of its eight neighbours in mines_i_own. As a result,
        /// this player's new mines are never placed next to each other. Because &amp;&amp;
        /// short-circuits, the path check runs last and only for tiles closer than the current
        /// best.
        /// </summary>
        CLoc BestMineLoc(SAIUnit eng, LandMass lm) {
            CLoc minelocale = null;
            int bestRangeMine = int.MaxValue;
            foreach (string land in lm.m_land.Keys) {
                CLoc lloc = CLoc.fromKey(land);
                bool isCity = false;
                foreach (string cit in lm.m_cities.Keys) {
                    if (lloc.areEqual(CLoc.fromKey(cit))) {
                        isCity = true;
                        break;
                    }
                }
                if (!isCity) {
                    int testRange = mapUtil_.getLocRange(lloc, eng.unit_.getLoc());
                    if (testRange < bestRangeMine && !LocHasMine(lloc) && !mines_i_own.ContainsKey(lloc.getKey()) && !LandBlocked(lloc) && GetUnitPath(eng, lloc)) {
                        bool okloc = true;
                        for(int ad=0;ad<8;ad++) {
                            CLoc adjust = mapUtil_.getLocationFromAdjustment(lloc, CMapUtil.XDir(ad), CMapUtil.YDir(ad));
                            // Adjustments that return null are skipped, so edge tiles are checked
                            // only against the neighbours that exist.
                            if (adjust == null) continue;
                            if (mines_i_own.ContainsKey(adjust.getKey())) {
                                okloc = false;
                                break;
                            }
                        }
                        if (okloc) {
                            bestRangeMine = testRange;
                            minelocale = lloc;
                        }
                    }
                }
            }
            return minelocale;
        }
        /// <summary>
        /// Builds a path for the engineer's unit type between A and B through cheat_.buildPath for
        /// this player's position.
        /// </summary>
        List<CLoc> GetPath(SAIUnit eng, CLoc A, CLoc B) {
            return cheat_.buildPath(position_, A, B, eng.unit_.utype_);
        }


        /// <summary>
        /// Logs each event and forwards it to the base class with elogger_. Several event types
        /// also get extra local handling before or after that call.
        /// </summary>
        public override void processEvent(CGameEvent ge, CSubLog logger) {
            elogger_.info("Got Event: " + ge);
            switch (ge.type_) {
            case "STE": {
                    base.processEvent(ge, elogger_);
                    CStartTurn sT = (CStartTurn)ge;
                    // The base handler runs first, then the start-turn production data is
                    // processed.
                    processProduction(sT.prodData_);
                }
                break;
            case "GSE": {
                    CStateEvent gs = (CStateEvent)ge;
                    base.processEvent(ge, elogger_);     // new cities will be created here
                    // While aiRestoreLock_ is set, only the base handling runs and the mass data
                    // is left untouched.
                    if (aiRestoreLock_) break;
                    // One entry per tile: a 100 by 60 map gives 6000 entries per array. Every
                    // entry starts at NO_LM instead of the default 0 before the mass
                    // setup runs.
                    int area = gs.w_ * gs.h_;
                    m_lm_opt = new ushort[area];
                    m_sm_opt = new ushort[area];
                    for (int x = 0; x < area; x++) {
                        m_lm_opt[x] = SAIConstants.NO_LM;
                        m_sm_opt[x] = SAIConstants.NO_LM;
                    }
                    // The mass arrays are reset and filled before unit mass ids and the capital
                    // location are set.
                    LandAndSeaMassSetupFromMap();
                    SetLandMassIdsForUnits();
                    DetermineCapitalLoc();
                    // Counts tiles whose map value is "B". AddUnit uses this count when it
                    // balances satellite missions.
                    for(int x = 0; x < mapUtil_.width_; x++) {
                        for (int y = 0; y < mapUtil_.height_; y++) {
                            if("B" == map_.getMapLocation(x,y)) m_blank_count++;
                        }
                    }
                }
                break;
            case "MLE":
                // Terrain updates get only the local handling and no base call.
                extraTerrainUpdate(ge);
                break;
            case "UUE":
                extraUnitUpdate(ge);
                base.processEvent(ge, elogger_);
                break;
            case "NUE":
                base.processEvent(ge, elogger_);
                break;
            case "DOE":
                base.processEvent(ge, elogger_);
                break;
            default:
                base.processEvent(ge, elogger_);
                break;
            }
        }

        /// <summary>
        /// The base class registers the unit first. Under aiRestoreLock_ no SAIUnit wrapper is
        /// created.
        /// </summary>
        public override void addUnit(CUnit cu) {
            base.addUnit(cu);   // new cities will be created here
            if (aiRestoreLock_) return;
            SAIUnit sa = new SAIUnit(cu);
            saiUnits_.Add(cu.gid_, sa);
            AddUnit(sa);
        }
        public override void addCity(CProducerUnit cc) {
            base.addCity(cc);
            if (aiRestoreLock_) return;
            SAIUnit sa = new SAIUnit(cc);
            saiUnits_.Add(cc.gid_, sa);
            AddUnit(sa);
        }
        /// <summary>
        /// Cities get a port flag and land/sea mass ids when the masses are initialised, and -1
        /// otherwise. Other units are filed into the first role list whose type list matches, so
        /// the order of the checks decides for types that appear in several lists. Types that match
        /// no list get no role here.
        /// </summary>
        private void AddUnit(SAIUnit rdu) {
            if (rdu.unit_.entry_.isCity()) {
                eval_missions = true;
                rdu.m_port = PortCheck(rdu.unit_.getLoc());
                if (m_lm_init) {
                    LandMass dlm = LocBelongsToLM(rdu.unit_.getLoc());
                    if (dlm != null)
                        rdu.m_lm_id = dlm.GetId();
                    else {
                        AddLandLocation(rdu.unit_.getLoc());
                        dlm = LocBelongsToLM(rdu.unit_.getLoc());
                        rdu.m_lm_id = dlm.GetId();
                        if (curturn_ > 1) {
                            // does not include the starting capital
                        } else {
                            dlm.m_cities.Add(rdu.unit_.getLoc().getKey(), true);
                        }
                    }
                    if (rdu.m_port) {
                        AddSMPort(rdu.unit_.getLoc());
                        LandMass dsm = LocBelongsToSM(rdu.unit_.getLoc());
                        rdu.m_sm_id = dsm.GetId();
                    }
                } else {
                    if (rdu.m_port) {
                        rdu.m_sm_id = -1;
                    }
                    rdu.m_lm_id = -1;
                }

                // SAI PLayer Processing        
                PM_AddCity(rdu); // from the SAIPlayer Local Version    
            } else {        // not cities                                
                List<string> eng_utypes = GetUnitTypes(SAIAType.SAI_UT_ENGINEER);
                List<string> res_utypes = GetUnitTypes(SAIAType.SAI_UT_RES_FAC);
                List<string> space_utypes = GetUnitTypes(SAIAType.SAI_UT_SATELLITE);
                List<string> rocket_utypes = GetUnitTypes(SAIAType.SAI_UT_ROCKET);
                List<string> nuke_utypes = GetUnitTypes(SAIAType.SAI_UT_NUKE);
                List<string> port_utypes = GetUnitTypes(SAIAType.SAI_UT_PORTS);
                List<string> base_utypes = GetUnitTypes(SAIAType.SAI_UT_BASE);
                List<string> fort_utypes = GetUnitTypes(SAIAType.SAI_UT_FORT);
                List<string> carr_utypes = GetUnitTypes(SAIAType.SAI_UT_CARRIER);
                List<string> subs_utypes = GetUnitTypes(SAIAType.SAI_UT_SUBS);
                if (rdu.unit_.utype_ == "GE") {
                    regicide_victory = true;
                    rdu.m_mission_type = SAIMTypes.SAI_REGICIDE_UNIT;
                    m_regicide_units.Add(rdu.unit_.gid_, rdu);
                } else if (TypeIsIn(rdu.unit_.utype_, space_utypes)) {
                    // Counts the existing satellites before the new one is added. The new
                    // satellite gets EXPLORE when watchers are at least as many as explorers,
                    // otherwise WATCH. With none yet, 0 >= 0 gives EXPLORE; with one explorer, 0
                    // >= 1 gives WATCH. When m_blank_count is 0, every satellite counts as a
                    // watcher, so each new one gets EXPLORE.
                    int explcount = 0, watchcount = 0;
                    foreach(SAIUnit sat in m_satellites.Values) {
                        if (sat.m_mission_type == SAIMTypes.SAI_SATELLITE_WATCH || m_blank_count == 0) watchcount++;
                        else explcount++;
                    }
                    m_satellites.Add(rdu.unit_.gid_, rdu);
                    rdu.m_mission_type = watchcount >= explcount ? SAIMTypes.SAI_SATELLITE_EXPLORE : SAIMTypes.SAI_SATELLITE_WATCH;
                } else if (TypeIsIn(rdu.unit_.utype_, rocket_utypes)) {
                    m_missiles.Add(rdu.unit_.gid_, rdu);
                    rdu.m_mission_type = SAIMTypes.SAI_MISSILE;
                } else if (TypeIsIn(rdu.unit_.utype_, nuke_utypes)) {
                    m_nukes.Add(rdu.unit_.gid_, rdu);
                    rdu.m_mission_type = SAIMTypes.SAI_NUKE;
                } else if (TypeIsIn(rdu.unit_.utype_, eng_utypes)) {
                    m_engineers.Add(rdu.unit_.gid_, rdu);
                    rdu.m_mission_type = SAIMTypes.SAI_ENGINEER;
                } else if (TypeIsIn(rdu.unit_.utype_, res_utypes)) {
                    m_oil_facilities.Add(rdu.unit_.gid_, rdu);
                    rdu.m_mission_type = SAIMTypes.SAI_RES_FACILITY;
                } else if (TypeIsIn(rdu.unit_.utype_, port_utypes)) {
                    m_ports.Add(rdu.unit_.gid_, rdu);
                    rdu.m_mission_type = SAIMTypes.SAI_PORT;
                } else if (TypeIsIn(rdu.unit_.utype_, base_utypes)) {
                    m_bases.Add(rdu.unit_.gid_, rdu);
                    rdu.m_mission_type = SAIMTypes.SAI_BASE;
                } else if (TypeIsIn(rdu.unit_.utype_, fort_utypes)) {
                    m_forts.Add(rdu.unit_.gid_, rdu);
                    rdu.m_mission_type = SAIMTypes.SAI_FORT;
                } else if (TypeIsIn(rdu.unit_.utype_, carr_utypes)) {
                    m_carriers.Add(rdu.unit_.gid_, rdu);
                    rdu.m_mission_type = SAIMTypes.SAI_CARRIER;
                } else if (TypeIsIn(rdu.unit_.utype_, subs_utypes)) {
                    m_subs.Add(rdu.unit_.gid_, rdu);
                    rdu.m_mission_type = SAIMTypes.SAI_SUB;
                }
            }
        }

        /// <summary>
        /// The local removeUnit runs before the base class removes the city.
        /// </summary>
        public override void removeCity(CProducerUnit du) {
            removeUnit(du);
            base.removeCity(du);
        }

    }
}
