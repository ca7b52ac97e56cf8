/*
 * Manages which cities and producers build what, and how this player's units react to enemy
 * sightings. m_prod_map maps each producer id to a ProductionAssignment whose mission_ says how
 * strongly it is claimed. PM_ReqProduction and PM_SetProduction claim a producer at a priority,
 * PM_Produced releases the claim when a unit comes out, and ProcessProduction fills spare
 * capacity, halts some types and disbands idle units. ROECheck rebuilds every unit's reactions
 * from recent sightings, and EngageReactions carries them out. EngageReactions and ProcessRegicide
 * return false when a move turns up a sighting, a unit dies or the reactor set changes.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.ai.standard.common;
using com.zennedex.empire.ai.standard.defs;
using com.zennedex.empire.ai.standard.mass;
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.common.game.def;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.common.game.unit;

namespace com.zennedex.empire.ai.standard {
    public partial class StandardAIPlayer : AIPlayerData {
        /// <summary>
        /// If the engineer is not yet on loc it is only sent there, and the lay flag is ignored on
        /// that call. It must be called again after arrival to issue the "CS"/"MN" order carrying
        /// lay.
        /// </summary>
        private void SetLayMine(SAIUnit eng, CLoc loc, bool lay) {
            if (!eng.unit_.getLoc().areEqual(loc)) {
                GiveMoveToOrders(eng, loc, false, "SetLayMine");
            }
            else SetOrders(new COrder("CS", "MN", lay), eng.unit_.gid_, false);
        }
        private void DisbandUnit(SAIUnit sai) {
            disbandUnit(sai.unit_.gid_);
        }
        /// <summary>
        /// Only reports of kind "PC" are handled, and a null list does nothing. A city or producer
        /// parent has its assignment released through PM_Produced. For any other parent,
        /// CM_Constructed is told about the parent/child pair and the new child's orders are
        /// cleared if the child can be found.
        /// </summary>
        public void processProduction(List<CProductionReportData> parentData) {
            if (parentData == null) return;
            foreach (var ppd in parentData) {
                if (ppd.rtype_ != "PC") continue;
                var parent = getObjectById(ppd.pkey_);
                if (parent.entry_.isCity() || parent.entry_.isProducer()) PM_Produced(
                    new UnitIdFamily(ppd.pkey_, ppd.ckey_));
                else {
                    CM_Constructed(new UnitIdFamily(ppd.pkey_, ppd.ckey_));
                    var u = getObjectById(ppd.ckey_);
                    if (u != null) ClearOrders(u);
                }
            }
        }
        /// <summary>
        /// A claimed producer is normally released back to SAI_NONE once it has produced. The
        /// exception is a yellow claim once post_early_start is set: it stays claimed, so the
        /// producer keeps building for that request. An unclaimed producer instead has its orders
        /// cleared. Either way the assignment is stored back under its producer id.
        /// </summary>
        private void PM_Produced(UnitIdFamily uif) {
            var pa = m_prod_map[uif.parent];
            if (pa.mission_ != SAIMTypes.SAI_NONE) {
                if (!post_early_start || pa.mission_ != SAIMTypes.SAI_YELLOW_PRIORITY) pa.mission_ = SAIMTypes.SAI_NONE;
            }
            else {
                ClearOrders(getObjectById(pa.puid_));
                pa.mission_ = SAIMTypes.SAI_NONE;
            }
            m_prod_map[pa.puid_] = pa;
        }
        /// <summary>
        /// Counts producers claimed at exactly priority mt that are currently building type. An
        /// LMid of -1 counts them anywhere; otherwise only those on land mass LMid (is_land) or sea
        /// mass LMid count.
        /// </summary>
        private int PM_GetProductionCount(string type, bool is_land, int LMid, SAIMTypes mt) {
            var count = 0;
            // Iterates a copy of the assignments rather than the live map values.
            var plist = new List<ProductionAssignment>(m_prod_map.Values);
            foreach (var pa in plist) {
                if (mt == pa.mission_) {
                    var sai = SAIGetAnyUnitById(pa.puid_);
                    LandMass lm = null;
                    if (LMid != -1) {
                        if (is_land) lm = GetLandMass(LMid); else lm = GetSeaMass(LMid);
                    }
                    if (LMid == -1 || (lm != null && lm.HasLand(sai.unit_.getLoc()))) {
                        if (sai.unit_.entry_.isCity() || sai.unit_.entry_.isProducer()) {
                            var pu = (CProducerUnit)sai.unit_;
                            if (pu.producing_ == type) count++;
                        }
                    }
                }
            }
            return count;
        }
        /// <summary>
        /// Picks one producer for type at priority mt. It returns SAI_REQ_SURE_THING when one is
        /// claimed, and SAI_REQ_MAKE_NO_MORE for "CNUT", an unknown type, or when no assignment at
        /// all can be taken at mt. It returns SAI_REQ_NONE_AVAIL when some could be taken but none
        /// qualified.
        /// </summary>
        private int PM_ReqProduction(string func, string type, bool is_land, int LMid, bool must_follow, SAIMTypes mt) {
            if (type == "CNUT") {
                return SAIConstants.SAI_REQ_MAKE_NO_MORE;
            }
            var found = false;
            var bestBuildsType = false;
            CProducerUnit best = null;
            var q = query_.unitQuery(type);
            if (q == null) {
                return SAIConstants.SAI_REQ_MAKE_NO_MORE;
            }
            var plist = new List<ProductionAssignment>(m_prod_map.Values);
            foreach (var pa in plist) {
                // Only assignments that mt may take over are looked at. found is set even if the
                // producer later turns out unable to build, and that is what separates NONE_AVAIL
                // from MAKE_NO_MORE.
                if (!PM_MissionPriority(mt, pa.mission_)) continue;
                SAIUnit consider = null;
                found = true;
                var cando = true;
                var sai = SAIGetAnyUnitById(pa.puid_);
                CProducerUnit cpu = null;
                if (sai.unit_.entry_.isCity() || sai.unit_.entry_.isProducer()) {
                    cpu = (CProducerUnit)sai.unit_;
                }
                // Sea types need a producer flagged as a port, and every type must be in the
                // producer's canProduce list.
                if (q.isSea() && !sai.m_port) cando = false;
                if (!sai.unit_.entry_.canProduce(type)) cando = false;
                // A claimed producer with a partly finished build of another type is left alone
                // when IsPreserveProdType agrees. Partly finished means turnsToCompletion_ is
                // below initProduce, for example 4 of 10 turns left. This keeps that work from
                // being switched away.
                if (pa.mission_ != SAIMTypes.SAI_NONE && cpu != null) {
                    if (cpu.producing_ != "CNUT" &&
                        cpu.turnsToCompletion_ < cpu.entry_.initProduce(cpu.producing_) && IsPreserveProdType(cpu.producing_, cpu.turnsToCompletion_) && cpu.producing_ != type) cando = false;
                }
                // With a mass given, only producers standing on that land or sea mass become
                // candidates; producers elsewhere are never considered.
                if (cando && LMid != -1) {
                    LandMass lm = null;
                    if (is_land) lm = GetLandMass(LMid); else lm = GetSeaMass(LMid);
                    if (lm.HasLand(sai.unit_.getLoc())) {
                        consider = sai;
                        cando = false;
                    }
                    else if (must_follow) cando = false;
                }
                else if (cando) {
                    consider = sai;
                }
                if (consider != null) {
                    // Producers already building type win over the rest, and among equals the
                    // higher efficiency_ wins. bestBuildsType is fixed by the first candidate and only ever
                    // turns from false to true.
                    if (best == null) {
                        best = cpu;
                        if (cpu != null && cpu.producing_ == type) bestBuildsType = true;
                    }
                    else {
                        if (bestBuildsType && cpu != null && cpu.producing_ == type) {
                            if (cpu.specialty_ == type) {
                                if (best.efficiency_ < cpu.efficiency_) best = cpu;
                            }
                            else {
                                if (cpu.specialty_ == type || best.efficiency_ < cpu.efficiency_) best = cpu;
                            }
                        }
                        else if (!bestBuildsType && cpu != null) {
                            if (cpu.producing_ == type) {
                                best = cpu;
                                bestBuildsType = true;
                            }
                            else {
                                if (best.efficiency_ < cpu.efficiency_) best = cpu;
                            }
                        }
                    }
                }
            }
            // The winner is claimed at mt and written back. Its production is changed only if it
            // is not already building type, so a producer that was building type keeps its
            // progress.
            if (best != null) {
                var bestAssignment = m_prod_map[best.gid_];
                bestAssignment.mission_ = mt;
                m_prod_map[bestAssignment.puid_] = bestAssignment;
                if (!bestBuildsType) {
                    setProduction(best.gid_, type, 0);
                }
                return SAIConstants.SAI_REQ_SURE_THING;
            }
            if (!found) {
                return SAIConstants.SAI_REQ_MAKE_NO_MORE;
            }
            return SAIConstants.SAI_REQ_NONE_AVAIL;
        }
        /// <summary>
        /// Removing from m_cities inside the foreach is only allowed because the loop breaks at
        /// once. Continuing to enumerate a list after Remove would throw.
        /// </summary>
        private void PM_RemoveCity(SAIUnit acity) {
            foreach (var sai in m_cities) {
                if (acity == sai) {
                    m_cities.Remove(sai);
                    m_prod_map.Remove(acity.unit_.gid_);
                    break;
                }
            }
        }

        /// <summary>
        /// Decides whether requested priority X may take over an assignment currently at Y. An
        /// unclaimed Y or a red X always wins, and a yellow X may take over another yellow claim.
        /// Otherwise X must have a strictly lower value_: equal green claims, for example, never
        /// displace each other.
        /// </summary>
        private bool PM_MissionPriority(SAIMTypes X, SAIMTypes Y) {
            if (Y == SAIMTypes.SAI_NONE || X == SAIMTypes.SAI_RED_PRIORITY) return true;
            if (Y == SAIMTypes.SAI_YELLOW_PRIORITY && X == SAIMTypes.SAI_YELLOW_PRIORITY) return true;
            return X.value_ < Y.value_;
        }
        /// <summary>
        /// Runs in three steps. It sets capital or important-city builds, requests spare units, and
        /// halts listed production types. It then disbands idle units whose type is on the disband
        /// list, and always returns true.
        /// </summary>
        private bool ProcessProduction() {
            var haltTypes = GetUnitTypes(SAIAType.SAI_UT_PROD_HALT);
            var disbandTypes = GetUnitTypes(SAIAType.SAI_UT_UNIT_DISBAND);
            // Unclaimed capitals (when capitalKill_) or important cities (when importantCities_)
            // get their next build at green priority. PortCheck on the city's location is passed
            // to GetNextCapProd or GetNextImpProd. A capital check comes first, so an important
            // capital takes the capital build.
            if (capitalKill_ || importantCities_) {
                var plist1 = new List<ProductionAssignment>(m_prod_map.Values);
                foreach (var pa in plist1) {
                    if (pa.mission_ == SAIMTypes.SAI_NONE) {
                        var sai = SAIGetAnyUnitById(pa.puid_);
                        var cpu = (CProducerUnit)sai.unit_;
                        if (capitalKill_ && cpu.isCapital_) {
                            PM_SetProduction(GetNextCapProd(PortCheck(sai.unit_.getLoc())), sai, SAIMTypes.SAI_GREEN_PRIORITY);
                        }
                        else if (importantCities_ && cpu.isImportant_) {
                            PM_SetProduction(GetNextImpProd(PortCheck(sai.unit_.getLoc())), sai, SAIMTypes.SAI_GREEN_PRIORITY);
                        }
                    }
                }
            }
            // While immune, or while unitsBeforeDrain_ exceeds the extra-production tolerance,
            // spare types are requested anywhere at green priority. Each SURE_THING claims a
            // producer at green, which later green requests can no longer take. The loop ends on
            // the first MAKE_NO_MORE.
            while (iAmImmune_ || unitsBeforeDrain_ > m_pm_extra_prod_tolerance) {
                if (PM_ReqProduction("Process Production", GetNextSpareType(true), true, -1, false, SAIMTypes.SAI_GREEN_PRIORITY) == SAIConstants.SAI_REQ_MAKE_NO_MORE) {
                    break;
                }
            }
            var plist = new List<ProductionAssignment>(m_prod_map.Values);
            foreach (var pa in plist) {
                // Halting is skipped entirely unless immune or unitsBeforeDrain_ is within
                // m_pm_prod_tolerance. Since the condition does not change inside the loop, the
                // break only triggers on the first pass.
                if (!iAmImmune_ && unitsBeforeDrain_ > m_pm_prod_tolerance) {
                    break;
                }
                // Only unclaimed or SAI_EXPLORE_DEPRICATED producers are touched, and building a
                // halt type switches them to "CNUT".
                if (pa.mission_ == SAIMTypes.SAI_NONE || pa.mission_ == SAIMTypes.SAI_EXPLORE_DEPRICATED) {
                    var sai = SAIGetAnyUnitById(pa.puid_);
                    var cpu = (CProducerUnit)sai.unit_;
                    if (cpu.producing_ != "CNUT") {
                        if (TypeIsIn(cpu.producing_, haltTypes)) {
                            setProduction(cpu.gid_, "CNUT", 0);
                            pa.mission_ = SAIMTypes.SAI_NONE;
                        }
                    }
                }
            }
            // Idle means an own unit whose SAI mission type is SAI_NONE.
            var idleUnits = new List<SAIUnit>();
            foreach (var u in units_) {
                var sai = SAIGetAnyUnitById(u.gid_);
                if (sai.m_mission_type == SAIMTypes.SAI_NONE) idleUnits.Add(sai);
            }
            // Disbanding happens only when not immune and unitsBeforeDrain_ is below
            // m_pm_idle_tolerance. Idle units are taken in order, and a unit is disbanded only if
            // it still has no mission, carries no units and its type is on the disband list.
            while (!iAmImmune_ && idleUnits.Count > 0 && unitsBeforeDrain_ < m_pm_idle_tolerance) {
                var udu = idleUnits[0];
                idleUnits.RemoveAt(0);
                if (udu.m_mission_type == SAIMTypes.SAI_NONE && 
                    udu.unit_.cunits_.Count == 0 && 
                    TypeIsIn(udu.unit_.utype_, disbandTypes)) DisbandUnit(udu);
            }
            return true;
        }
        /// <summary>
        /// A bid of "CNUT" leaves both production and the assignment untouched. Otherwise the
        /// producer is claimed at mt, and the build changes only when bid differs from the current
        /// one, so matching work in progress is kept.
        /// </summary>
        private void PM_SetProduction(string bid, SAIUnit producer, SAIMTypes mt) {
            if (bid == "CNUT") return;
            var pu = (CProducerUnit)producer.unit_;
            var type = pu.producing_;
            var pa = m_prod_map[producer.unit_.gid_];
            pa.mission_ = mt;
            m_prod_map[pa.puid_] = pa;
            if (type != bid) {
                setProduction(pu.gid_, bid, 0);
            }
        }
        /// <summary>
        /// A new city is marked as SAI_CITY, added to m_cities and given an unclaimed assignment
        /// keyed by its id. This is what makes it visible to the PM_ methods.
        /// </summary>
        private void PM_AddCity(SAIUnit acity) {
            acity.m_mission_type = SAIMTypes.SAI_CITY;
            m_cities.Add(acity);
            var pa = new ProductionAssignment(acity.unit_.gid_, SAIMTypes.SAI_NONE);
            m_prod_map.Add(pa.puid_, pa);
        }
        /// <summary>
        /// Gives each regicide unit without a target the nearest city on its own land mass that is
        /// still a city, has no regicide unit assigned and can be reached by a path. If cities lie
        /// at ranges 5 and 3 and both are reachable, t_loc ends at the range-3 city. Units earlier
        /// in the iteration claim first, since NoRegiAssigned sees their new t_loc.
        /// </summary>
        private void EvaluateRegicide() {
            foreach (var sai in m_regicide_units.Values) {
                if (sai.t_loc == null) {
                    var lm = LocBelongsToLM(sai.unit_.getLoc());
                    if (lm != null) {
                        var bestRange = Int32.MaxValue;
                        foreach (var key in lm.m_cities.Keys) {
                            var dloc = CLoc.fromKey(key);
                            if (IsACityLoc(dloc) && NoRegiAssigned(dloc)) {
                                if (GetUnitPath(sai, dloc)) {
                                    var range = mapUtil_.getLocRange(dloc, sai.unit_.getLoc());
                                    if (range < bestRange) {
                                        bestRange = range;
                                        sai.t_loc = dloc;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each regicide unit is handled in one of three ways. A unit without a target that is not
        /// carried is sent home. One with a target not yet reached gets move orders. One already on
        /// its target has its orders cleared so it stays put.
        /// </summary>
        private bool ProcessRegicide() {
            foreach (var sai in m_regicide_units.Values) {
                if (sai.t_loc == null && sai.unit_.host_ == 0) {
                    SendHome(sai.unit_.gid_, false);
                }
                else if (sai.t_loc != null && !sai.t_loc.areEqual(sai.unit_.getLoc())) {
                    GiveMoveToOrders(sai, sai.t_loc, false, "ProcessRegicided");
                }
                else if (!NoOrders(sai)) {
                    ClearOrders(sai.unit_);
                }
                // While moves remain and orders exist, the orders are run step by step. A sighting
                // runs EngageReactions until it finishes a full pass, then the whole method
                // returns false. A result of "UD"/"UDA" also returns false, and any other result
                // except "MOR" stops this unit.
                if (sai.unit_.rmvs_ > 0 && !NoOrders(sai)) {
                    while (sai.unit_.rmvs_ > 0) {
                        var result = ExecuteUnitOrders(sai);
                        if (SightingCode(result)) {
                            while (!EngageReactions(sai.unit_.gid_)) {
                            }
                            return false;
                        }
                        if (result == "UD" || result == "UDA") return false;
                        if (result != "MOR") break;
                        // After "MOR" the unit is sent home, and orders are executed again for as
                        // long as the result is a sighting code.
                        result = SendHome(sai.unit_.gid_, true);
                        while (SightingCode(result)) {
                            result = ExecuteUnitOrders(sai);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// True when no regicide unit has loc as its target; units without a target are passed to
        /// areEqual as null.
        /// </summary>
        private bool NoRegiAssigned(CLoc loc) {
            foreach (var sai in m_regicide_units.Values) {
                if (loc.areEqual(sai.t_loc)) return false;
            }
            return true;
        }
        /// <summary>
        /// Starts every reaction pass from scratch. It empties m_reactors and each own unit's
        /// reactions, then rebuilds them from every sighting.
        /// </summary>
        private void ROECheck() {
            m_reactors.Clear();
            reactorsChanged_ = true;
            foreach (var u in units_) {
                var sai = SAIGetAnyUnitById(u.gid_);
                sai.reactions.Clear();
            }
            foreach (var s in spots_) {
                var sais = SAIGetAnySightingById(s.gid_);
                ROEThreatAnalysis(sais);
            }
        }
        /// <summary>
        /// Only sightings that are recent enough, or that are cities, are analysed. With curturn_
        /// 20 and m_threat_age 3, spots from turn 17 onward qualify.
        /// </summary>
        private void ROEThreatAnalysis(SAISighting sais) {
            if (sais == null) return;
            if (sais.spot_.turn_ >= curturn_ - m_threat_age || sais.spot_.entry_.isCity()) {
                // Scans a square of side 2*m_threat_eval_distance+1 around the sighting, for
                // example 25 locations for distance 2. Locations off the map or without hosts are
                // skipped.
                for (var dx = -m_threat_eval_distance; dx <= m_threat_eval_distance; dx++) {
                    for (var dy = -m_threat_eval_distance; dy <= m_threat_eval_distance; dy++) {
                        var loc = mapUtil_.getLocationFromAdjustment(sais.spot_.getLoc(), dx, dy);
                        if (loc == null) continue;
                        var hosts = getHostsAtLoc(loc);
                        if (hosts == null) continue;
                        // The spot's level_ selects which host slots at each location are checked.
                        // "O" checks slot 3, or slots 3, 2 and 1 while in reentry. "L" checks
                        // slots 2, 1 and 0, "U" checks slots 1 and 0, and other levels check none.
                        // Only hosts owned by this player get a reaction.
                        switch (sais.spot_.level_) {
                            case "O":
                                if (sais.spot_.inReentry_) {
                                    CUnit u4 = hosts[3];
                                    if (u4 != null && u4.owner_ == position_) GaugeReaction(SAIGetAnyUnitById(u4.gid_), sais);
                                    u4 = hosts[2];
                                    if (u4 != null && u4.owner_ == position_) GaugeReaction(SAIGetAnyUnitById(u4.gid_), sais);
                                    u4 = hosts[1];
                                    if (u4 != null && u4.owner_ == position_) GaugeReaction(SAIGetAnyUnitById(u4.gid_), sais);
                                } else {
                                    CUnit u4 = hosts[3];
                                    if (u4 != null && u4.owner_ == position_) GaugeReaction(SAIGetAnyUnitById(u4.gid_), sais);
                                }
                                continue;
                            case "L":
                                var u2 = hosts[2];
                                if (u2 != null && u2.owner_ == position_) GaugeReaction(SAIGetAnyUnitById(u2.gid_), sais);
                                u2 = hosts[1];
                                if (u2 != null && u2.owner_ == position_) GaugeReaction(SAIGetAnyUnitById(u2.gid_), sais);
                                u2 = hosts[0];
                                if (u2 != null && u2.owner_ == position_) GaugeReaction(SAIGetAnyUnitById(u2.gid_), sais);
                                continue;
                            case "U":
                                var u3 = hosts[1];
                                if (u3 != null && u3.owner_ == position_) GaugeReaction(SAIGetAnyUnitById(u3.gid_), sais);
                                u3 = hosts[0];
                                if (u3 != null && u3.owner_ == position_) GaugeReaction(SAIGetAnyUnitById(u3.gid_), sais);
                                continue;
                            default:
                                continue;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The unit's ROE action toward the sighting is recorded under the spot id if it is
        /// anything but NONE. The first such reaction adds the unit to m_reactors and marks the
        /// reactor set as changed.
        /// </summary>
        private void GaugeReaction(SAIUnit saiu, SAISighting sais) {
            var roe = GetROEAction(saiu, sais);
            if (roe.action != ROE.NONE) {
                roe.tgt_ref = sais;
                saiu.reactions.Add(sais.spot_.gid_, roe);
                if (!m_reactors.ContainsKey(saiu.unit_.gid_)) {
                    m_reactors.Add(saiu.unit_.gid_, saiu);
                    reactorsChanged_ = true;
                }
            }
            // Every carried unit is gauged against the same sighting, recursing through nested
            // cargo.
            if (saiu.unit_.cunits_.Count > 0) {
                for (int i = 0; i < saiu.unit_.cunits_.Count; i++) {
                    var gid = saiu.unit_.cunits_[i];
                    var sai = SAIGetAnyUnitById(gid);
                    GaugeReaction(sai, sais);
                }
            }
        }
        /// <summary>
        /// Works through each reactor while it has moves left or an unfired ranged attack, still
        /// has reactions, and its last pass chose an action. Only the unit with id uid may pick
        /// SUICIDE, and MAX_UINT_ID disables that. It returns false as soon as a unit dies, a move
        /// causes a sighting, or the reactor set changes. The loop over m_reactors stops there, and
        /// the caller must run it again; true means every reactor was handled.
        /// </summary>
        private bool EngageReactions(UInt32 uid) {
            var subTypes = GetUnitTypes(SAIAType.SAI_UT_SUBS);
            foreach (var saiu in m_reactors.Values) {
                var condition = true;
                var badThings = false;
                while ((saiu.unit_.rmvs_ > 0 || (saiu.unit_.entry_.rfAttackCode() != "N" && !saiu.unit_.fired_)) &&
                       saiu.reactions.Count > 0 && condition && !badThings) {
                    condition = false;
                    var bestGap = Int32.MaxValue;
                    var bestPriority = 0;
                    ROEAction action = null;
                    // Each pass picks one reaction: the nearest attack target, or a SUICIDE with
                    // higher priority than anything chosen so far. If nothing is picked, condition
                    // stays false and the unit's loop ends.
                    foreach (var ra in saiu.reactions.Values) {
                        switch (ra.action) {
                            case ROE.ATTACK_STACK_ATTACK:
                            case ROE.ATTACK_STACK_ATTACK_NO_COVER:
                            case ROE.GOTO_STACK_ATTACK_NO_COVER:
                                var gap = mapUtil_.getLocRange(saiu.unit_.getLoc(), ra.tgt_ref.spot_.getLoc());
                                // Attack reactions go to the nearest target, and at equal distance
                                // the higher priority wins. bestPriority is shared with the SUICIDE
                                // case, so priority is compared across both kinds.
                                if (gap < bestGap || (gap == bestGap && bestPriority < ra.priority)) {
                                    condition = true;
                                    bestGap = gap;
                                    bestPriority = ra.priority;
                                    action = ra;
                                }
                                break;
                            case ROE.SUICIDE:
                                if (uid != MAX_UINT_ID && saiu.unit_.gid_ == uid) {
                                    if (bestPriority < ra.priority) {
                                        condition = true;
                                        bestPriority = ra.priority;
                                        action = ra;
                                    }
                                }
                                break;
                            case ROE.NONE:
                                break;
                            case ROE.HIDE_RADAR:
                                break;
                        }
                    }
                    // reactorsChanged_ is reset just before acting so that a change made during
                    // the action can be detected. The unit's current order is saved and cleared so
                    // the reaction's orders run alone, then restored afterwards.
                    if (condition) {
                        reactorsChanged_ = false;
                        COrder savedOrder = saiu.unit_.ord_;
                        ClearOrders(saiu.unit_);
                        UInt32 foeId = action.tgt_ref.spot_.gid_;
                        switch (action.action) {
                            case ROE.SUICIDE:
                                // The unit moves to the location GetEvadeLoc gives for its
                                // position and the target. On "MOR" its reactions are dropped and
                                // it is sent home.
                                var dst = GetEvadeLoc(saiu, action.tgt_ref.spot_.getLoc());
                                var result = GiveMoveToOrders(saiu, dst, true, "EngageReactions - 1");
                                if (result == "UD" || result == "UDA") return false;
                                SetOrders(savedOrder, saiu.unit_.gid_, false);
                                if (SightingCode(result) || reactorsChanged_) badThings = true;
                                if (result == "MOR") {
                                    saiu.reactions.Clear();
                                    result = SendHome(saiu.unit_.gid_, true);
                                    if (SightingCode(result)) badThings = true;
                                    if (result == "UD" || result == "UDA") return false;
                                }
                                if (badThings) return false;
                                break;
                            case ROE.ATTACK_STACK_ATTACK:
                                // Range fire is tried only with an unfired ranged attack and the
                                // target within rfRange. Only a result of "SS" keeps condition
                                // true, so the unit may go on to another reaction; any other
                                // outcome ends its loop.
                                if (saiu.unit_.entry_.rfAttackCode() != "N" && !saiu.unit_.fired_) {
                                    var rng = mapUtil_.getLocRange(action.tgt_ref.spot_.getLoc(), saiu.unit_.getLoc());
                                    if (rng <= saiu.unit_.entry_.rfRange()) {
                                        if (SetRangeFire(saiu.unit_.gid_, action.tgt_ref.spot_.getLoc(), true) != "SS") condition = false;
                                    }
                                    else condition = false;
                                }
                                else condition = false;
                                SetOrders(savedOrder, saiu.unit_.gid_, false);
                                break;
                            case ROE.ATTACK_STACK_ATTACK_NO_COVER:
                            case ROE.GOTO_STACK_ATTACK_NO_COVER:
                                var noCover = action.action == ROE.ATTACK_STACK_ATTACK_NO_COVER;
                                var gtLoc = action.tgt_ref.spot_.getLoc();
                                var wasCarried = saiu.unit_.host_ != 0;
                                // Moves toward the target's location. For
                                // ATTACK_STACK_ATTACK_NO_COVER a "MOR" result means the orders are
                                // executed again. For GOTO_STACK_ATTACK_NO_COVER, "MOR" drops the
                                // reactions and sends the unit home.
                                var moveResult = GiveMoveToOrders(saiu, gtLoc, true, "EngageReactions - 2");
                                var movedOk = false;
                                while (true) {
                                    if (movedOk) moveResult = ExecuteUnitOrders(saiu);
                                    movedOk = false;
                                    if (moveResult == "UD" || moveResult == "UDA") return false;
                                    // Units of a listed sub type record their current location in
                                    // r_loc and reset ref_count to -1 after each step.
                                    if (TypeIsIn(saiu.unit_.utype_, subTypes)) {
                                        saiu.r_loc = saiu.unit_.getLoc();
                                        saiu.ref_count = -1;
                                    }
                                    if (SightingCode(moveResult) || reactorsChanged_) badThings = true;
                                    if (moveResult == "MOR") {
                                        if (noCover) {
                                            movedOk = true;
                                            continue;
                                        }
                                        saiu.reactions.Clear();
                                        moveResult = SendHome(saiu.unit_.gid_, true);
                                        if (SightingCode(moveResult)) badThings = true;
                                        if (moveResult == "UD" || moveResult == "UDA") return false;
                                    }
                                    break;
                                }
                                SetOrders(savedOrder, saiu.unit_.gid_, false);
                                // A unit that was carried when the reaction began is taken out of
                                // its capture mission.
                                if (wasCarried) EarlyMissionExit(saiu);
                                if (badThings) return false;
                                // A completed move reaction is turned into NONE with no target, so
                                // later passes never pick it again.
                                action.tgt_ref = null;
                                action.action = ROE.NONE;
                                saiu.reactions[foeId] = action;
                                break;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// For a unit on a neutral or enemy capture mission, looks up the missions under its
        /// m_mission_ref_id. It iterates over a copy of that list and removes the unit from the
        /// first mission that contains it. Other mission types are left unchanged.
        /// </summary>
        private void EarlyMissionExit(SAIUnit saiu) {
            if (saiu.m_mission_type == SAIMTypes.SAI_NEUTRAL_CAP_ATT ||
                saiu.m_mission_type == SAIMTypes.SAI_NEUTRAL_CAP_ATT4TR) {
                if (m_neutral_caps.ContainsKey(saiu.m_mission_ref_id)) {
                    var missions = new List<CaptureMission>(m_neutral_caps[saiu.m_mission_ref_id]);
                    foreach (var cm in missions) {
                        if (MissionHasUnit(cm, saiu)) {
                            RemoveUnitFromMission(saiu, cm);
                            return;
                        }
                    }
                }
            }
            else if (saiu.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_ATT ||
                     saiu.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_ATT4TR) {
                if (m_enemy_caps.ContainsKey(saiu.m_mission_ref_id)) {
                    var missions = new List<CaptureMission>(m_enemy_caps[saiu.m_mission_ref_id]);
                    foreach (var cm in missions) {
                        if (MissionHasUnit(cm, saiu)) {
                            RemoveUnitFromMission(saiu, cm);
                            return;
                        }
                    }
                }
            }
        }
    }
}
