/*
 * Runs the transport, support and carrier stages of capture missions for the standard AI.
 * Attackers and land support board transports at the staging location. Loaded transports move to
 * the landing zone, where their cargo is sent on to the objective. Support units then escort the
 * attacker nearest the objective, and carriers gather, place and recall their planes. Sea
 * transports use the `_tr` location fields and other transports use the plain ones. Each stepping
 * method clears `m_process_flip` on entry, checks it after each executed order, and returns false
 * to end its pass early or true once it has worked through everything.
 */
using System.Collections.Generic;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.ai.standard.mass;
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.ai.standard.defs;
using com.zennedex.empire.ai.standard.common;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.ai.common.player;

namespace com.zennedex.empire.ai.standard
{
    public partial class StandardAIPlayer : AIPlayerData
    {
        /// <summary>
        /// Handles each attack transport that is at its embark location, in two passes: attackers
        /// waiting at staging, then land support waiting at staging. A unit on the transport's
        /// square but not aboard gets an "LSO" order naming the transport. A unit elsewhere with
        /// moves left is moved toward the transport. A unit found aboard (`host_` equals the
        /// transport's gid) moves from its staging list to its transport list. Any such change, or
        /// any interrupting result code, ends the pass with false.
        /// </summary>
        private bool ExecuteLoadTransports(CaptureMission ecm)
        {
            // Cleared first so that a later check sees only a flip set after this point in this
            // call.
            m_process_flip = false;

            for (int i = 0; i < ecm.att_transports.Count; i++)
            {
                SAIUnit transport = ecm.att_transports[i];
                CLoc embark_loc = ecm.m_staging_loc;
                // Sea transports wait at `m_staging_loc_tr`; every other transport waits at
                // `m_staging_loc`.
                if (transport.unit_.entry_.isSea())
                    embark_loc = ecm.m_staging_loc_tr;
                if (transport.unit_.getLoc().areEqual(embark_loc))
                {
                    // Pass 0 covers attackers and pass 1 covers land support; the default branch
                    // cannot be reached with u in 0..1.
                    for (int u = 0; u < 2; u++)
                    {
                        List<SAIUnit> stg_list = null;
                        List<SAIUnit> tr_list = null;
                        switch (u)
                        {
                            case 0:
                                stg_list = ecm.att_for_stg;
                                tr_list = ecm.att_for_tr;
                                break;
                            case 1:
                                stg_list = ecm.land_supp_for_stg;
                                tr_list = ecm.land_supp_for_tr;
                                break;
                            default:
                                // shouldn't be here
                                return true;
                        }
                        foreach (SAIUnit su2 in stg_list)
                        {
                            // A unit already on the transport's square is told to board. A unit
                            // elsewhere is moved only if it has moves left. A unit already aboard
                            // matches neither branch and goes straight to the host check below.
                            if (su2.unit_.host_ != transport.unit_.gid_ && su2.unit_.getLoc().areEqual(transport.unit_.getLoc()))
                                OrderDo(su2.unit_.gid_, new COrder("LSO", transport.unit_.gid_), true, "ExecuteLoadTransports - 1");
                            else if (!su2.unit_.getLoc().areEqual(transport.unit_.getLoc()) && su2.unit_.rmvs_ > 0)
                            {
                                string code = GiveMoveToOrders(su2, transport.unit_.getLoc(), true, "ExecuteLoadTransports - 2");
                                // After a sighting, EngageReactions is called until it returns
                                // true, then the pass ends so the next pass starts from fresh
                                // state.
                                if (SightingCode(code))
                                {
                                    while (!EngageReactions(su2.unit_.gid_))
                                    { }
                                    return false;
                                }
                                switch (code)
                                {
                                    case "UD":
                                    case "UDA":
                                        return false;

                                    // The unit leaves the mission and is sent home. While the
                                    // result is still a sighting code, its orders are executed
                                    // again.
                                    case "MOR":
                                        RemoveUnitFromMission(su2, ecm);
                                        code = SendHome(su2.unit_.gid_, true);
                                        while (SightingCode(code))
                                        {
                                            code = ExecuteUnitOrders(su2);
                                        }
                                        return false;

                                    case "NP":
                                        RemoveUnitFromMission(su2, ecm);
                                        return false;

                                    // This `continue` applies to the enclosing foreach, so a unit
                                    // that reached the transport's square goes to the next unit
                                    // without the host check; it gets the "LSO" order on a later
                                    // pass.
                                    case "SS":
                                        if (su2.unit_.getLoc().areEqual(transport.unit_.getLoc()))
                                            continue;
                                        break;
                                    default:
                                        break;
                                }
                                if (m_process_flip)
                                {
                                    m_process_flip = false;
                                    return false;
                                }
                            }
                            if (su2.unit_.host_ == transport.unit_.gid_)
                            {
                                // Removing from stg_list breaks the foreach enumerator over it, so the
                                // pass has to end here with false instead of going on to the next
                                // unit.
                                tr_list.Add(su2);
                                stg_list.Remove(su2);
                                return false;
                            }
                        }
                    }
                }
            }
            // Reached only when every transport and both lists were walked with no early exit.
            return true;
        }

        /// <summary>
        /// For each attack transport carrying mission units and not held back, moves it toward its
        /// landing loc, continuing existing orders if it has any. At the landing loc, each cargo
        /// unit of the same mission is moved from the waiting lists into attackers or land_supp and
        /// sent to the objective. A transport with no mission cargo, or whose mission has no
        /// attackers and none waiting for transport, is moved to `stg_transports` and sent back to
        /// embark.
        /// </summary>
        private bool ExecuteLandingAssault(CaptureMission ecm)
        {
            m_process_flip = false;

            foreach (SAIUnit transport in ecm.att_transports)
            {
                // Same pairing as the staging locations: sea transports use `m_landing_zone_tr`,
                // all others `m_landing_zone`.
                CLoc land_loc = ecm.m_landing_zone_tr;
                if (!transport.unit_.entry_.isSea())
                    land_loc = ecm.m_landing_zone;
                if (IsTransportingMissionUnits(transport))
                {
                    // A held transport gets no move this pass, but the landing and return checks
                    // below still run for it.
                    if (HoldTransport(ecm, transport))
                    { }
                    else if (!transport.unit_.getLoc().areEqual(land_loc) && transport.unit_.rmvs_ > 0)
                    {
                        string code = null;
                        // A fresh move order is given only when the transport has none; otherwise
                        // its current orders are carried on.
                        if (NoOrders(transport))
                            code = GiveMoveToOrders(transport, land_loc, true, "ExecuteLandingAssault - 1");
                        else
                            code = ExecuteUnitOrders(transport);
                        if (SightingCode(code))
                        {
                            while (!EngageReactions(transport.unit_.gid_))
                            { }
                            return false;
                        }

                        switch (code)
                        {
                            case "UD":
                            case "UDA":
                                return false;

                            // The transport and every unit it carries are taken off the mission
                            // together.
                            case "MOR":
                                List<SAIUnit> msus = new List<SAIUnit>();
                                msus.Add(transport);
                                for (int u = 0; u < transport.unit_.cunits_.Count; u++)
                                {
                                    msus.Add(SAIGetAnyUnitById(transport.unit_.cunits_[u]));
                                }
                                RemoveUnitsFromMission(msus, ecm);
                                return false;

                            // The whole capture mission is scrubbed, not only this transport and
                            // its cargo.
                            case "NP":
                                List<SAIUnit> osus = new List<SAIUnit>();
                                osus.Add(transport);
                                for (int u = 0; u < transport.unit_.cunits_.Count; u++)
                                {
                                    osus.Add(SAIGetAnyUnitById(transport.unit_.cunits_[u]));
                                }
                                ScrubCaptureMission(ecm);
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
                    // This also runs on the same pass in which the move above arrives, so cargo is
                    // released without waiting a turn.
                    if (transport.unit_.getLoc().areEqual(land_loc))
                    {
                        for (int o = 0; o < transport.unit_.cunits_.Count; o++)
                        {
                            uint cu = transport.unit_.cunits_[o];
                            SAIUnit u = SAIGetAnyUnitById(cu);
                            // Cargo from other missions stays aboard and is not reclassified.
                            if (u.m_mission_ref_id != transport.m_mission_ref_id)
                                continue;
                            if (u.IsAnAttackUnit())
                            {
                                // Once landed, the unit leaves both transport-waiting lists and
                                // joins the active attackers, which the return test below and
                                // HoldTransport read.
                                RemoveFromUnitVector(u, ecm.att_for_tr);
                                RemoveFromUnitVector(u, ecm.att_for_stg);
                                AddToVectorIfNeeded(u, ecm.attackers);
                            }
                            else
                            {
                                RemoveFromUnitVector(u, ecm.land_supp_for_stg);
                                RemoveFromUnitVector(u, ecm.land_supp_for_tr);
                                AddToVectorIfNeeded(u, ecm.land_supp);
                            }
                            // Transport types that can drop cargo get combined drop-and-move
                            // orders; others give their cargo a plain move to the objective.
                            if (transport.unit_.entry_.canTransportDrop())
                                GiveDropAndMoveToOrders(cu, ecm.objective_loc, false);
                            else
                                GiveMoveToOrders(SAIGetAnyUnitById(cu), ecm.objective_loc, false, "ExecuteLandingAssault - 2");
                        }
                    }
                }
                // After unloading, IsTransportingMissionUnits normally turns false, so the same
                // pass can start the return trip.
                if (!IsTransportingMissionUnits(transport) || (ecm.attackers.Count == 0 && ecm.att_for_tr.Count == 0))
                {
                    CLoc embark_loc = ecm.m_staging_loc_tr;
                    if (!transport.unit_.entry_.isSea())
                        embark_loc = ecm.m_staging_loc;
                    if (!transport.unit_.getLoc().areEqual(embark_loc))
                    {
                        // att_transports is being enumerated by the foreach. Every path after this
                        // removal ends in a return, so enumeration never resumes on the changed
                        // list.
                        ecm.att_transports.Remove(transport);
                        ecm.stg_transports.Add(transport);
                        // With no moves left, orders are only set for later. With moves left, they
                        // are executed now and their result is handled.
                        if (transport.unit_.rmvs_ == 0)
                            GiveMoveToOrders(transport, embark_loc, false, "ExecuteLandingAssault - 3");
                        else
                        {
                            string code = GiveMoveToOrders(transport, embark_loc, true, "ExecuteLandingAssault - 4");
                            if (SightingCode(code))
                            {
                                while (!EngageReactions(transport.unit_.gid_))
                                { }
                                return false;
                            }
                            switch (code)
                            {
                                case "UD":
                                case "UDA":
                                    return false;

                                // Only the transport leaves the mission here; the mission itself
                                // stays.
                                case "NP":
                                    RemoveUnitFromMission(transport, ecm);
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
                        // Ends the pass after a transport moves to the staging set, even when its
                        // move went without incident.
                        return false;
                    }
                }
            }
            // True only when no transport needed to switch back to staging and no interruption
            // happened.
            return true;
        }

        /// <summary>
        /// For air support and then land support, finds the attacker closest to the objective. Each
        /// support unit with moves left escorts that attacker. If there are no attackers, units
        /// with nonzero `mvr()` are sent home, and if that returns "NP" they patrol the objective
        /// instead. Sea support with moves left and no orders is told to escort the sea transport
        /// from GetMostAdvancedSeaTransport, then runs its orders.
        /// </summary>
        private bool ConcludeAttackSupport(CaptureMission ecm)
        {
            m_process_flip = false;

            for (int i = 0; i < 2; i++)
            {
                List<SAIUnit> sus = null;
                switch (i)
                {
                    case 0:
                        sus = ecm.air_supp;
                        break;
                    case 1:
                        sus = ecm.land_supp;
                        break;
                    default:
                        // shouldn't be here
                        continue;

                }
               // Strict less-than keeps the first attacker on a tie. Attackers at ranges 5, 3, 3
               // pick the first at range 3.
               SAIUnit closest = null;
                int distance = int.MaxValue;
                for (int a = 0; a < ecm.attackers.Count; a++)
                {
                    SAIUnit au = ecm.attackers[a];
                    int locrange = mapUtil_.getLocRange(ecm.objective_loc, au.unit_.getLoc());
                    if (locrange < distance)
                    {
                        distance = locrange;
                        closest = au;
                    }
                }
                foreach (SAIUnit sus2 in sus)
                {
                    if (sus2.unit_.rmvs_ > 0)
                    {
                        if (closest == null)
                        {
                            // Support units with zero `mvr()` get no new orders while there is no
                            // attacker to escort.
                            if (sus2.unit_.entry_.mvr() > 0)
                            {
                                // send home instead of patrol station in case target is captured
                                string code = SendHome(sus2.unit_.gid_, true);
                                if (SightingCode(code))
                                {
                                    while (!EngageReactions(sus2.unit_.gid_))
                                    { }
                                    return false;
                                }
                                switch (code)
                                {
                                    case "MOR":
                                    case "UD":
                                    case "UDA":
                                        return false;

                                    case "NP":
                                        // Patrolling the objective is the fallback when SendHome
                                        // reports "NP"; a "UD" or "UDA" from that order still ends
                                        // the pass.
                                        code = SetLocationPatrol(sus2.unit_.gid_, ecm.objective_loc, true);
                                        if (code == "UD" || code == "UDA")
                                            return false;
                                        break;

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
                        else
                        {
                            string code = GiveEscortOrders(sus2.unit_.gid_, closest.unit_.gid_, true);
                            if (SightingCode(code))
                            {
                                while (!EngageReactions(sus2.unit_.gid_))
                                { }
                                return false;
                            }
                            switch (code)
                            {
                                // Sent home after "MOR" but kept on the mission lists, unlike the
                                // "MOR" handling in the loading step.
                                case "MOR":
                                    code = SendHome(sus2.unit_.gid_, true);
                                    while (SightingCode(code))
                                    {
                                        code = ExecuteUnitOrders(sus2);
                                    }
                                    return false;
                                case "UD":
                                case "UDA":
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
                }
            }
            foreach (SAIUnit sus in ecm.sea_supp)
            {
                if (sus.unit_.rmvs_ > 0)
                {
                    if (NoOrders(sus))
                    {
                        // An id of 0 means no sea transport was found, so the sea support leaves
                        // the mission and the pass ends at once.
                        uint uid = GetMostAdvancedSeaTransport(ecm);
                        if (uid == 0)
                        {
                            RemoveUnitFromMission(sus, ecm);
                            return false;
                        }
                        // Orders are only set here and are executed on the next line, so both new
                        // and existing orders share one result handling.
                        GiveEscortOrders(sus.unit_.gid_, uid, false);
                    }
                    string code = ExecuteUnitOrders(sus);
                    if (SightingCode(code))
                    {
                        while (!EngageReactions(sus.unit_.gid_))
                        { }
                        return false;
                    }
                    switch (code)
                    {
                        case "MOR":
                            code = SendHome(sus.unit_.gid_, true);
                            while (SightingCode(code))
                            {
                                code = ExecuteUnitOrders(sus);
                            }
                            return false;
                        case "UD":
                        case "UDA":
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
        /// Returns true to keep a transport waiting at its embark location; a transport anywhere
        /// else is never held. Cargo portage is summed over every carried unit. Example against an
        /// enemy with capacity 6: cargo 3 holds (2*3 &lt;= 6), cargo 4 sails. Against a neutral
        /// objective, capacity is not checked. With losses at or above `m_losses_range`, cargo 1
        /// holds and cargo 2 sails. With fewer losses, only empty cargo holds.
        /// </summary>
        private bool HoldTransport(CaptureMission cm, SAIUnit tr)
        {
            CLoc embark_loc = cm.m_staging_loc;
            if (tr.unit_.entry_.isSea())
                embark_loc = cm.m_staging_loc_tr;
            if (tr.unit_.getLoc().areEqual(embark_loc))
            { // in place to pickup attackers
                // No attackers and none waiting to board: nothing is worth carrying, so the
                // transport stays.
                if (cm.attackers.Count == 0 && cm.att_for_tr.Count == 0)
                    return true;
                int att_portage = 0;
                for (int i = 0; i < tr.unit_.cunits_.Count; i++)
                {
                    uint uid = tr.unit_.cunits_[i];
                    SAIUnit su = SAIGetAnyUnitById(uid);
                    att_portage += su.unit_.entry_.portage();
                }
                if (cm.objective_owner != -1)
                { // enemy
                    if (att_portage < tr.unit_.entry_.capacity())
                    {
                        if (cm.m_losses < m_losses_range && att_portage == 0)
                            // field attackers if we have no losses--avoid risking transport location being discovered when safe
                            return true;
                        if (2 * att_portage <= tr.unit_.entry_.capacity())
                            return true;
                    }
                }
                else
                {
                    if (cm.m_losses < m_losses_range && att_portage == 0)
                        // field attackers if we have no losses--avoid risking transport location being discovered when safe
                        return true;
                    if (cm.m_losses >= m_losses_range && att_portage < 2)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only for an explored land mass where no city key, parsed with `CLoc.fromKey`,
        /// passes PortCheck. An explored mass with no cities also returns true. An unexplored mass
        /// always returns false.
        /// </summary>
        private bool NeedsPort(LandMass lm)
        {
            if (lm.IsExplored())
            {
                foreach (string ls in lm.m_cities.Keys)
                {
                    CLoc loc = CLoc.fromKey(ls);
                    if (PortCheck(loc))
                        return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Empties the given list in place, scrubbing missions front to back; the caller's list is
        /// empty on return.
        /// </summary>
        private void LostStagingLoc(List<CaptureMission> missions)
        {
           while (missions.Count > 0)
            {  //need to shrink size before it's updated
                CaptureMission ecm = missions[0];
                missions.RemoveAt(0);

                ScrubCaptureMission(ecm);
            }
        }

        /// <summary>
        /// Flips every transport and attacker list member between the neutral and enemy capture
        /// variants of its mission type. All three support lists are instead removed from the
        /// mission, since those types have no counterpart.
        /// </summary>
        private void SwitchMissionType(CaptureMission cm)
        {
            SwitchMissionType(cm.attackers);
            SwitchMissionType(cm.att_for_tr);
            SwitchMissionType(cm.land_supp_for_tr);
            SwitchMissionType(cm.att_for_stg);
            SwitchMissionType(cm.land_supp_for_stg);
            SwitchMissionType(cm.stg_transports);
            SwitchMissionType(cm.att_transports);
            RemoveUnitsFromMission(cm.air_supp, cm);
            RemoveUnitsFromMission(cm.land_supp, cm);
            RemoveUnitsFromMission(cm.sea_supp, cm);
        }

        /// <summary>
        /// Each of the three neutral types maps to its enemy counterpart and back, so two calls
        /// restore the original type. The else-if chain keeps a unit from flipping twice in one
        /// call. Enemy support types are only logged, and any other type is left unchanged without
        /// notice.
        /// </summary>
        private void SwitchMissionType(List<SAIUnit> uv)
        {
            for (int i = 0; i < uv.Count; i++)
            {
                SAIUnit su = uv[i];
                if (su.m_mission_type == SAIMTypes.SAI_NEUTRAL_CAP_TR)
                    su.m_mission_type = SAIMTypes.SAI_ENEMY_CAP_TR;
                else if (su.m_mission_type == SAIMTypes.SAI_NEUTRAL_CAP_ATT4TR)
                    su.m_mission_type = SAIMTypes.SAI_ENEMY_CAP_ATT4TR;
                else if (su.m_mission_type == SAIMTypes.SAI_NEUTRAL_CAP_ATT)
                    su.m_mission_type = SAIMTypes.SAI_ENEMY_CAP_ATT;
                else if (su.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_TR)
                    su.m_mission_type = SAIMTypes.SAI_NEUTRAL_CAP_TR;
                else if (su.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_ATT4TR)
                    su.m_mission_type = SAIMTypes.SAI_NEUTRAL_CAP_ATT4TR;
                else if (su.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_ATT)
                    su.m_mission_type = SAIMTypes.SAI_NEUTRAL_CAP_ATT;
                else if (su.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_AIR_SUPPORT || 
                    su.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_LAND_SUPPORT_4TR ||
                    su.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_LAND_SUPPORT ||
                    su.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_SEA_SUPPORT)
                    elogger_.info("Bad Mission Type in Switch: " + su.m_mission_type.desc_);
            }
        }

        /// <summary>
        /// Handles each carrier from a snapshot of `m_carriers` values. It collects the carrier's
        /// planes and requests more of the first carrier-group type until their portage reaches
        /// `m_carrier_portage` or a request yields nothing. It then runs a placement pass, a return
        /// pass and the carrier's own move. A final pass brings planes to the carrier's new square.
        /// The method returns false only after a sighting and true once every carrier is handled.
        /// </summary>
        private bool ProcessCarriers()
        {
            List<SAIUnit> carriers = new List<SAIUnit>(m_carriers.Values);

            while (carriers.Count > 0)
            {
                SAIUnit ecc = carriers[0];
                carriers.RemoveAt(0);

                List<SAIUnit> planes = new List<SAIUnit>();

                GetCarrierUnits(ecc.unit_.gid_, planes);

                int currentSize = 0;
                for (int p = 0; p < planes.Count; p++)
                {
                    SAIUnit plane = planes[p];
                    currentSize += plane.unit_.entry_.portage();
                }
                Dictionary<uint, SAIUnit> dnu = new Dictionary<uint, SAIUnit>();
                int req_res = 0;
                // Example: `m_carrier_portage` 4 and two planes of portage 1 give currentSize 2,
                // so up to two more requests are made; an empty type list or a null unit stops
                // early.
                while (currentSize < m_carrier_portage)
                {
                    List<string> plane_types = GetUnitTypes(SAIAType.SAI_UT_CARRIER_GROUP);
                    if (plane_types.Count > 0)
                    {
                        // req_res and dnu carry state from one request to the next for this carrier,
                        // and both start fresh for each carrier.
                        UM_Result umr = UM_RequestUnit("ProcessCarriers", plane_types[0], true, SAIConstants.NO_LM, false, ecc.unit_.getLoc(),req_res,dnu, basicRange);
                        SAIUnit newPlane = umr.saiu_;
                        req_res = umr.res_;
                        if (newPlane != null)
                        {
                            currentSize += newPlane.unit_.entry_.portage();
                            // Tagging the new plane with the carrier group type and the carrier's
                            // gid lets GetCarrierUnits find it on later calls.
                            newPlane.m_mission_type = SAIMTypes.SAI_CARRIER_GROUP;
                            newPlane.m_mission_ref_id = ecc.unit_.gid_;
                            planes.Add(newPlane);
                            continue;
                        }
                    }
                    break;
                }
                List<SAIUnit> msus = new List<SAIUnit>();
                foreach (SAIUnit ms in planes)
                {
                    // Only planes that are hosted (`host_` nonzero) and have moves left act here.
                    // One away from the carrier is sent to it. One already at the carrier picks a
                    // random direction 0..7 and tries offsets from its full move count down to 1,
                    // taking the first on-map square that is not a city it owns. Example: 3 moves
                    // tries offsets 3, 2, then 1 times `XDir(r)`,`YDir(r)`. If none fits, no new
                    // order is given.
                    if (ms.unit_.host_ != 0 && ms.unit_.rmvs_ > 0)
                    {
                        if (!ms.unit_.getLoc().areEqual(ecc.unit_.getLoc()))
                            GiveMoveToOrders(ms, ecc.unit_.getLoc(), false, "ProcessCarriers - 1");
                        else
                        {
                            int r = random_.nextInt(8);
                            int move = ms.unit_.rmvs_;
                            for (int x = move; x > 0; x--)
                            {
                                CLoc loc = mapUtil_.getLocationFromAdjustment(ecc.unit_.getLoc(), x * CMapUtil.XDir(r), x * CMapUtil.YDir(r));
                                if (loc != null)
                                {
                                    CUnit ch = getHostAtLoc(loc, "L", 0);
                                    if (ch == null || !(ch.entry_.isCity() && ch.owner_ == position_))
                                    {
                                        GiveMoveToOrders(ms, loc, false, "ProcessCarriers - 2");
                                        break;
                                    }
                                }
                            }
                        }
                        // Planes that report "UD", "UDA" or "NP", or whose send-home after "MOR"
                        // reports "UD" or "UDA", are collected and removed after the loop.
                        string code = ExecuteUnitOrders(ms);
                        if (SightingCode(code))
                        {
                            while (!EngageReactions(ms.unit_.gid_))
                            { }
                            return false;
                        }
                        switch (code)
                        {
                            case "UD":
                            case "UDA":
                                msus.Add(ms);
                                continue;

                            case "MOR":
                                code = SendHome(ms.unit_.gid_, true);
                                if (code == "UD" || code == "UDA")
                                {
                                    msus.Add(ms);
                                    continue;
                                }
                                break;

                            case "NP":
                                UnassignUnit(ms);
                                msus.Add(ms);
                                continue;

                            default:
                                continue;
                        }
                    }
                }
                // Removal waits until after the foreach because changing planes while enumerating
                // it would break the enumerator.
                while (msus.Count > 0)
                {
                    SAIUnit ud = msus[0];
                    msus.RemoveAt(0);
                    planes.Remove(ud);
                }
                foreach (SAIUnit sus in planes)
                {
                    // Planes with zero `rmvr_` and moves left are ordered back to the carrier's
                    // square, with the same result handling as the pass above.
                    if (sus.unit_.rmvr_ == 0 && sus.unit_.rmvs_ > 0)
                    {
                        string code = GiveMoveToOrders(sus, ecc.unit_.getLoc(), true, "ProcessCarriers - 3");
                        if (SightingCode(code))
                        {
                            while (!EngageReactions(sus.unit_.gid_))
                            { }
                            return false;
                        }
                        switch (code)
                        {
                            case "UD":
                            case "UDA":
                                msus.Add(sus);
                                continue;

                            case "MOR":
                                code = SendHome(sus.unit_.gid_, true);
                                if (code == "UD" || code == "UDA")
                                {
                                    msus.Add(sus);
                                    continue;
                                }
                                break;

                            case "NP":
                                UnassignUnit(sus);
                                msus.Add(sus);
                                continue;

                            default:
                                continue;
                        }
                    }
                }
                while (msus.Count > 0)
                {
                    SAIUnit ud = msus[0];
                    msus.RemoveAt(0);
                    planes.Remove(ud);
                }

                // Runs once, since every path reaches a break. A carrier under repair gets no
                // orders and is not executed. One needing repair is sent home. Otherwise it
                // escorts its reference unit, choosing a new escort target if none resolves, or
                // explores if there is still none.
                while (true)
                {
                    if (IsRepairing(ecc))
                    {
                        break;
                    }
                    else if (NeedsRepair(ecc))
                    {
                        SendHome(ecc.unit_.gid_, false);
                    }
                    else
                    {
                        SAIUnit cu = null;
                        // On a carrier, `m_mission_ref_id` holds the gid of the unit it escorts; 0
                        // means none.
                        if (ecc.m_mission_ref_id != 0)
                            cu = SAIGetAnyUnitById(ecc.m_mission_ref_id);
                        if (cu == null)
                        {
                            SelectCarrierEscort(ecc);
                        }
                        if (ecc.m_mission_ref_id != 0)
                            GiveEscortOrders(ecc.unit_.gid_, ecc.m_mission_ref_id, false);
                        else
                            SetExplore(ecc.unit_.gid_, false);
                    }
                    string code = ExecuteUnitOrders(ecc);
                    // If the carrier's move reports "UD" or "UDA", planes is cleared so the final
                    // pass does not call its planes back to it.
                    if (code == "UD" || code == "UDA")
                    {
                        while (planes.Count > 0)
                            planes.RemoveAt(0);
                    }
                    break;
                }

                // Runs after the carrier has moved, so planes with moves left are recalled to its
                // current square.
                foreach (SAIUnit rp in planes)
                {
                    if (rp.unit_.rmvs_ > 0 && !rp.unit_.getLoc().areEqual(ecc.unit_.getLoc()))
                    {
                        string code = GiveMoveToOrders(rp, ecc.unit_.getLoc(), true, "ProcessCarriers - 4");

                        if (SightingCode(code))
                        {
                            while (!EngageReactions(rp.unit_.gid_))
                            { }
                            return false;
                        }
                        switch (code)
                        {
                            case "UD":
                            case "UDA":
                                msus.Add(rp);
                                continue;

                            case "MOR":
                                code = SendHome(rp.unit_.gid_, true);
                                if (code == "UD" || code == "UDA")
                                {
                                    msus.Add(rp);
                                    continue;
                                }
                                break;

                            case "NP":
                                UnassignUnit(rp);
                                msus.Add(rp);
                                continue;

                            default:
                                continue;
                        }
                    }
                }
                while (msus.Count > 0)
                {
                    SAIUnit ud = msus[0];
                    msus.RemoveAt(0);
                    planes.Remove(ud);
                }
            }
            return true;
        }

        /// <summary>
        /// Appends, without clearing the list first, every own unit tagged carrier group whose
        /// reference id equals the given carrier gid.
        /// </summary>
        private void GetCarrierUnits(uint cuid, List<SAIUnit> planes)
        {
            foreach (CUnit u in units_)
            {
                SAIUnit sau = SAIGetAnyUnitById(u.gid_);
                if (sau.m_mission_type == SAIMTypes.SAI_CARRIER_GROUP && cuid == sau.m_mission_ref_id)
                    planes.Add(sau);
            }
        }

        /// <summary>
        /// Picks, by `getLocRange`, the nearest own unit of a carrier-escort type that stands on
        /// land of the mass returned for the carrier's location and that no carrier already
        /// references. Ties keep the first unit in `units_`. If no unit qualifies, the reference is
        /// set to 0. With no escort types or no land mass, it returns early and leaves the old
        /// reference as it was.
        /// </summary>
        private void SelectCarrierEscort(SAIUnit a_carrier)
        {
            List<string> escort_types = GetUnitTypes(SAIAType.SAI_UT_CARRIER_ESCORTS);
            if (escort_types.Count == 0)
                return;

            LandMass lm = LocBelongsToSM(a_carrier.unit_.getLoc());
            if (lm == null)
                return;

            int distance = int.MaxValue;
            uint closest = 0;
            foreach (CUnit cu in units_)
            {
               if (TypeIsIn(cu.utype_, escort_types) && lm.HasLand(cu.getLoc()) && NoCarrierAssigned(cu.gid_))
                {
                    int locrng = mapUtil_.getLocRange(a_carrier.unit_.getLoc(), cu.getLoc());
                    if (locrng < distance)
                    {
                        closest = cu.gid_;
                        distance = locrng;
                    }
                }
            }
            a_carrier.m_mission_ref_id = closest;
        }

        /// <summary>
        /// True when no carrier in `m_carriers`, including the one asking, holds this gid as its
        /// reference id.
        /// </summary>
        private bool NoCarrierAssigned(uint uid)
        {
            foreach (SAIUnit su in m_carriers.Values)
            {
                if (su.m_mission_ref_id == uid)
                    return false;
            }
            return true;
        }

    }
}
