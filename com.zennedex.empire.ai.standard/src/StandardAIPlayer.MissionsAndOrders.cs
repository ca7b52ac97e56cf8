/*
 * Keeps the standard AI's special-purpose passes and the order helpers they use. It records which
 * land or sea mass each known city lies on, runs capture missions against neutral cities through
 * staged phases, sends retake units toward cities when none are held, and steers satellites,
 * missiles and nukes to targets taken from the current sightings. Each Process method returns
 * false as soon as a result code means the pass must stop: an unknown destination, a sighting
 * handled through EngageReactions, a raised m_process_flip, or a changed satellite count. Orders
 * are COrder objects with short type codes, submitted through OrderDo as set-only or
 * set-and-execute. Move orders are fed one waypoint of the unit's lv list at a time through
 * getNextLocOnPath.
 */
using System.Collections.Generic;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.ai.standard.mass;
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.ai.standard.common;
using com.zennedex.empire.ai.standard.defs;

// setUnitOrder and setAndExecuteUnitOrder return a string indicating
// the result of the order application.  The return values are:
//   "SS"  - order successful, 
//   "NP"	- not possible order
//   "MOR"  - move remainder
//   "ED"	- enemy detected 
//   "ECN"	- enemy close range 
//   "EN"	- enemy near by
//   "NN"	- new neighbors
//   "NCN"	- new neighbors close its its range 
//   "FA"	- failed not possible order
//   "CBT"	- combat
//   "LIF"	- missile lifetime
//   "PRE"	- pre pt
//   "ROP"	- route override 
//   "RDL"	- road dest lost 
//   "UD"	- unknown destination
//   "UDA"	- unknown destination after combat
//   "NEP"	- neutral enemy present
//   "ROPED"- route override brought about by enemy detected
//   "RDLED"- road destination loss brought about by enemy detected
//
namespace com.zennedex.empire.ai.standard
{
 public partial class StandardAIPlayer : AIPlayerData {

        // Assign every known city (own units and sightings) to its landmass,
        // record port cities, then update the explored status of all
        // land and sea masses.
        private void SetLandMassIdsForUnits()
        {
            m_lm_init = true;

                foreach (SAIUnit sai in saiUnits_.Values)
                {
                    if (sai.unit_.entry_.isCity()) {
                    // A city on a location that no known land mass covers gets that location added
                    // as land, and the lookup is repeated. The lines after this expect the second
                    // lookup to return a mass, since lm is used without a further check.
                    LandMass lm = LocBelongsToLM(sai.unit_.getLoc());
                        if (lm == null) {
                            AddLandLocation(sai.unit_.getLoc());
                            lm = LocBelongsToLM(sai.unit_.getLoc());
                        }
                        sai.m_lm_id = lm.GetId();
                        lm.AddCity(sai.unit_.getLoc());
                        // The port result is stored on the record, and when it is true the
                        // location is also handed to AddSMPort.
                        sai.m_port = PortCheck(sai.unit_.getLoc());
                        if (sai.m_port)	AddSMPort(sai.unit_.getLoc());		// Save for naval parties
                    }
                }

                // Sighted cities, whatever their owner, go through the same steps, so their masses
                // list them as cities too.
                foreach (SAISighting sai in saiSightings_.Values)
                {
                    if (sai.spot_.entry_.isCity()) {
                    LandMass lm = LocBelongsToLM(sai.spot_.getLoc());
                        if (lm == null)
                        {
                            AddLandLocation(sai.spot_.getLoc());
                            lm = LocBelongsToLM(sai.spot_.getLoc());
                        }
                        sai.m_lm_id = lm.GetId();
                        lm.AddCity(sai.spot_.getLoc());
                        sai.m_port = PortCheck(sai.spot_.getLoc());
                        if (sai.m_port)	AddSMPort(sai.spot_.getLoc());		// Save for naval parties
                    }
                }


            // give explored status to all known landmasses - used in city assigning
            for (int i = 0; i < m_land_masses.Count; i++)
            {
                // This runs only after both scans, so every city just recorded is already on its
                // mass when ExploreUpdate sees it. The second argument is true for land masses and
                // false for the sea masses below.
                LandMass lm = m_land_masses[i];
                ExploreUpdate(lm, true);
            }

            for (int i = 0; i < m_sea_masses.Count; i++)
            {
                LandMass lm = m_sea_masses[i];
                ExploreUpdate(lm, false);
            }
        }

        /// <summary>
        /// Missiles that are already marked processed, or that have no units left, are skipped.
        /// </summary>
        private bool ProcessNeutralCaptures() {
            foreach (List<CaptureMission> mlist in m_neutral_caps.Values) {
                foreach (CaptureMission cm in mlist) {
                    // The while never repeats: the break after marking the mission ends it after
                    // one pass, so it acts as a guarded single run of the six phases.
                    while (!cm.m_processed && cm.NumUnits() > 0) {
                        // Any phase that returns false aborts the whole method with false. The
                        // mission keeps m_processed unset, so a later call starts it again from
                        // the first phase.
                        if (!ExecuteAttackerPhase(cm)) return false;
                        if (!ExecuteStageTransports(cm)) return false;
                        if (!ExecuteMoveStagedUnits(cm)) return false;
                        if (!ExecuteLoadTransports(cm)) return false;
                        if (!ExecuteLandingAssault(cm)) return false;
                        if (!ExecuteAttackerPhase(cm)) return false;
                        cm.m_processed = true;
                        break;
                    }
                }
            }
            // Reaching here means every mission that still had units has gone through all its
            // phases.
            return true;
        }
 

        /// <summary>
        /// Returns true at once while any city is held. Otherwise every unit of a city-retake type
        /// is given a target, and its orders are executed until its moves run out or a result ends
        /// it. False comes back only for an unknown destination.
        /// </summary>
        private bool ProcessNoCites() {
            if (m_cities.Count > 0) return true;
            //
            // No cities left: send the city retake units to the
            // nearest city that is not ours.
            //
            List<string> retakeTypes = this.GetUnitTypes(SAIAType.SAI_UT_CITY_RETAKE);
            // Every unit in units_ is expected to have an SAI record here, because the lookup
            // result is dereferenced directly.
            foreach (CUnit u in units_) {
                SAIUnit sai = this.SAIGetAnyUnitById(u.gid_);
                if (TypeIsIn(sai.unit_.utype_, retakeTypes)) {
                    LandMass lm = LocBelongsToLM(sai.unit_.getLoc());
                    if (lm != null) {		// On Land Mass
                        // On a land mass with no known cities, the unit explores while the mass is
                        // unexplored, and is skipped with no order on an explored one. The explore
                        // order is only set here; the loop at the end runs it.
                        if (lm.m_cities.Count == 0) {
                            if (!lm.IsExplored())
                                SetExplore(sai.unit_.gid_, false);
                            else
                                continue;
                        } else {
                            int dist = int.MaxValue;
                            CLoc dloc = null;
                            foreach (string loc in lm.m_cities.Keys) {
                                CLoc cLoc = CLoc.fromKey(loc);
                                CUnit city = getHostAtLoc(cLoc, "L", 0);
                                // If we see the city and own it - remove it and go on
                                if (city == null) continue;
                                if (city.owner_ == position_) continue;
                                int range = mapUtil_.getLocRange(cLoc, sai.unit_.getLoc());
                                // An adjacent city (range 1) is taken without a path check. Any
                                // other city must be nearer than the best so far, and only then is
                                // GetUnitPath tried. Example: with the best at 4, a city at 6 is
                                // passed over with no path search, while one at 3 is taken only if
                                // a path exists.
                                if (range == 1 || (range < dist && GetUnitPath(sai, cLoc))) {
                                    dist = range;
                                    dloc = cLoc;
                                }
                            }
                            // No reachable foreign city was found, so the same explore-or-skip
                            // rule applies as for a mass without cities.
                            if (dloc == null) {
                                if (!lm.IsExplored())
                                    SetExplore(sai.unit_.gid_, false);
                                else
                                    continue;
                            } else {
                                GiveMoveToOrders(sai, dloc, false, "Process No cites - 1");
                            }
                        }
                    } else {
                        // Not on a land mass, so the unit is taken to be at sea. The sea mass
                        // found here is used directly.
                        LandMass sm = LocBelongsToSM(sai.unit_.getLoc());
                        if (sm.m_cities.Count == 0) {
                            continue;
                        } else {
                            // Pick Closest City By Range
                            int dist = int.MaxValue;
                            CLoc dloc = null;
                            // Unlike the land case, any visible city counts here, whatever its
                            // owner, and no path check is made.
                            foreach (string loc in sm.m_cities.Keys) {
                                CLoc cLoc = CLoc.fromKey(loc);
                                CUnit city = getHostAtLoc(cLoc, "L", 0);
                                if (city == null) continue;
                                int range = mapUtil_.getLocRange(cLoc, sai.unit_.getLoc());
                                if (range < dist) {
                                    dist = range;
                                    dloc = cLoc;
                                }
                            }
                            if (dloc == null) continue;		// Shouldn't happen
                            // A unit riding in a host that is more than one square from the city
                            // hands the move to its host. From here on sai is the host, so the
                            // host is the unit ordered and executed by the loop below.
                            if (sai.unit_.host_ != 0 && dist > 1) {
                                sai = SAIGetAnyUnitById(sai.unit_.host_);
                                bool offMap = false;
                                // Launch from closest square the ship could travel to
                                // then move to the city from there.  If to far away - don't launch
                                int mdist = int.MaxValue;
                                CLoc hloc = null;
                                // Checks the eight squares around the city and keeps the nearest
                                // one the host has a path to. Example: if neighbours at ranges 5
                                // and 3 are both reachable, the host heads for the one at 3.
                                for (int i = 0; i < 8; i++) {
                                    CLoc aLoc = mapUtil_.getLocationFromAdjustment(dloc, CMapUtil.XDir(i), CMapUtil.YDir(i));
                                    // One neighbour lying off the map cancels the attempt for this
                                    // unit, even when other neighbours are reachable.
                                    if (aLoc == null) {
                                        offMap = true;
                                        break;
                                    }
                                    int range = mapUtil_.getLocRange(sai.unit_.getLoc(), aLoc);
                                    if (GetUnitPath(sai, aLoc)) {
                                        if (range < mdist) {
                                            mdist = range;
                                            hloc = aLoc;
                                        }
                                    }
                                }
                                if (offMap || hloc == null) continue;
                                GiveMoveToOrders(sai, hloc, false, "Process No cites - 2");
                            }
                            else {
                                // A unit with no host, or one already within one square, moves
                                // straight at the city.
                                GiveMoveToOrders(sai, dloc, false, "Process No cites - 3");
                            }
                        }
                    }
                    // Sighting codes, a move remainder and "PRE" keep the execution going while
                    // moves remain. An unknown destination ends the whole method with false, and
                    // any other code ends this unit's turn.
                    bool done = false;
                    while (!done && sai.unit_.rmvs_ > 0) {
                        string cc = executeUnitOrder(sai.unit_.gid_);
                        switch (cc) {
                            case "ED": case "MOR": case "EN": case "ECN": case "NN": case "NCN": case "PRE":
                                break;
                            case "UD": case "UDA":
                                return false;
                            default:
                                done = true;
                                break;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Landed satellites are launched first. Explorers explore until m_blank_count reaches zero
        /// and then become watchers; each watcher takes an unclaimed sighting to move over. False
        /// ends the pass early after a sighting, an unknown destination, a raised m_process_flip or
        /// a change in the satellite count.
        /// </summary>
        private bool ProcessSatellites() {
            m_process_flip = false;
            // Targets already held by watching satellites are claimed up front, so the picks below
            // skip spots another watcher is heading for.
            Dictionary<string, bool>  claimedTargets = new Dictionary<string, bool>();
            foreach (SAIUnit sunit in m_satellites.Values) {
                if (sunit.m_mission_type == SAIMTypes.SAI_SATELLITE_WATCH && sunit.t_loc != null) claimedTargets.Add(sunit.t_loc.getKey(), true);
            }
            // The starting count lets a satellite lost while its orders run be noticed. The
            // foreach over m_satellites.Values cannot continue after the dictionary changes, so
            // the method returns false instead.
            int original = m_satellites.Count;
            foreach (SAIUnit sat in m_satellites.Values) {
                string cc = "SS";
                // A satellite still landed after the launch attempt does nothing else this pass.
                if (sat.unit_.landed_) {
                    cc = SetLaunch(sat.unit_.gid_, true);
                    if (cc == "UD" || cc == "UDA") return false;
                }
 
                if (!sat.unit_.landed_ && sat.unit_.rmvs_ > 0) {
                    if (sat.m_mission_type == SAIMTypes.SAI_SATELLITE_EXPLORE) {
                        // With more than one blank left, an explorer that holds an order is
                        // switched to exploring without executing it here; the loop below runs it.
                        if (m_blank_count > 1  && !NoOrders(sat))  {
                            cc = SetExplore(sat.unit_.gid_, false);
                            if (cc == "UD" || cc == "UDA") return false;
                            // m_process_flip is raised during the call. It is cleared before
                            // returning false, so the next pass starts with it lowered.
                            if (m_process_flip) {
                                m_process_flip = false;
                                return false;
                            }
                        }
                        // Once m_blank_count is zero, the explorer becomes a watcher with no
                        // target. The watch branch, checked right after, picks a target for it in
                        // the same pass.
                        if (m_blank_count == 0) {
                            sat.m_mission_type = SAIMTypes.SAI_SATELLITE_WATCH;
                            sat.t_loc = null;
                        }
                        else {
                            while (sat.unit_.rmvs_ > 0 && !NoOrders(sat)) {
                                cc = ExecuteUnitOrders(sat);
                                if (SightingCode(cc)) {
                                    // After a sighting, EngageReactions is called until it returns
                                    // true, and then the pass ends.
                                    while (!EngageReactions(sat.unit_.gid_)) { }
                                    return false;
                                }
                                switch (cc) {
                                    case "UD": case "UDA":
                                        return false;
                                    default:
                                        if (m_process_flip) {
                                            m_process_flip = false;
                                            return false;
                                        }
                                        break;
                                }
                            }
                        }

                    }
                    if (sat.m_mission_type == SAIMTypes.SAI_SATELLITE_WATCH) {
                        // A new target is chosen when the watcher has none or has arrived.
                        // Arriving releases its claim, so others may pick that spot later.
                        if (sat.t_loc == null || sat.unit_.getLoc().areEqual(sat.t_loc)) {
                            if (sat.t_loc != null && sat.unit_.getLoc().areEqual(sat.t_loc)) {
                                if (claimedTargets.ContainsKey(sat.t_loc.getKey())) claimedTargets.Remove(sat.t_loc.getKey());
                                sat.t_loc = null;
                            }
                            CLoc pick = null;
                            CLoc citypick = null;
                            CLoc incasepick = null;
                            int bestvalue = int.MaxValue;
                            int cityvalue = int.MaxValue;
                            int incasevalue = int.MaxValue;
                            // Only non-orbital sightings that no watcher has claimed are
                            // considered. Each goes into one of three nearest-first buckets: owner
                            // -1, cities, and everything else. The owner test comes first, so a
                            // city with owner -1 lands in the first bucket.
                            foreach (CUnit citem in spots_) {
                                if (citem.level_ != "O" && !claimedTargets.ContainsKey(citem.getLoc().getKey())) {
                                    int value = mapUtil_.getLocRange(citem.getLoc(), sat.unit_.getLoc());
                                    if (citem.owner_ == -1 && value < incasevalue) {
                                                    incasevalue = value;
                                                    incasepick = citem.getLoc().copy();
                                    }
                                    else if (citem.entry_.isCity() && value < cityvalue) {
                                        cityvalue = value;
                                        citypick = citem.getLoc().copy();
                                    }
                                    else if (value < bestvalue) {
                                        bestvalue = value;
                                        pick = citem.getLoc().copy();
                                    }
                                }
                            }
                            // The buckets are tried in a fixed order, whatever the distances:
                            // other units, then cities, then owner -1. Example: a unit 9 squares
                            // away beats a city 2 squares away.
                            if (pick != null) {
                                sat.t_loc = pick;
                                claimedTargets.Add(sat.t_loc.getKey(), true);
                                GiveMoveToOrders(sat, pick, false, "ProcessSatellites - 1");
                            }
                            else if (citypick != null) {
                                sat.t_loc = citypick;
                                claimedTargets.Add(sat.t_loc.getKey(), true);
                                GiveMoveToOrders(sat, citypick, false, "ProcessSatellites - 2");
                            }
                            else if (incasepick != null) {
                                sat.t_loc = incasepick;
                                claimedTargets.Add(sat.t_loc.getKey(), true);
                                GiveMoveToOrders(sat, incasepick, false, "ProcessSatellites - 3");
                            }
                            else {
                                // With nothing left to watch, the satellite gets no order, and the
                                // count check still runs before moving on.
                                if (original != m_satellites.Count) return false;
                                continue;
                            }
                        }
                        // A watcher executes a single order step here, not a loop until its moves
                        // run out.
                        cc = ExecuteUnitOrders(sat);
                        if (SightingCode(cc)) {
                            while (!EngageReactions(sat.unit_.gid_)) { }
                            return false;
                        }
                        switch (cc) {
                            case "UD": case "UDA":
                                return false;
                            default:
                                if (m_process_flip) {
                                    m_process_flip = false;
                                    return false;
                                }
                                break;
                        }
                    }
                }
                if (original != m_satellites.Count) return false;
            }
            return true;
        }
        /// <summary>
        /// Handles missiles, then nukes. Each kind is split into orbital and air units. Targets go
        /// first to units that already hold a seen one, then to the best free target in reach;
        /// units left without one take a ready unit's target. Orbital units then step once each,
        /// and air units are launched at targets still free. False means a sighting or an unknown
        /// destination ended the pass.
        /// </summary>
        private bool ProcessMissiles() {
            if (m_missiles.Count > 0) {
                // Every orbital-level sighting is a missile target, and this dictionary also
                // serves as the set of targets still unclaimed.
                Dictionary<string, bool> d_orbital = new Dictionary<string, bool>();
                List <SAIUnit> l_orbitsource = new List<SAIUnit>();
                List<SAIUnit> l_airsource = new List<SAIUnit>();
                List<SAIUnit> l_noorbit = new List<SAIUnit>();		// Orbital missiles without a current target
                List<SAIUnit> l_target = new List<SAIUnit>();			// Missiles still needing a target
                List<SAIUnit> l_ready = new List<SAIUnit>();			// Ready for use
                foreach (CUnit c in spots_) {
                    if (c.level_ == "O") d_orbital.Add(c.getLoc().getKey(), true);
                }
                // Prepare missiles for target acquisition and launch
                foreach (SAIUnit m in m_missiles.Values) {
                    if (m.unit_.level_ == "O") l_orbitsource.Add(m);
                    else l_airsource.Add(m);
                }
                while (l_orbitsource.Count > 0) {
                    SAIUnit m = l_orbitsource[0];
                    l_orbitsource.RemoveAt(0);
                    // A missile whose target is still seen keeps it, and removing the key claims
                    // it so no later missile picks the same one.
                    if (m.t_loc != null && d_orbital.ContainsKey(m.t_loc.getKey())) {
                        l_ready.Add(m);
                        d_orbital.Remove(m.t_loc.getKey());
                    }
                    else l_noorbit.Add(m);			// Targets not orbital, or no longer seen.
                }
                while (l_noorbit.Count > 0) {
                    SAIUnit m = l_noorbit[0];
                    l_noorbit.RemoveAt(0);
                    // Reach is rmvs_ + rmvr_ * mvs() + 1, and the test below is strict. Example:
                    // rmvs_ 2, rmvr_ 1 and mvs() 4 give rad 7, so ranges up to 6 qualify. Each hit
                    // lowers rad, so the nearest free target wins.
                    int rad = m.unit_.rmvs_ + (m.unit_.rmvr_ * m.unit_.entry_.mvs()) + 1;
                    CLoc pick = null;
                    foreach (string loc in d_orbital.Keys) {
                        CLoc cloc = CLoc.fromKey(loc);
                        int value = mapUtil_.getLocRange(cloc, m.unit_.getLoc());
                        if (value < rad) {
                            rad = value;
                            pick = cloc;
                        }
                    }
                    if (pick != null) {
                        m.t_loc = pick;
                        d_orbital.Remove(m.t_loc.getKey());
                        l_ready.Add(m);
                    }
                    else {
                        l_target.Add(m);
                    }
                }
                // Missiles with nothing free in reach take the target of the nearest ready missile
                // in reach. Every one of them joins the ready list, keeping whatever t_loc it had
                // when no ready target is in reach.
                while (l_target.Count > 0) {
                    SAIUnit m = l_target[0];
                    l_target.RemoveAt(0);
                    int rad = m.unit_.rmvs_ + (m.unit_.rmvr_ * m.unit_.entry_.mvs()) + 1;
                    CLoc pick = null;
                    for (int i = 0; i < l_ready.Count; i++) {
                        SAIUnit r = l_ready[i];
                        int value = mapUtil_.getLocRange(m.unit_.getLoc(), r.t_loc);
                        if (value < rad) {
                            rad = value;
                            pick = r.t_loc;
                        }
                    }
                    if (pick != null) m.t_loc = pick;
                    l_ready.Add(m);
                }
                // A missile answering "LIF" goes back to the end of the queue. The loop stops once
                // requeues exceed twice the starting queue length. Example: 3 ready missiles allow
                // 6 requeues, and the 7th ends the loop even if missiles remain.
                int maxRequeues = l_ready.Count * 2;
                int requeues = 0;
                while (l_ready.Count > 0) {
                    SAIUnit m = l_ready[0];
                    l_ready.RemoveAt(0);
                    // Missiles still without a target are dropped from this pass.
                    if (m.t_loc == null) {
                        continue;
                    }
                    GiveMoveToOrders(m, m.t_loc, false, "ProcessMissiles - 1");
                    string cc = "SS";
                    // The break at the end makes this a single step: at most one order is executed
                    // per missile per visit, and only if the missile still has moves and is not
                    // yet on its target.
                    while (m.unit_.rmvs_ > 0 && !m.unit_.getLoc().areEqual(m.t_loc)) {
                        cc = ExecuteUnitOrders(m);
                        if (SightingCode(cc)) {
                            while (!EngageReactions(m.unit_.gid_)) { }
                            // Sighting
                            return false;
                        }
                        switch (cc) {
                            case "LIF":
                                ++requeues;
                                l_ready.Add(m);
                                break;
 
                            default:
                                break;
                        }
                        break;
                    }
                    if (requeues > maxRequeues) {
                        break;
                    }
                }
                // Orbital targets still unclaimed are handed to air missiles. For each target, the
                // nearest unused air missile whose range mvr() * mvs() covers it is launched at
                // once.
                if  ( d_orbital.Count > 0 && l_airsource.Count > 0) {	// Launch any Air based missiles at (arbitrary) Orbital missiles
                    Dictionary<string, bool> d_use = new Dictionary<string, bool>();
                    foreach (string loc in d_orbital.Keys) {
                        CLoc l = CLoc.fromKey(loc);
                        SAIUnit pick = null;
                        int bestRange = int.MaxValue;
                        int v = 0;
                        while (v < l_airsource.Count) {
                            SAIUnit m = l_airsource[v];
                            if (!d_use.ContainsKey(m.unit_.getLoc().getKey())) {	// Skip those that have a target
                                int rad = (m.unit_.entry_.mvr() * m.unit_.entry_.mvs()); 
                                int range = mapUtil_.getLocRange(l, m.unit_.getLoc());
                                if (range <= rad && range < bestRange) {
                                    bestRange = range;
                                    pick = m;
                                }
                            }
                            v++;
                        }
                        if (pick != null) {
                            pick.t_loc = l;
                            string cc = SetLaunch(pick.unit_.gid_,true);
                            if (cc == "UD" || cc == "UDA") return false;
                            // Use is marked by the missile's square, not by the missile. Once one
                            // launches, every other air missile on that square is skipped for the
                            // remaining targets.
                            d_use.Add(pick.unit_.getLoc().getKey(),true);
                        }
                    }
                }
            }
            // NUKES
            if (m_nukes.Count > 0) {
                Dictionary<string, bool> d_targets = new Dictionary<string, bool>();
                List<SAIUnit> l_orbitsource = new List<SAIUnit>(); // Orbital Nukes
                List<SAIUnit> l_airsource = new List<SAIUnit>();     // Air Nukes
                List<SAIUnit> l_noorbit = new List<SAIUnit>();       // Orbital Nukes without a current target
                List<SAIUnit> l_target = new List<SAIUnit>();          // Nukes still needing a target
                List<SAIUnit> l_ready = new List<SAIUnit>();           // Ready for use
                // Prepare Nukes for target acquisition and launch
                foreach (CUnit c in spots_) {
                    // Nuke targets are sighted cities whose owner_ is not -1.
                    if (c.entry_.isCity() && c.owner_ != -1) d_targets.Add(c.getLoc().getKey(), true);
                }
                foreach (SAIUnit m in m_nukes.Values) {
                    if (m.unit_.level_ == "O") l_orbitsource.Add(m);
                    else l_airsource.Add(m);
                }
                while (l_orbitsource.Count > 0) {
                    SAIUnit m = l_orbitsource[0];
                    l_orbitsource.RemoveAt(0);
                    // An orbital nuke without a target is skipped for this pass; only those
                    // holding a target are matched below.
                    if (m.t_loc == null) continue;
                    if (d_targets.ContainsKey(m.t_loc.getKey())) {
                        l_ready.Add(m);
                        d_targets.Remove(m.t_loc.getKey());
                    }
                    else l_noorbit.Add(m);          // Target no longer seen.
                }
                while (l_noorbit.Count > 0) {
                    SAIUnit m = l_noorbit[0];
                    l_noorbit.RemoveAt(0);
                    int rad = m.unit_.rmvs_ + (m.unit_.rmvr_ * m.unit_.entry_.mvs()) + 1;
                    // In reentry, the reach shrinks to the moves left this turn.
                    if (m.unit_.inReentry_) rad = m.unit_.rmvs_;
                    int lastrange = 0;
                    CLoc pick = null;
                    foreach (string loc in d_targets.Keys) {
                        CLoc cloc = CLoc.fromKey(loc);
                        int value = mapUtil_.getLocRange(cloc, m.unit_.getLoc());
                        // With rad fixed and lastrange rising, this keeps the farthest target
                        // still inside reach, whatever order the keys come in. A target at range 0
                        // is never chosen. Example: rad 7 with targets at 2, 6 and 8 picks the one
                        // at 6.
                        if (value < rad && value > lastrange) {
                                                        lastrange = value;
                                                        pick = cloc;
                        }
                    }
                    if (pick != null) {
                        m.t_loc = pick;
                        d_targets.Remove(m.t_loc.getKey());
                        l_ready.Add(m);
                    }
                    else {
                        l_target.Add(m);
                    }
                }
                while (l_target.Count > 0) {
                    SAIUnit m = l_target[0];
                    l_target.RemoveAt(0);
                    int rad = m.unit_.rmvs_ + (m.unit_.rmvr_ * m.unit_.entry_.mvs()) + 1;
                    // The same farthest-in-reach rule is applied to the targets of ready nukes, so
                    // several nukes may end up on one city.
                    if (m.unit_.inReentry_) rad = m.unit_.rmvs_;
                    CLoc pick = null;
                    int lastrange= 0;
                    for (int i = 0; i < l_ready.Count; i++) {
                        SAIUnit r = l_ready[i];
                        int value = mapUtil_.getLocRange(m.unit_.getLoc(), r.t_loc);
                        if (value < rad && value > lastrange) {
                            lastrange = value;
                            pick = r.t_loc;
                        }
                    }
                    if (pick != null) m.t_loc = pick;
                    l_ready.Add(m);
                }
                int maxRequeues = l_ready.Count * 2;
                int requeues = 0;
                while (l_ready.Count > 0) {
                    SAIUnit m = l_ready[0];
                    l_ready.RemoveAt(0);
                    CLoc launch = null;
                    CLoc destination;
                    // A nuke in reentry moves toward its target. Otherwise, a target within mvs()
                    // means the nuke stays put: its own square becomes the destination, the step
                    // loop below does not run, and reentry is set afterwards.
                    if (m.unit_.inReentry_) GiveMoveToOrders(m, m.t_loc, false, "ProcessMissiles - 2");
                    else {
                        int dist = mapUtil_.getLocRange(m.t_loc, m.unit_.getLoc());
                        int range = m.unit_.entry_.mvs();
                        if( dist <= range )	launch =  m.unit_.getLoc();	// If within range, then set it up to launch
                        else GiveMoveToOrders(m, m.t_loc, false, "ProcessMissiles - 3");
                    }
                    destination = m.t_loc;
                    if (launch != null) destination = launch;
                    string cc = "SS";
                    while (m.unit_.rmvs_ > 0 &&  !m.unit_.getLoc().areEqual(destination)) {
                        cc = ExecuteUnitOrders(m);
                        if (SightingCode(cc)) {
                            while (!EngageReactions(m.unit_.gid_)) { }
                            // Sighting
                            return false;
                        }
                        switch (cc) {
                            case "LIF":
                                ++requeues;
                                l_ready.Add(m);
                                break;

                            default:
                                break;
                        }
                        break;
                    }
                    if (requeues > maxRequeues) {
                        break;
                    }
                    cc = "SS";
                    if (launch != null) {
                        cc = SetReentry(m.unit_.gid_, true);
                    }
                    // Detonation is ordered only when the nuke stands on its target and the
                    // reentry call did not report an unknown destination.
                    if ((cc != "UD" && cc != "UDA") && m.unit_.getLoc().areEqual(m.t_loc)) {
                                        cc = SetDetonation (m.unit_.gid_, true);
                    }
                }
                // Mop up possible unuse missiles.
                if (d_targets.Count > 0 && l_airsource.Count > 0) {	// Launch air based nukes at remaining cities
                    Dictionary<string, bool> d_use = new Dictionary<string, bool>();
                    foreach (string loc in d_targets.Keys) {
                        CLoc l = CLoc.fromKey(loc);
                        SAIUnit pick = null;
                        int bestRange = int.MaxValue;
                        int v = 0;
                        while (v < l_airsource.Count) {
                            SAIUnit m = l_airsource[v];
                            if (!d_use.ContainsKey(m.unit_.getLoc().getKey())) {
                                // Air nukes reach one leg further than air missiles: mvr() * mvs()
                                // + mvs(). Example: mvr() 2 and mvs() 5 give 15.
                                int rad = (m.unit_.entry_.mvr() * m.unit_.entry_.mvs()) + m.unit_.entry_.mvs();
                                int range = mapUtil_.getLocRange(l, m.unit_.getLoc());
                                if (range <= rad && range < bestRange) {
                                    bestRange = range;
                                    pick = m;
                                }
                            }
                            v++;
                        }
                        if (pick != null) {
                            pick.t_loc = l;
                            string cc = SetLaunch(pick.unit_.gid_, true);
                            if (cc == "UD" || cc == "UDA") return false;
                            d_use.Add(pick.unit_.getLoc().getKey(), true);
                        }
                    }
                }
            }
            return true;
        }

        //
        // **** Orders
        //

 
        private bool SightingCode(string cc) {
            // These five sighting codes are the ones that make the Process methods run
            // EngageReactions and stop. "PRE" and "MOR" are not among them.
            switch (cc) {
                case "ED": case "ECN": case "EN": case "NCN": case "NN":
                    return true;
                default:
                    return false;
            }
        }

        //
        // Sets a unit order; when ex is set the order is also
        // executed right away.
        //

        private string OrderDo(uint uid, COrder order, bool ex, string func) {
            // With ex, the order is set and executed at once, and the execution's code is
            // returned; without it, the order is only set.
            if (ex) return setAndExecuteUnitOrder(uid, order);
            else return setUnitOrder(uid, order);
        }

        //
        // Order Units - single units only
        //

        private string SetExplore(uint uid, bool ex) {
            // Without ex, the loop is skipped and the set result is returned. With ex, failures,
            // combat, unknown destinations, a move remainder and missile lifetime are returned as
            // they are, and a route override or neutral enemy counts as "SS". Any other code,
            // success included, sets and executes explore again.
            string stat = OrderDo(uid, new COrder("EX"), ex, null);
            while (ex) {
                switch (stat) {
                    case "FA": case "NP": case "PRE":
                    case "CBT": case "UD": case "UDA":
                    case "MOR": case "LIF":
                        return stat;
                    case "ROP": case "NEP": case "ROPED":
                        return "SS";
                    case "RDLED":
                    case "ED":		// Run into the enemy
                    case "EN":
                    case "ECN":		// Ditto
                    case "NN":
                    case "NCN":
                    case "SS":
                    case "RDL":
                        break;
                }
                stat = OrderDo(uid, new COrder("EX"), true, "SetExplore");
            }
            return stat;
        }

        // Give a move to order towards a location, one path step at a time.

        private string GiveMoveToOrders(SAIUnit u, CLoc loc, bool ex, string func) {
            // Old orders are cleared first, so the new move replaces any order the unit held.
            ClearOrders(u.unit_);
            CLoc move = getNextLocOnPath(u, loc);
            if (move == null) return "FA";	// We should never be here .)
            return OrderDo(u.unit_.gid_, new COrder("MI2", move), ex, func);
        }
        /// <summary>
        /// lv is the unit's waypoint list, ending with the destination it serves. Example: lv [A,
        /// B, D] with dest D returns A and leaves lv unchanged. With lv [X, Y] and dest D, the list
        /// is cleared and becomes [D]; D is then removed and returned, leaving lv empty.
        /// </summary>
        private CLoc getNextLocOnPath(SAIUnit u, CLoc dest) {
            // With no destination, the first waypoint is returned, or null when lv is empty.
            if (dest == null) return u.lv.Count > 0 ? u.lv[0] : null;
            if (u.lv.Count > 0 && !dest.areEqual(u.lv[u.lv.Count - 1])) u.lv.Clear();
            if (u.lv.Count == 0) u.lv.Add(dest);
            // When only the destination is left, it is removed, so the final step is returned with
            // lv emptied.
            if (u.lv.Count > 0 && u.lv[0].areEqual(dest)) u.lv.RemoveAt(0);
            if (u.lv.Count == 0) return dest;
            return u.lv[0];
        }
        /// <summary>
        /// The result code is discarded, so callers cannot tell whether the order was accepted.
        /// </summary>
        private void SetOrders(COrder go, uint uid, bool ex) {
            OrderDo(uid, go, ex, "SetOrders");		// No options, order has everything
                        // already, and we don't care about 
                        // the operation
        }
        private string SendHome(uint uid, bool ex) {	// Send a unit home.
            CUnit u = getObjectById(uid);
            // A unit that cannot be found, or that has no movement, gets "NP" and no order.
            if (u == null || u.entry_.mvs() == 0) return "NP";	// Should NEVER happen!
            return OrderDo(uid, new COrder("HM"), ex, "SendHome");
        }
        private string GiveEscortOrders(uint uid, uint euid, bool ex) {
            return OrderDo(uid, new COrder("ES", euid), ex, "GiveEscort");
        }
        private string SetRangeFire(uint uid, CLoc loc, bool ex) {
            return OrderDo(uid, new COrder("RF", loc), ex, "SetRangeFire");
        }
        private string SetLocationPatrol(uint uid, CLoc loc, bool ex) {
            return OrderDo(uid, new COrder("PL", loc), ex, "SetLocationPatrol");
        }

        // Execute a unit's orders on the server and return the result code.
        // A unit that reached the next step of its path gets the order
        // for the following step.

        private string ExecuteUnitOrders(SAIUnit u) {
            // Only a unit with an "M2" or "MI2" order standing on its first waypoint is handled
            // here. The path is re-read with lv's last waypoint as destination. If the unit stood
            // on that final waypoint, lv empties and "SS" is returned without executing anything;
            // otherwise the returned waypoint is set and executed as an "MI2" order.
            if ((u.unit_.ord_.ordType_ == "M2" || u.unit_.ord_.ordType_ == "MI2") && u.lv.Count > 0 && u.lv[0].areEqual(u.unit_.getLoc())) {
                CLoc move = getNextLocOnPath(u, u.lv[u.lv.Count - 1]);
                if (move == null) return "FA";	// We should never be here .)
                if (u.lv.Count == 0) return "SS";
                return setAndExecuteUnitOrder(u.unit_.gid_, new COrder("MI2", move));
            }
            return executeUnitOrder(u.unit_.gid_);
        }

        private string SetLaunch(uint uid, bool ex) {
            return OrderDo(uid, new COrder("LCH"), ex, "SetLaunch");
        }
        private string SetReentry(uint uid, bool ex) {
            return OrderDo(uid, new COrder("REE"), ex, "SetRentry");
        }
        private string SetDetonation(uint uid, bool ex) {
            return OrderDo(uid, new COrder("DET"), ex, "SetDetonation");
        }

        /////////////////////////////////////////
        //		CHECK						   //
        /////////////////////////////////////////

        private bool NoOrders(CUnit unit) {
            return unit.ord_.ordType_ == "NO";
        }
        private bool NoOrders(SAIUnit sai) {
            return NoOrders(sai.unit_);
        }

        //
        // Local processing functions:
        //

        private void SetMorphUnit(SAIUnit sai, bool ma, bool ex) {
            // ma selects the morph-A type and otherwise morph-B; ex decides whether the morph
            // order is also executed.
            string utype = ma?sai.unit_.entry_.morphAType():sai.unit_.entry_.morphBType();
            SetOrders(new COrder("MO", utype), sai.unit_.gid_, ex);
        }
        private void GiveDropAndMoveToOrders(uint uid, CLoc loc,bool ex) {
            // The drop is executed at once whatever ex says. The move follows only when the drop
            // returned "SS", and ex governs only that move.
            string cc = OrderDo(uid, new COrder("DU"), true, "GiveDropAndMoveToOrders I");
            if (cc == "SS") GiveMoveToOrders(SAIGetAnyUnitById(uid), loc, ex, "GiveDropAndMoveToOrders - SS");
        }

        //
        // Construction at the target park.
        //

        private void SetConstruction(SAIUnit eng, SAIAType u_type, CLoc loc) {
            string ct = null;
            // Only these four build types map to a construction code; any other type returns
            // without giving an order.
            switch (u_type) {
                case SAIAType.SAI_UT_RES_FAC:
                    ct = "OF"; break;
                case SAIAType.SAI_UT_PORTS:
                    ct = "PT"; break;
                case SAIAType.SAI_UT_FORT:
                    ct = "FT"; break;
                case SAIAType.SAI_UT_BASE:
                    ct = "AB"; break;
                default:
                    return;
            }
            // Away from the site, the code is kept in construct_ and only a move is ordered. At
            // the site, the construction order is set but not executed.
            if (!eng.unit_.getLoc().areEqual(loc)) {		// Move to building site
                eng.construct_ = ct;
                GiveMoveToOrders(eng, loc, false, "SetConstruction");
            }
            else SetOrders(new COrder("CS", ct), eng.unit_.gid_, false);
        }

        private void SetBuildRoad(SAIUnit eng, CLoc loc , bool build) {
            // Works like SetConstruction, but nothing is stored on the unit while it travels, and
            // build is passed through in the road order.
            if (!eng.unit_.getLoc().areEqual(loc)) {		// Move to building site
                GiveMoveToOrders(eng, loc, false, "SetBuildRoad");
            }
            else SetOrders(new COrder("CS", "RD",build), eng.unit_.gid_, false);
        }
    }
}
