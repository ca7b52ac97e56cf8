/*
 * Runs submarine behaviour each turn and manages units that have no mission. ProcessSubs sorts the
 * subs into three groups by configured type lists and moves each one. It relies on
 * AssignSubTarget, CalcSubStalkingLoc, SetSubEvade and the repair helpers, all of which read and
 * write each sub's ref_count, t_loc and r_loc. ActionEvaluation ranks our cities by recent enemy
 * sightings into m_action_dq, which SetTransitUnit later rotates through when ProcessUnassigned
 * sends idle air and sea units out. UM_RequestUnit and UM_FindUnusedUnitOnTR hand free units to
 * missions, and the remaining methods rotate production type lists or return tuning values.
 */
using System.Collections.Generic;
using com.zennedex.empire.ai.standard.common;
using com.zennedex.empire.ai.standard.defs;
using com.zennedex.empire.ai.standard.mass;
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.proc;

namespace com.zennedex.empire.ai.standard
{    
    public partial class StandardAIPlayer : AIPlayerData
    {	        			    		
        /// <summary>
        /// Returns true once every sub has been handled, or at once when m_subs is empty. Returns
        /// false as soon as a surface or submerged sub reports a sighting code; the subs not yet
        /// handled in that group and in the later groups wait for the next call. The group lists
        /// are local, so each call rebuilds them from m_subs. The deep group never returns false.
        /// </summary>
        private bool ProcessSubs()
		{
            if (m_subs.Count == 0)
                return true;

            // Each sub goes into the first list whose types contain its type, checked in the order
            // surface, submerged, deep.
            List<string> surfaceTypes = GetUnitTypes(SAIAType.SAI_UT_SUB_SURFACE);
            List<string> submergedTypes = GetUnitTypes(SAIAType.SAI_UT_SUB_SUBMERGED);
            List<string> deepTypes = GetUnitTypes(SAIAType.SAI_UT_SUB_DEEP);

            List<SAIUnit> surfaceSubs = new List<SAIUnit>();
            List<SAIUnit> submergedSubs = new List<SAIUnit>();
            List<SAIUnit> deepSubs = new List<SAIUnit>();

            // A sub whose type is in none of the three lists falls through the empty else and is
            // not moved by this method.
            foreach (var sub in m_subs.Values) {
                if (TypeIsIn(sub.unit_.utype_, surfaceTypes))
                    surfaceSubs.Add(sub);
                else if (TypeIsIn(sub.unit_.utype_, submergedTypes))
                    submergedSubs.Add(sub);
                else if (TypeIsIn(sub.unit_.utype_, deepTypes))
                    deepSubs.Add(sub);
                else
                {
                }
            }

            // For surface subs, a negative ref_count asks for a withdrawal, and a positive one
            // counts passes to linger at the target. A zero ref_count lets a new target be picked
            // once the sub is at its target.
            while (surfaceSubs.Count > 0)
            {
                SAIUnit sub = surfaceSubs[0];
                surfaceSubs.RemoveAt(0);
                
                // A sub carried by a host that can repair its type is skipped entirely, with no
                // orders and no sighting check.
                if (IsRepairing(sub))
                    continue;

                //check to see if the submarine should withdraw and evade.
                if (sub.ref_count < 0 && !NeedsRepair(sub)) {
                    // The check passes when remaining moves still equal the entry's mvs() value
                    // and the sub is not carried (host_ 0). The evade target is then set, and the
                    // morph call replaces movement, because continue skips ExecuteUnitOrders.
                    if (sub.unit_.rmvs_ == sub.unit_.entry_.mvs() && sub.unit_.host_ == 0) {
                        SetSubEvade(sub);
                        SetMorphUnit(sub, true, true);
                        continue;
                    } else {
                        // Otherwise the evade target is set and the sub goes on to the movement
                        // steps below in this same pass. An uncarried sub gets ref_count -1 again,
                        // so this evade branch runs again on its next pass.
                        SetSubEvade(sub);
                        if (sub.unit_.host_ == 0)
                            sub.ref_count = -1;
                    }
                }

                // This branch covers a healthy sub with no target or already standing on it. A
                // damaged sub goes to the repair branch instead, whether or not it has arrived.
                if ((sub.t_loc == null || sub.unit_.getLoc().areEqual(sub.t_loc)) && !NeedsRepair(sub)) {
                    //if submerged, attack.
                    if (sub.unit_.rmvs_ == sub.unit_.entry_.mvs() && sub.unit_.host_ == 0) {
                        SetMorphUnit(sub, true, true); //surface and attack.
                        continue;
                    } else {
                        // Example: AssignSubTarget set ref_count to a stalk count of 4, so the sub
                        // sits out four passes at the stalking spot, and on the fifth it gets a
                        // new target.
                        if (sub.ref_count > 0) {
                            sub.ref_count--;
                            continue; //sub will not participate this turn.
                        } else {
                            //assign new target.
                            AssignSubTarget(sub);
                        }
                    }
                } else if (NeedsRepair(sub)) {
                    // The first location of the home order becomes both t_loc and r_loc. Because
                    // r_loc is set, NoOtherSubAssigned stops other subs from choosing that spot.
                    // ref_count 1 keeps the sub in place for one pass once it is healthy and at
                    // that spot.
                    SendHome(sub.unit_.gid_, false);
                    sub.t_loc = null;
                    if (sub.unit_.ord_.locs_ != null && sub.unit_.ord_.locs_.Count > 0)
                        sub.t_loc = sub.unit_.ord_.locs_[0];
                    sub.r_loc = sub.t_loc;
                    sub.ref_count = 1;
                }
                
                // AssignSubTarget can leave t_loc null, for example when LocBelongsToSM finds no
                // mass for the sub's location or no candidate sighting exists.
                if (sub.t_loc == null)
                    AssignSubTarget(sub);

                if (sub.t_loc == null) //if there's no where to go, send the sub home and sit.
                    SendHome(sub.unit_.gid_, false);
                else if (!NeedsRepair(sub)) {
                    // Example: with m_submerge_tolerance 2, an unmoved, uncarried sub 2 tiles from
                    // its target morphs in place, while one 3 tiles away is given move orders
                    // instead.
                    int dist = mapUtil_.getLocRange(sub.unit_.getLoc(), sub.t_loc);
                    //surface and attack.
                    if (!sub.moved() && sub.unit_.host_ == 0 && !(dist > m_submerge_tolerance))
                        SetMorphUnit(sub, true, false);
                    else
                        GiveMoveToOrders(sub, sub.t_loc, false, "ProcessSubs - 1");
                }

                // The returned code is the only thing checked; a sighting code stops the whole
                // method.
                string code = ExecuteUnitOrders(sub);				
				
				// EngageReactions is called again and again until it returns true, and only then
				// does the method return false.
				if (SightingCode(code)) {
					//react to new sightings!!!
					while (!EngageReactions(sub.unit_.gid_))
						continue;
					return false;
				}
            }
            // Submerged subs withdraw on a negative ref_count even when damaged, and they use
            // moved() rather than a move-count comparison. A damaged submerged sub sails near its
            // home location and surfaces there, instead of being sent home.
            while (submergedSubs.Count > 0)
            {
                SAIUnit sub = submergedSubs[0];
                submergedSubs.RemoveAt(0);

                if (IsRepairing(sub))
                    continue;

                //check to see if the submarine should withdraw and evade.
                if (sub.ref_count < 0) {
                    // An unmoved, uncarried sub evades first and then morphs with the flags
                    // (false, true). continue ends its pass without executing orders.
                    if (!sub.moved() && sub.unit_.host_ == 0) {
                        SetSubEvade(sub); //if we are immobile, evade first and flee to the region edge if evade is successfull.
                        SetMorphUnit(sub, false, true);
                        continue;
                    } else {
                        SetSubEvade(sub);
                        if (sub.unit_.host_ == 0)
                            sub.ref_count = -1;
                    }
                }

                //check to see if arrived.
                if (sub.unit_.getLoc().areEqual(sub.t_loc) && !NeedsRepair(sub)) {
                    if (sub.ref_count > 0) {
                        sub.ref_count--;
                        continue; //stays put.
                    } else
                        AssignSubTarget(sub);
                } else if (NeedsRepair(sub)) {
                    // GetSubHomeLoc gives the nearest city or port in the sub's mass. When it
                    // finds none (null), the sub keeps whatever target it already has.
                    CLoc l = GetSubHomeLoc(sub);
                    if (l != null) {
                        // Example: with m_sub_surface_range 1, a sub one tile from its home
                        // location morphs and waits; at 2 tiles it is sent to a reachable tile
                        // next to the home location.
                        int dist = mapUtil_.getLocRange(sub.unit_.getLoc(), l);
                        //surface and sit if we are close to repair. 
                        if (dist <= m_sub_surface_range && sub.unit_.host_ == 0) {
                            SetMorphUnit(sub, true, true);
                            continue;
                        }
                        //sail towards repair.
                        sub.t_loc = NearSubLoc(sub, l);
                        sub.r_loc = sub.t_loc;
                        // ref_count is cleared here, so no linger count or withdrawal request
                        // carries over into the trip home.
                        sub.ref_count = 0;
                    }
                }

                if (sub.t_loc == null)
                    AssignSubTarget(sub); //otherwise, assign new target location.

                // When no target can be found, an unmoved, uncarried sub morphs in place.
                // Otherwise ref_count 2 is stored and the orders it already has are executed.
                if (sub.t_loc == null) { //if there's nothing to do, surface to be a sentry, otherwise stall the missions.
                    if (!sub.moved() && sub.unit_.host_ == 0)
                        SetMorphUnit(sub, true, false);
                    else
                        sub.ref_count = 2;
                } else {
                    GiveMoveToOrders(sub, sub.t_loc, false, "ProcessSubs - 2");
                }
                string code = ExecuteUnitOrders(sub);				

				if (SightingCode(code)) {
					while (!EngageReactions(sub.unit_.gid_))
						continue;
					return false;
				}
			}
            // Deep subs never call AssignSubTarget here; they only move toward whatever t_loc they
            // already hold. Their sighting codes are ignored.
            while (deepSubs.Count > 0)
            {
                SAIUnit sub = deepSubs[0];
                deepSubs.RemoveAt(0);
                // Only the evade target is set here. Unlike the other groups, ref_count keeps the
                // value SetSubEvade gave it.
                if (sub.ref_count < 0) {
                    SetSubEvade(sub);
                }
                // On arrival the linger count runs down one pass at a time, and at zero the sub
                // morphs with the flags (true, false).
                if (sub.unit_.getLoc().areEqual(sub.t_loc)) {
                    if (sub.ref_count > 0) {
                        sub.ref_count--;
                        continue;
                    } else
                        SetMorphUnit(sub, true, false);
                } else {
                    GiveMoveToOrders(sub, sub.t_loc, false, "ProcessSubs - 3");
                }
                ExecuteUnitOrders(sub);
            }
            return true;
        }

        /// <summary>
        /// Returns with no changes when LocBelongsToSM finds no mass for the sub's location, or
        /// when the sub's level_ is "U". It only looks at sightings in that mass whose location is
        /// not already another sub's r_loc. The fields are left unchanged when no candidate is
        /// found.
        /// </summary>
        private void AssignSubTarget(SAIUnit a_sub)
        {
            LandMass lm;
            if ((lm = LocBelongsToSM(a_sub.unit_.getLoc())) == null)
                return;
            // Sightings that are not cities count as targets only when their type is in the
            // SAI_UT_SUB_TARGETS list.
            List<string> subtargets = GetUnitTypes(SAIAType.SAI_UT_SUB_TARGETS);
            if (a_sub.unit_.level_ != "U") {
                int distNeutral = int.MaxValue, dist_t = int.MaxValue, distEC = int.MaxValue;
                CLoc neutralLoc = null, t_loc = null, ecLoc = null;
                foreach (var u in spots_) {
                    CLoc t = u.getLoc();
                    if (lm.HasLand(t)) {
                        if (NoOtherSubAssigned(t, a_sub)) {
                            if (u.entry_.isCity()) {
                                // A city is a candidate only when the sub has no real target yet,
                                // or when the city is that real target and PortCheck passes for
                                // it. So a sub that already has a city target keeps considering
                                // that same city rather than switching.
                                if (a_sub.r_loc == null || (a_sub.r_loc.areEqual(t) && PortCheck(t))) {
                                    int dist = mapUtil_.getLocRange(a_sub.unit_.getLoc(), t);
                                    // Owner -1 is neutral. The nearest neutral city goes into
                                    // neutralLoc, and owned cities go into ecLoc.
                                    if (u.owner_ == -1) { //Neutrals
                                        if (dist < distNeutral) {
                                            neutralLoc = t;
                                            distNeutral = dist;
                                        }
                                    } else {
                                        if (dist < distEC) {
                                            ecLoc = t;
                                            distEC = dist;
                                        }
                                    }
                                }
                            } //end city loop.
                            else if (TypeIsIn(u.utype_, subtargets)) {
                                int dist = mapUtil_.getLocRange(a_sub.unit_.getLoc(), t);
                                if (dist < dist_t) {
                                    t_loc = t;
                                    dist_t = dist;
                                }
                            }
                        }
                    }
                }
                // The order of preference is: the nearer of a target of opportunity and an owned
                // city; then a target alone; then an owned city alone; and a neutral city only
                // when neither of the others exists. Example: a target at 3 and an owned city at 5
                // picks the target with ref_count m_sub_stalk_count / 2, so a count of 5 gives 2.
                if (dist_t < int.MaxValue && distEC < int.MaxValue) {
                    //choose the nearest.
                    if (dist_t <= distEC) //if the distance is the same prefer targets of opportunity.
                    {
                        a_sub.ref_count = m_sub_stalk_count / 2; //slow down the stalking because we are near.
                        a_sub.t_loc = t_loc;
                        a_sub.r_loc = t_loc;
                    } else {
                        a_sub.ref_count = m_sub_stalk_count;
                        a_sub.r_loc = ecLoc; //save away the real target for re-evaluation.
                        // For a city, the sub heads to a random in-mass tile around the city, and
                        // the city itself is kept in r_loc.
                        a_sub.t_loc = CalcSubStalkingLoc(ecLoc); //move to an arbitrary location within the lurking range of the target.
                    }
                } else if (dist_t < int.MaxValue) {
                    // A target found alone sets ref_count 1, so after arriving the sub waits one
                    // pass before choosing again.
                    a_sub.ref_count = 1; //see if the target stays there in case wind up near it.
                    a_sub.t_loc = t_loc;
                    a_sub.r_loc = t_loc;
                } else if (distEC < int.MaxValue) {
                    a_sub.ref_count = m_sub_stalk_count;
                    a_sub.r_loc = ecLoc;
                    a_sub.t_loc = CalcSubStalkingLoc(ecLoc);
                } else if (distNeutral < int.MaxValue) {
                    a_sub.ref_count = m_sub_stalk_count;
                    a_sub.r_loc = neutralLoc;
                    a_sub.t_loc = CalcSubStalkingLoc(neutralLoc);
                }
            } else { //Deep subs don't pay attention to nearby targets.
                //Deep subs go where they are told until assigned otherwise.
            }
        }

        /// <summary>
        /// Searches square rings around loc, from radius m_sub_lurk_range inward to 1, and returns
        /// a random in-mass tile from the outermost ring that has any. It returns loc itself when
        /// LocBelongsToSM finds no mass or no ring has a usable tile. A lurk range of 0 or less
        /// skips the loop and returns loc.
        /// </summary>
        private CLoc CalcSubStalkingLoc(CLoc loc) //come up with a position where the sub can stalk.
        {
            LandMass lm;
            if ((lm = LocBelongsToSM(loc)) == null)
                return loc;

            for (int i = m_sub_lurk_range; i > 0; i--)
            {
                List<CLoc> possibles = new List<CLoc>();

                for (int xadj = -i; xadj <= i; xadj++)
                {
                    for (int yadj = -i; yadj <= i; yadj++)
                    {
                        // Only cells with an offset of exactly -i or i on either axis are on the
                        // ring. Example: for i 2, the 25 cells of the 5x5 square minus the 9 inner
                        // ones leave 16 ring cells.
                        if ( xadj != -i   && yadj != -i
                          && xadj != i    && yadj != i )
                            continue;  //No need to look into the interior circle.

                        // A null location is skipped, so a ring cut off by the map edge offers
                        // fewer choices.
                        CLoc l = mapUtil_.getLocationFromAdjustment(loc, xadj, yadj);
                        if (l == null)
                            continue;

                        if (lm.HasLand(l))
                            possibles.Add(l); //new prospective stalking loc.
                    }
                }
                if (possibles.Count > 0) {
                    // random_ makes the pick differ between calls, which spreads subs stalking the
                    // same city across different tiles.
                    int which = random_.nextInt(possibles.Count);
                    return possibles[which];
                }
            }
            return loc;//if we can't find anything.
        }

        /// <summary>
        /// Returns true when no sub other than a_sub has r_loc equal to loc. Subs whose r_loc is
        /// null never block a location.
        /// </summary>
        private bool NoOtherSubAssigned(CLoc loc, SAIUnit a_sub)
        {
            foreach (var su in m_subs.Values) {
                // Every other sub in m_subs is checked. Any r_loc equal to loc blocks it.
                if (su != a_sub && su.r_loc != null && loc.areEqual(su.r_loc))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// GetEvadeLoc receives the old r_loc before it is overwritten, so the evade spot is worked
        /// out from the previous real target. After this call both t_loc and r_loc hold the evade
        /// spot, and ref_count holds m_sub_evade_count.
        /// </summary>
        private void SetSubEvade(SAIUnit a_sub)
        {
            a_sub.ref_count = m_sub_evade_count;
            a_sub.t_loc = GetEvadeLoc(a_sub, a_sub.r_loc); //give 'em a new target on the other side of region from the enemy.
            a_sub.r_loc = a_sub.t_loc;
        }

        /// <summary>
        /// Returns null when the sub's location has no mass or the mass holds no city or port.
        /// Cities are scanned before ports and the comparison is strict, so on a tie in distance
        /// the city or the earlier entry wins.
        /// </summary>
        private CLoc GetSubHomeLoc(SAIUnit a_sub) //return nearest port or city loc.
        {
            LandMass lm;
            if ((lm = LocBelongsToSM(a_sub.unit_.getLoc())) == null)
                return null;

            int dist = int.MaxValue;
            CLoc loc = null;
            for (int i = 0; i < m_cities.Count; i++)
            {
                SAIUnit c = m_cities[i];
                if (lm.HasLand(c.unit_.getLoc()))
                {
                    int d = mapUtil_.getLocRange(c.unit_.getLoc(), a_sub.unit_.getLoc());
                    if (d < dist)
                    {
                        dist = d;
                        loc = c.unit_.getLoc();
                    }
                }
            }
            foreach (var p in m_ports.Values)
            {
                if (lm.HasLand(p.unit_.getLoc()))
                {
                    int d = mapUtil_.getLocRange(p.unit_.getLoc(), a_sub.unit_.getLoc());
                    if (d < dist)
                    {
                        dist = d;
                        loc = p.unit_.getLoc();
                    }
                }
            }
            return loc;
        }
		
		/// <summary>
		/// Tries the eight neighbours of L in CMapUtil direction order. It returns the first one
		/// that lies in L's mass and for which GetUnitPath succeeds; that success also fills
		/// a_sub.lv. If none qualifies, it returns the sub's own location, so the sub stays where
		/// it is.
		/// </summary>
		private CLoc NearSubLoc(SAIUnit a_sub, CLoc L)
        {
			LandMass lm;
            if ((lm = LocBelongsToSM(L)) != null) {
				for (int i = 0; i < 8; i ++) {
					CLoc l = mapUtil_.getLocationFromAdjustment(L, CMapUtil.XDir(i), CMapUtil.YDir(i));
					if (l == null)
						continue;
					if (lm.HasLand(l) && GetUnitPath(a_sub, l)) {
						return l; 
					}					
				}
			}
			return a_sub.unit_.getLoc();
        }

        /// <summary>
        /// Removes only the first entry that is the same object as saiu, and reports whether one
        /// was found.
        /// </summary>
        private bool ClearUnitFromVector(List<SAIUnit> uv, SAIUnit saiu)
        {
            for (int i = 0; i < uv.Count; i++) {
                if (saiu == uv[i]) {
                    uv.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Empties the list given to it. Each removed unit gets mission id 0 and type SAI_NONE,
        /// which makes it available to ProcessUnassigned and UM_RequestUnit.
        /// </summary>
        private void UnassignUnits(List<SAIUnit> uv)
        {
            while (uv.Count > 0)
            {
                SAIUnit u = uv[0];
                uv.RemoveAt(0);
                u.m_mission_ref_id = 0;
                u.m_mission_type = SAIMTypes.SAI_NONE;
            }
        }

        private void UnassignUnit(SAIUnit u)
        {
            // A one-item list is built so the single-unit case uses the same reset path.
            List<SAIUnit> unitList = new List<SAIUnit>();
            unitList.Add(u);
            UnassignUnits(unitList);
        }

        private void EvaluateUnassignedUnits()
        {
        }

        /// <summary>
        /// Builds m_action_dq, which lists our cities in descending order of nearby enemy activity.
        /// Each owned sighting that is not an outpost scores 100 minus its age in turns, and
        /// sightings older than 100 turns are dropped. Each score is added to the city closest to
        /// the sighting. Example: a sighting from 30 turns ago adds 70 to its nearest city.
        /// </summary>
        private void ActionEvaluation()
        {
            m_action_dq.Clear();
            
            Dictionary<string, int> ourLocs = new Dictionary<string, int>();
            for (int i = 0; i < m_cities.Count; i++)
            {
                SAIUnit c = m_cities[i];
                ourLocs.Add(c.unit_.getLoc().getKey(), 0);
            }

            foreach (var thisOne in spots_)
            {
                if (thisOne.owner_ != -1 && thisOne.level_ != "O") //Owned & loc is not an outpost.
                {
                    CLoc loc = thisOne.getLoc();
                    int score = 100 - (curturn_ - thisOne.turn_);
                    CLoc closest = null;
                    int dist = int.MaxValue;
                    if (score >= 0) { //score is valid.
                        foreach (var s in ourLocs.Keys) {
                            CLoc cLoc = CLoc.fromKey(s);
                            int d = mapUtil_.getLocRange(cLoc, loc);
                            if (d < dist) {
                                closest = cLoc;
                                dist = d;
                            }
                        }
                    }
                    if (closest != null) {
                        ourLocs[closest.getKey()] = ourLocs[closest.getKey()] + score;
                    }
                }
            }
            // Picks the highest total, removes it and queues it, over and over. Cities with a
            // total of 0, such as those with no scored sightings nearby, are never queued.
            while (true)
            {
                int maxV = -1;
                CLoc maxL = null;
                foreach (var pair in ourLocs)
                {
                    int candidate = pair.Value;
                    if (candidate > maxV)
                    {
                        maxL = CLoc.fromKey(pair.Key);
                        maxV = candidate;
                    }
                }

                if (maxV > 0 && maxL != null)
                {
                    ourLocs.Remove(maxL.getKey());
                    m_action_dq.Add(maxL);
                }
                else
                    break;
            }
        }

        /// <summary>
        /// Returns false when m_action_dq is empty, when the unit is a sea type missing from the
        /// SAI_UT_ENEMY_CAP_SEA_SUPPORT list, or when the unit already stands on the head city.
        /// </summary>
        private bool SetTransitUnit(SAIUnit unit)
        {
            if (m_action_dq.Count == 0)
                return false;

            if (unit.unit_.entry_.isSea()) {
                List<string> escorts = GetUnitTypes(SAIAType.SAI_UT_ENEMY_CAP_SEA_SUPPORT);
                if (!TypeIsIn(unit.unit_.utype_, escorts))
                    return false;
            }

            CLoc l = m_action_dq[0];
            if (unit.unit_.getLoc().areEqual(l))
                return false;
            
            // The head city is moved to the back of the queue, so units given transit one after
            // another go to the ranked cities in turn.
            unit.t_loc = l;
            m_action_dq.RemoveAt(0);
            m_action_dq.Add(unit.t_loc);
            GiveMoveToOrders(unit, unit.t_loc, false, "SetTransitUnit");
            unit.m_mission_type = SAIMTypes.SAI_TRANSIT;
            return true;
        }

        /// <summary>
        /// Returns false when a unit or stack disappears ("UD" or "UDA") or when a transit move
        /// reports a sighting; the caller then has to call again. Units with no mission lose every
        /// order type except "HM". Air units that are not carried, and sea units, may be given a
        /// transit mission; other units that are not carried are sent home or run their orders.
        /// </summary>
        private bool ProcessUnassigned()
        {
            foreach (var unit in units_)
            {
                SAIUnit u = SAIGetAnyUnitById(unit.gid_);
                if (u.m_mission_type == SAIMTypes.SAI_NONE)
                {
                    if (!NoOrders(u) && u.unit_.ord_.ordType_ != "HM")
                    {
                        ClearOrders(u.unit_);
                    }
                    if (IsRepairing(u)) //ignore repairs.
                        continue;
                    
                    //send off lone units
                    if (((u.unit_.entry_.isAir() && u.unit_.host_ == 0) ||
                         u.unit_.entry_.isSea()) && SetTransitUnit(u))
                    {
                        //the transit is carried out below.
                    }
                    //Transported land units also get told what to do.
                    //There seems to be a bug in the server code that allows
                    //carried units to not be deleted if no ref is sent as 0 in the update.
                    //So carried units do not get  HOMEd with the move command or orders.
                    //I've tried everything else including repeated delorders and sentries,  but nothing seems to work.
                    else if (u.unit_.host_ == 0)  
                    {
                        string s = null;
                        if (NoOrders(u))
                            s = SendHome(u.unit_.gid_, true);
                        else
                            s = ExecuteUnitOrders(u);
                        if (s == "UD" || s == "UDA") //in case the unit/unitstack disappears.
                            return false;
                    } //end if only a lone unit is here.
                }
                // This is not an else, so a unit that SetTransitUnit just gave a transit mission
                // starts moving in this same iteration.
                if (u.m_mission_type == SAIMTypes.SAI_TRANSIT)
                {
                    if (NoOrders(u)) { 
                        u.m_mission_type = SAIMTypes.SAI_NONE;
                        continue; 
                    }
                    // The break after the switch means this loop body runs at most once. The rmvs_
                    // test only keeps units with no moves left from executing.
                    while (u.unit_.rmvs_ > 0)
                    {
                        string s = ExecuteUnitOrders(u);
                        if (SightingCode(s))
                            return false;
                        switch (s)
                        {
                            default:
                                break;
                            // On "MOR", new move orders are issued and then executed again while
                            // sighting codes keep coming back.
                            case "MOR":
                                s = GiveMoveToOrders(u, u.t_loc, true, "ProcessUnassigned");
                                while (SightingCode(s))
                                    s = ExecuteUnitOrders(u);
                                if (s == "UD" || s == "UDA")
                                    return false;
                                break;
                            case "UD": case "UDA":
                                return false;
                        }
                        break;
                    }
                } //end if on transit
            } //end FOR each unit.
            return true;
        }

        /// <summary>
        /// The res argument's value is never read; the result code always comes from the outcome. A
        /// unit of the requested type is returned at once in three cases: when there is no mass
        /// restriction, when it is in the requested mass and no location L is given, or when it
        /// stands on L. A unit outside the mass is returned at once too, unless must_follow is set.
        /// </summary>
        public UM_Result UM_RequestUnit(string func, string type, bool is_land, int LMId, bool must_follow, 
                                        CLoc L, int res, Dictionary<uint, SAIUnit> dont_want, int max_range)
        {
            SAIUnit closest = null;
            // The search starts at max_range and the comparison is strict, so a unit exactly
            // max_range from L is never chosen; must_follow removes this limit.
            int dist = max_range;
            if (must_follow) dist = int.MaxValue;
            // anyFreeUnit is set before the dont_want check, so a free unit that is merely unwanted
            // still counts as available.
            bool anyFreeUnit = false;
            foreach (var u in units_)
            {
                SAIUnit us = SAIGetAnyUnitById(u.gid_);
                //if its unassigned.
                if (us.m_mission_type != SAIMTypes.SAI_NONE) continue;
                if (NeedsRepair(us) || IsRepairing(us)) continue;
                anyFreeUnit = true;
                //if it is unwanted, but from a different mission type.
                if (dont_want.ContainsKey(us.unit_.gid_)) continue; //skip this one.
                if (us.unit_.utype_ == type) {
                    bool probable = true;
                    //is there no restriction on where it comes from?...
                    if (LMId != SAIConstants.NO_LM) {
                        // is_land decides whether LMId is looked up as a land mass or a sea mass.
                        LandMass lm = is_land ? GetLandMass(LMId) : GetSeaMass(LMId);
                        if (lm.HasLand(us.unit_.getLoc())) {
                            if (L != null) {
                                probable = false;
                                //is it closer than the previous one?
                                int d = mapUtil_.getLocRange(L, us.unit_.getLoc());
                                if (dist > d) {
                                    dist = d;
                                    closest = us;
                                } else {
                                }
                                if (dist == 0) { //if it's on target.
                                    res = SAIConstants.SAI_REQ_SURE_THING;
									return new UM_Result(us, res); 
                                }
                            } else { //no target location, than any unit within the requested LM is OK.
                                res = SAIConstants.SAI_REQ_SURE_THING;
									return new UM_Result(us, res);
                            }
                        }
                        //if there has to be an exact match and only matches are allowed, stop the query.
                        if (must_follow) probable = false;
                    }
                    //no restrictions on where the unit is or continuing to evaluate for a more exact match or
                    //continuing to evaluate to prefer a unit from the requested mass.
                    if (probable) {
                        res = SAIConstants.SAI_REQ_SURE_THING;
						return new UM_Result(us, res);
                    }
                } // end if type.
            }
            // Example: if every unit without a mission needs repair, none counts as free and
            // SAI_REQ_MAKE_NO_MORE is returned. If the only free units are in dont_want or of
            // other types, the result is SAI_REQ_NONE_AVAIL with a null unit.
            if (!anyFreeUnit) res = SAIConstants.SAI_REQ_MAKE_NO_MORE;
            else if (closest != null) {
                 res = SAIConstants.SAI_REQ_SURE_THING;
            } else res = SAIConstants.SAI_REQ_NONE_AVAIL;

			return new UM_Result(closest, res);
        }

        /// <summary>
        /// Looks through staging transports before attack transports. It returns the first carried
        /// unit that has no mission and whose type is in types, or null when types is empty or
        /// nothing matches.
        /// </summary>
        private SAIUnit UM_FindUnusedUnitOnTR(CaptureMission cm, List<string> types)
        {
            if (types.Count == 0)
                return null;

            int j = 1; //find unused stuff first.

            while (j < 3)
            {
                List<SAIUnit> ts = null;
                switch (j)
                {
                    case 1:
                        ts = cm.stg_transports;
                        break;
                    case 2:
                        ts = cm.att_transports;
                        break;
                    default:
                        return null;
                }

                for (int i = 0; i < ts.Count; i++)
                {
                    SAIUnit t = ts[i];
                    if (t.unit_.cunits_.Count > 0)
                    {
                        for (int k = 0; k < t.unit_.cunits_.Count; k++)
                        {
                            SAIUnit contained = SAIGetAnyUnitById(t.unit_.cunits_[k]);
                            if (contained.m_mission_type == SAIMTypes.SAI_NONE && TypeIsIn(contained.unit_.utype_, types))
                                return contained;
                        }
                    }
                } //end for each transport being checked.
                j++;
            } //end while continuing to look for another unit
            return null;
        }

        /// <summary>
        /// Runs the turn's evaluation steps in this fixed order.
        /// </summary>
        private void PrepareForTurn()
        {
            EvalPrimaryExploration();
            EvaluateRegicide();
            EvaluateBothCaptures();
            EvaluateExploration();
            EvaluateUnassignedUnits();
        }

        /// <summary>
        /// True only when the unit is carried, is damaged, and its host's entry can repair the
        /// unit's type. A unit with host_ 0 or dmg_ 0 never counts as repairing.
        /// </summary>
        private bool IsRepairing(SAIUnit unit)
        {
            if (unit.unit_.host_ == 0 || unit.unit_.dmg_ == 0)
                return false;

            SAIUnit tr = SAIGetAnyUnitById(unit.unit_.host_);
            if (tr.unit_.entry_.canRepair(unit.unit_.utype_))
                return true;

            return false;
        }
		
		/// <summary>
		/// Units with mvr() 0 need a path from GetUnitPath before any orders are given; other units
		/// get BuildSafePath. The method returns true only when the move orders come back with code
		/// "SS".
		/// </summary>
		private bool PlotSafeCourse(SAIUnit unit, CLoc dest)
		{
			string code = null;
			if (unit.unit_.entry_.mvr() == 0) {
				if (!GetUnitPath(unit, dest))
					return false;
                code = GiveMoveToOrders(unit, dest, false, "PlotSafeCourse - 1");
			} else {
				if (!BuildSafePath(unit, dest))
					return false;
                code = GiveMoveToOrders(unit, dest, false, "PlotSafeCourse - 2");
			}
			if (code == "SS")
				return true;
			return false;
		}

		private bool BuildSafePath(SAIUnit unit, CLoc dest)
		{
			// The unit's lv is replaced with the single destination, and the result is always
			// true.
			unit.lv.Clear();
			unit.lv.Add(dest);
			return true;
		}

        private bool GetUnitPath(SAIUnit sai, CLoc dest)
        {
            // lv is replaced with the destination only when cheat_.is_path reports a path for the
            // unit's lsaCode(); otherwise lv is left as it was.
            if (cheat_.is_path(position_, sai.unit_.getLoc(), dest, sai.unit_.entry_.lsaCode()))
            {
                sai.lv.Clear();
                sai.lv.Add(dest);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// A unit type with no entry in m_condition_map gets a default ROEAction.
        /// </summary>
        private ROEAction GetROEAction(SAIUnit us, SAISighting them)
        {
            if (m_condition_map.ContainsKey(us.unit_.utype_))
            {
                return m_condition_map[us.unit_.utype_].GetResult(us, them, this);
            }
                        
            return new ROEAction();
        }

        /// <summary>
        /// A type with no configured evade distance gets 0.
        /// </summary>
        private int GetEvadeDistance(string type)
        {
            if (m_evade_dist.ContainsKey(type))
                return m_evade_dist[type];
            return 0;
        }
		
		/// <summary>
		/// Example: with a threshold of 3 for a type, damage 3 or more needs repair. Types with no
		/// threshold never need repair.
		/// </summary>
		private bool NeedsRepair(SAIUnit unit)
		{
			if (m_needs_repair.ContainsKey(unit.unit_.utype_))
				return unit.unit_.dmg_ >= m_needs_repair[unit.unit_.utype_];
			return false;
		}

        /// <summary>
        /// One extra attacker is added, but only for the max count, when the drain limit has been
        /// reached or iAmImmune_ is set.
        /// </summary>
        private int GetNumNeutralAttackers(bool themax)
        {
            int addit = 0;
            if (themax && (unitsBeforeDrain_ >= m_drain_limit || iAmImmune_))
                addit = 1;

            return m_num_neutral_attackers + addit;
        }

        /// <summary>
        /// Returns the max count or the regular count of enemy transports, depending on themax.
        /// </summary>
        private int GetNumEnemyTransports(bool themax)
        {
            if (themax)
                return m_enemy_transports_max;
            return m_enemy_transports_reg;
        }

        /// <summary>
        /// Being immune adds 3 whatever themax is. Otherwise the max count grows with the units
        /// over the drain limit. Example: limit 10 and 16 units gives (16 - 10) / 3 + 1 = 3 extra.
        /// </summary>
        private int GetNumEnemyAttackers(bool themax)
        {
            int addit = 0;
            if (iAmImmune_)
                addit = 3;
            else if (themax && unitsBeforeDrain_ >= m_drain_limit)
                addit = (unitsBeforeDrain_ - m_drain_limit) / 3 + 1;

            return m_num_enemy_cap_attackers + addit;
        }
		
		/// <summary>
		/// The list has already been rotated before "SP" is swapped for "CNUT", so the next call
		/// moves on to the following type.
		/// </summary>
		private string GetNextSpareType(bool port)
		{
            string s = GetNextProdType(port, m_spare_types);

            //if supply was selected and it's not available.
            if (!gameRules_.useSupply_ && s == "SP")
                return "CNUT"; //select something else.
            else
                return s;
		}
		
		private string GetNextCapProd(bool port)
		{
			return GetNextProdType(port, m_cap_types);
		}
		
		private string GetNextImpProd(bool port)
		{
			return GetNextProdType(port, m_imp_types);
		}
		
		/// <summary>
		/// Each call rotates the list so that later calls cycle through it. For a port, the head
		/// type is moved to the back and returned. Otherwise the first non-sea type is moved to the
		/// back and returned. Example: [A (sea), B, C] returns B and leaves [A, C, B]. An empty
		/// list, or a non-port with only sea types, returns "CNUT" and leaves the list as it was.
		/// </summary>
		private string GetNextProdType(bool port, List<string> types)
		{
			string t = "CNUT";
			if (types.Count == 0) return t;
			if (port) {
				t = types[0];
				types.RemoveAt(0);
				types.Add(t);
				return t;
			}
			for (int i = 0; i < types.Count; i ++) {
				string ty = types[i];
				UnitQueryI q = query_.unitQuery(ty);
                if (!q.isSea())
				{
					types.RemoveAt(i);
					types.Add(ty);
					return ty;					
				}
			}
			return t;
		}

        /// <summary>
        /// Returns the max or the regular offshore support count; NumNavalSupport below does the
        /// same for naval support.
        /// </summary>
        private int NumOffshoreSupport(bool max)
        {
            if (max) return m_num_offshore_supp_max;
            return m_num_offshore_supp_reg;
        }

        private int NumNavalSupport(bool max)
        {
            if (max) return m_num_naval_supp_max;
            return m_num_naval_supp_reg;
        }
    }
}
