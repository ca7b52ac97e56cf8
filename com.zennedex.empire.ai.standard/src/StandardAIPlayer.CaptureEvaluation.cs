/*
 * Plans capture missions against enemy-owned and neutral objectives, and drives the early
 * exploration and transport build-up. EvaluateBothCaptures resets every mission from
 * m_neutral_caps and m_enemy_caps and files it into per-landmass onshore groups or keyed offshore
 * groups. It then assigns units in ordered passes: onshore attackers and support, offshore
 * transports and support, rally-point missions, and a second top-up pass, adding up loss_count and
 * mission_count on objective landmasses along the way. When no onshore group and no remote target
 * remain, every stored mission goes through ScrubCaptureMission, which releases its units and sets
 * m_process_flip. EarlyExploreCheck uses the m_early_start and post_early_start flags to request
 * an early transport, explorers and conquest units, then waits for a transport to exist.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.ai.standard.mass;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.ai.standard.defs;
using com.zennedex.empire.ai.standard.common;

namespace com.zennedex.empire.ai.standard
{
    public partial class StandardAIPlayer : AIPlayerData
    {
        //New and improved capture logic
        private void EvaluateBothCaptures()
        {
            //build the lists of all targets and rally points
            BuildCaptureTargets();
            //create our sort table
            Dictionary<LandMass, List<CaptureMission>> land_missions = new Dictionary<LandMass, List<CaptureMission>>();
            //create our offshore missions dictionary
            Dictionary<uint, List<CaptureMission>> offshore_missions = new Dictionary<uint, List<CaptureMission>>();

            //initial scoring and sorting phase
            //neutral target setup
            foreach (List<CaptureMission> cm_list in m_neutral_caps.Values)
            {
                // Every mission starts unprocessed; below, m_processed is set true only for
                // rally-point missions that end up with no attackers for transport.
                foreach (CaptureMission cm in cm_list)
                {
                    cm.m_processed = false;
                    SortLandOrOffshore(cm, land_missions, offshore_missions);
                    //preassign loss counts
                    LandMass lm = GetLandMass(cm.objective.m_lm_id);
                    // The landmass tallies are zeroed inside these setup loops so that every reset
                    // happens before any pass adds to them; a landmass holding several objectives
                    // is simply zeroed more than once.
                    lm.loss_count = 0;
                    lm.mission_count = 0;
                }
            }
            //enemy target setup
            foreach (List<CaptureMission> cm_list in m_enemy_caps.Values)
            {
                foreach (CaptureMission cm in cm_list)
                {
                    // Same setup as the neutral loop; later passes treat a mission as enemy purely
                    // by objective_owner != -1, not by the dictionary it came from.
                    cm.m_processed = false;
                    SortLandOrOffshore(cm, land_missions, offshore_missions);
                    //preassign loss counts
                    LandMass lm = GetLandMass(cm.objective.m_lm_id);
                    lm.loss_count = 0;
                    lm.mission_count = 0;
                }
            }

            //landmass processing.
            Dictionary<int, int> onshore_att_prod_counts;
            // Production tallies shared by all OnShoreAssign and OffShoreAssignments calls, so
            // requests made for one mission carry over to the next; the additional-unit helpers in
            // the second pass do not receive them.
            Dictionary<int, int> tr_prod_counts;
            Dictionary<int, int> offshore_att_prod_counts;
            onshore_att_prod_counts = new Dictionary<int, int>();
            tr_prod_counts = new Dictionary<int, int>();
            offshore_att_prod_counts = new Dictionary<int, int>();

            //offshore targets will be obtained from the land_missions dictionary
            foreach (List<CaptureMission> cm_list in land_missions.Values)
            {
                //sort by origin proximity
                List<CaptureMission> o_sorted_cm_list = new List<CaptureMission>(cm_list);
                // A copy is sorted so the group stored in land_missions keeps its order; missions
                // are served in OriginMissionSorter order, built from m_capital_loc and mapUtil_,
                // so earlier missions are handled first.
                o_sorted_cm_list.Sort(new OriginMissionSorter(m_capital_loc, mapUtil_));

                // First of three passes over the group: every mission in it is given attackers
                // before any of them is given air or land support.
                for (int i = 0; i < o_sorted_cm_list.Count; i++)
                {
                    CaptureMission cm = o_sorted_cm_list[i];
                    //all of the land targets need at least one unit; enemy targets need a sentry; neutral targets need the defined scout
                    if (cm.objective_owner != -1)
                    {
                        OnShoreAssign(cm, onshore_att_prod_counts, GetNumEnemyAttackers(false), SAIMTypes.SAI_ENEMY_CAP_ATT, SAIAType.SAI_UT_ENEMY_CAP_ATT);
                    }
                    else
                    {
                        OnShoreAssign(cm, onshore_att_prod_counts, GetNumNeutralAttackers(false), SAIMTypes.SAI_NEUTRAL_CAP_ATT, SAIAType.SAI_UT_NEUT_CAP_ATT);
                    }
                    // The mission's losses and one mission are added to its objective landmass;
                    // two missions with 1 and 3 losses on the same landmass leave loss_count 4 and
                    // mission_count 2.
                    LandMass lm = GetLandMass(cm.objective.m_lm_id);
                    lm.loss_count += cm.m_losses;
                    lm.mission_count++;
                }

                for (int i = 0; i < o_sorted_cm_list.Count; i++)
                {
                    // Neutral targets and targets that got no attackers in the first pass receive
                    // no air support.
                    CaptureMission cm = o_sorted_cm_list[i];
                    //add the air support for enemy targets
                    if (cm.objective_owner != -1 && cm.attackers.Count > 0) //ignore neutral targets for air support
                    {
                        // Air support is sized at twice the attacker count minus what is already
                        // attached, floored at zero: 3 attackers with 1 unit already in air_supp
                        // asks for 5 more; 2 attackers with 6 already asks for none.
                        int num_air_supp = (cm.attackers.Count * 2) - cm.air_supp.Count;
                        if (num_air_supp < 0) num_air_supp = 0;
                        List<string> air_support_units = GetUnitTypes(SAIAType.SAI_UT_ENEMY_CAP_AIR_SUPPORT);

                        // An empty dictionary is passed to every request in this loop.
                        Dictionary<uint, SAIUnit> null_saius = new Dictionary<uint, SAIUnit>();
                        // Each success uses one slot; a null unit means that type could not be
                        // supplied, so it is dropped and the next type tried, which ends the loop
                        // once slots or types run out.
                        while ((num_air_supp > 0) && (air_support_units.Count > 0))
                        {
                            int result = 0;
                            // The request is made from cm.ct.sref_lm_id toward the objective
                            // location with basicRange; only saiu_ drives the loop, and res_ is
                            // stored but not read afterwards.
                            UM_Result urs = UM_RequestUnit("EvalBothCaptures1", air_support_units[0], true, cm.ct.sref_lm_id, true, cm.objective_loc, result, null_saius, basicRange);
                            result = urs.res_;
                            SAIUnit air_supp = urs.saiu_;
                            if (air_supp != null)
                            {
                                // Tagging the unit with the support mission type and the
                                // objective_uid ties it to this mission.
                                air_supp.m_mission_type = SAIMTypes.SAI_ENEMY_CAP_AIR_SUPPORT;
                                air_supp.m_mission_ref_id = cm.objective_uid;
                                cm.air_supp.Add(air_supp);
                                num_air_supp--;
                            }
                            else
                            {
                                //remove the unit from the list
                                air_support_units.RemoveAt(0);
                            }
                        }
                    }
                }

                //add land support - for enemy targets that have attackers
                for (int i = 0; i < o_sorted_cm_list.Count; i++)
                {
                    CaptureMission cm = o_sorted_cm_list[i];
                    // Land support follows the air support rule: enemy objectives only, and only
                    // when the first pass gave them attackers.
                    if (cm.objective_owner != -1 && cm.attackers.Count > 0)
                    {
                        // Same sizing as air support, counted against land_supp: 2 attackers with
                        // no land support yet asks for 4.
                        int num_land_supp = (cm.attackers.Count * 2) - cm.land_supp.Count;
                        if (num_land_supp < 0) num_land_supp = 0;
                        List<string> land_support_units = GetUnitTypes(SAIAType.SAI_UT_ENEMY_CAP_LAND_SUPPORT);
                        Dictionary<uint, SAIUnit> null_saius = new Dictionary<uint, SAIUnit>();
                        // Exits as in the air loop, when the quota is met or every land support
                        // type has failed once.
                        while ((num_land_supp > 0) && (land_support_units.Count > 0))
                        {
                            int result = 0;
                            UM_Result urs = UM_RequestUnit("EvalBothCaptures2", land_support_units[0], true, cm.ct.sref_lm_id, true, cm.objective_loc, result, null_saius, basicRange);
                            SAIUnit land_supp = urs.saiu_;
                            result = urs.res_;
                            if (land_supp != null)
                            {
                                land_supp.m_mission_type = SAIMTypes.SAI_ENEMY_CAP_LAND_SUPPORT;
                                land_supp.m_mission_ref_id = cm.objective_uid;
                                cm.land_supp.Add(land_supp);
                                num_land_supp--;
                            }
                            else
                            {
                                //remove the unit from the list
                                land_support_units.RemoveAt(0);
                            }
                        }
                    }
                }
            }

            //offshore target handling
            //build the offshore target list
            List<CaptureMission> sorted_remote_targets = new List<CaptureMission>();
            // Offshore missions that already hold units become ready remote targets; those with
            // none wait in remote_rally under the key they had in offshore_missions.
            Dictionary<uint, List<CaptureMission>> remote_rally = new Dictionary<uint, List<CaptureMission>>();

            foreach (KeyValuePair<uint, List<CaptureMission>> kvp in offshore_missions)
            {
                List<CaptureMission> cap_msn_list_val = kvp.Value;
                for (int i = 0; i < cap_msn_list_val.Count; i++)
                {
                    CaptureMission cm = cap_msn_list_val[i];
                    if (cm.NumUnits() > 0)
                    {
                        sorted_remote_targets.Add(cm);
                    }
                    else
                    {
                        List<CaptureMission> rally_lm_msn_list = null;
                        // The list for a rally key is created on first use.
                        if (remote_rally.ContainsKey(kvp.Key)) rally_lm_msn_list = remote_rally[kvp.Key];
                        else
                        {
                            rally_lm_msn_list = new List<CaptureMission>();
                            remote_rally.Add(kvp.Key, rally_lm_msn_list);
                        }
                        rally_lm_msn_list.Add(cm);
                    }
                }
            }

            // Ready remote targets are served in TRProximitySorter order, which uses mapUtil_.
            sorted_remote_targets.Sort(new TRProximitySorter(mapUtil_));
            foreach (CaptureMission cm in sorted_remote_targets)
            {
                //add to the land mass
                LandMass lm = GetLandMass(cm.objective.m_lm_id);
                // Remote targets add their losses and one mission to the objective landmass just
                // as onshore missions did.
                lm.loss_count += cm.m_losses;
                lm.mission_count++;
                //release the rally points
                if (cm.objective_owner != -1)
                {
                    // Enemy offshore missions get transports and attackers to carry, then land and
                    // naval support sized by NumOffshoreSupport and NumNavalSupport, with the
                    // shared production tallies still growing.
                    OffShoreAssignments(cm, offshore_att_prod_counts, tr_prod_counts, GetNumEnemyTransports(false), GetNumEnemyAttackers(false),
                                         SAIMTypes.SAI_ENEMY_CAP_TR, SAIAType.SAI_UT_ENEMY_CAP_TR, SAIMTypes.SAI_ENEMY_CAP_ATT4TR,
                                         SAIAType.SAI_UT_ENEMY_CAP_ATT4TR);
                    OffShoreLandSupport(cm, NumOffshoreSupport(false), SAIMTypes.SAI_ENEMY_CAP_LAND_SUPPORT_4TR, SAIAType.SAI_UT_ENEMY_CAP_LAND_SUPPORT);
                    OffShoreNavalSupport(cm, NumNavalSupport(false), SAIMTypes.SAI_ENEMY_CAP_SEA_SUPPORT, SAIAType.SAI_UT_ENEMY_CAP_SEA_SUPPORT);
                }
                else
                {
                    // Neutral offshore missions get transports and attackers only; the transport
                    // count comes from m_neut_transports_reg, and no support is added.
                    OffShoreAssignments(cm, offshore_att_prod_counts, tr_prod_counts, m_neut_transports_reg, GetNumNeutralAttackers(false),
                                         SAIMTypes.SAI_NEUTRAL_CAP_TR, SAIAType.SAI_UT_NEUT_CAP_TR, SAIMTypes.SAI_NEUTRAL_CAP_ATT4TR, 
                                         SAIAType.SAI_UT_NEUT_CAP_ATT4TR);
                }
            }

            //now start working the rally points
            foreach (List<CaptureMission> cm_list in remote_rally.Values)
            {
                // Each rally list is ordered so its head is the mission served first.
                cm_list.Sort(new OriginMissionSorter(m_capital_loc, mapUtil_));
            }
            // First rally pass: each iteration hands out at most one mission per rally key, and
            // only when ClearMissionOnLandMass approves the landmass of the sighting stored under
            // that key.
            bool rp_pass = true;
            while (rp_pass)
            {
                rp_pass = false;
                List<CaptureMission> allocated_cms = new List<CaptureMission>();
                foreach (KeyValuePair<uint, List<CaptureMission>> kvp in remote_rally)
                {
                    // The rally key is looked up as a sighting id, and that sighting's landmass is
                    // the one whose mission_count rises when a mission is allocated.
                    SAISighting saiu = SAIGetAnySightingById(kvp.Key);
                    LandMass rp_lm = GetLandMass(saiu.m_lm_id);
                    List<CaptureMission> cap_msn_list = kvp.Value;
                    if (cap_msn_list.Count > 0)
                    {

                        {
                            if (ClearMissionOnLandMass(rp_lm))
                            {
                                CaptureMission cm = cap_msn_list[0];
                                cap_msn_list.RemoveAt(0);
                                allocated_cms.Add(cm);
                                rp_lm.mission_count++;
                                // rp_pass is set only here, when a list still holds missions after
                                // its head is taken; a mission filed back further down does not by
                                // itself cause another pass.
                                if (cap_msn_list.Count > 0) rp_pass = true;
                            }
                        }
                    }
                }
                if (allocated_cms.Count > 0)
                {
                    //sort by origin
                    allocated_cms.Sort(new OriginMissionSorter(m_capital_loc, mapUtil_));
                    while (allocated_cms.Count > 0)
                    {
                        CaptureMission cm = allocated_cms[0];
                        allocated_cms.RemoveAt(0);
                        //add to the land mass
                        LandMass lm = GetLandMass(cm.objective.m_lm_id);
                        lm.loss_count += cm.m_losses;
                        lm.mission_count++;
                        if (cm.objective_owner != -1)
                        {
                            OffShoreAssignments(cm, offshore_att_prod_counts, tr_prod_counts, GetNumEnemyTransports(false), GetNumEnemyAttackers(false),
                                                 SAIMTypes.SAI_ENEMY_CAP_TR, SAIAType.SAI_UT_ENEMY_CAP_TR, SAIMTypes.SAI_ENEMY_CAP_ATT4TR,
                                                 SAIAType.SAI_UT_ENEMY_CAP_ATT4TR);
                            // Rally-point enemy missions use fixed support counts, 2 land and 1
                            // naval, in place of NumOffshoreSupport and NumNavalSupport.
                            OffShoreLandSupport(cm, 2, SAIMTypes.SAI_ENEMY_CAP_LAND_SUPPORT_4TR, SAIAType.SAI_UT_ENEMY_CAP_LAND_SUPPORT);
                            OffShoreNavalSupport(cm, 1, SAIMTypes.SAI_ENEMY_CAP_SEA_SUPPORT, SAIAType.SAI_UT_ENEMY_CAP_SEA_SUPPORT);
                        }
                        else
                        {
                            OffShoreAssignments(cm, offshore_att_prod_counts, tr_prod_counts, m_neut_transports_reg, GetNumNeutralAttackers(false),
                                                 SAIMTypes.SAI_NEUTRAL_CAP_TR, SAIAType.SAI_UT_NEUT_CAP_TR, SAIMTypes.SAI_NEUTRAL_CAP_ATT4TR,
                                                 SAIAType.SAI_UT_NEUT_CAP_ATT4TR);
                        }

                        // A mission that gained units joins the remote targets and so gets the
                        // second-pass top-up below.
                        if (cm.NumUnits() > 0)
                        {
                            sorted_remote_targets.Add(cm);
                        }
                        else
                        {
                            // Missions that still have no units go back into remote_rally under
                            // their rally key, which is their objective_uid (SortLandOrOffshore
                            // files them so).
                            remote_rally[cm.objective_uid].Add(cm);
                        }
                        //treat like the remote targets
                    }
                }
            }

            //second attack and transport pass
            //onshore addition att
            //sort by origin proximity
            foreach (List<CaptureMission> cm_list in land_missions.Values)
            {
                List<CaptureMission> o_sorted_cm_list = new List<CaptureMission>(cm_list);
                // Second pass: each onshore mission, in origin order, may get more attackers; here
                // the count getters are called with true, where the first pass used false.
                o_sorted_cm_list.Sort(new OriginMissionSorter(m_capital_loc, mapUtil_));
                while (o_sorted_cm_list.Count > 0)
                {
                    CaptureMission cm = o_sorted_cm_list[0];
                    o_sorted_cm_list.RemoveAt(0);
                    if (cm.objective_owner != -1)
                        OnShoreAdditionalAtt(cm, GetNumEnemyAttackers(true), SAIMTypes.SAI_ENEMY_CAP_ATT, SAIAType.SAI_UT_ENEMY_CAP_ATT);
                    else
                        OnShoreAdditionalAtt(cm, GetNumNeutralAttackers(true), SAIMTypes.SAI_NEUTRAL_CAP_ATT, SAIAType.SAI_UT_NEUT_CAP_ATT);
                }
            }
            //now check offshore targets
            foreach (CaptureMission cm in sorted_remote_targets)
            {
                // Enemy remote targets get onshore attackers, extra transports, attackers to carry
                // and both kinds of support; neutral ones get only the two attacker top-ups.
                if (cm.objective_owner != -1)
                {
                    OnShoreAdditionalAtt(cm, GetNumEnemyAttackers(true), SAIMTypes.SAI_ENEMY_CAP_ATT, SAIAType.SAI_UT_ENEMY_CAP_ATT);
                    OffShoreAdditionalTr(cm, GetNumEnemyTransports(true), SAIMTypes.SAI_ENEMY_CAP_TR, SAIAType.SAI_UT_ENEMY_CAP_TR);
                    OffShoreAdditionalAtt(cm, GetNumEnemyAttackers(true), SAIMTypes.SAI_ENEMY_CAP_ATT4TR, SAIAType.SAI_UT_ENEMY_CAP_ATT4TR);
                    OffShoreLandSupport(cm, NumOffshoreSupport(true), SAIMTypes.SAI_ENEMY_CAP_LAND_SUPPORT_4TR, SAIAType.SAI_UT_ENEMY_CAP_LAND_SUPPORT);
                    OffShoreNavalSupport(cm, NumNavalSupport(true), SAIMTypes.SAI_ENEMY_CAP_SEA_SUPPORT, SAIAType.SAI_UT_ENEMY_CAP_SEA_SUPPORT);
                }
                else
                {
                    OnShoreAdditionalAtt(cm, GetNumNeutralAttackers(true), SAIMTypes.SAI_NEUTRAL_CAP_ATT, SAIAType.SAI_UT_NEUT_CAP_ATT);
                    OffShoreAdditionalAtt(cm, GetNumNeutralAttackers(true), SAIMTypes.SAI_NEUTRAL_CAP_ATT4TR, SAIAType.SAI_UT_NEUT_CAP_ATT4TR);
                }
            }

            //rally point processing
            //first sort the rally point lists
            foreach (List<CaptureMission> rp_list in remote_rally.Values)
            {
                // The lists are sorted again because the first rally pass may have appended
                // missions at their tails.
                rp_list.Sort(new OriginMissionSorter(m_capital_loc, mapUtil_));
            }

            //now work the rally point missions
            rp_pass = true;
            // Second rally pass: unlike the first, it takes the head of every non-empty list with
            // no ClearMissionOnLandMass check, and nothing taken here goes back into remote_rally.
            while (rp_pass)
            {
                rp_pass = false;
                //build a combined list of missions
                List<CaptureMission> all_cms = new List<CaptureMission>();
                foreach (List<CaptureMission> cms in remote_rally.Values)
                {
                    if (cms.Count > 0)
                    {
                        CaptureMission cm = cms[0];
                        cms.RemoveAt(0);
                        all_cms.Add(cm);
                        //see if we need another pass
                        if (cms.Count > 0) rp_pass = true;
                    }
                }
                if (all_cms.Count > 0)
                {
                    //sort by origin
                    all_cms.Sort(new OriginMissionSorter(m_capital_loc, mapUtil_));
                    while (all_cms.Count > 0)
                    {
                        CaptureMission cm = all_cms[0];
                        all_cms.RemoveAt(0);
                        if (cm.objective_owner != -1)
                        {
                            // Attackers for transport are requested first; a mission that still
                            // has no units afterwards is marked processed and gets nothing more.
                            OffShoreAdditionalAtt(cm, GetNumEnemyAttackers(false), SAIMTypes.SAI_ENEMY_CAP_ATT4TR, SAIAType.SAI_UT_ENEMY_CAP_ATT4TR);
                            if (cm.NumUnits() > 0)
                            {
                                OffShoreAdditionalTr(cm, GetNumEnemyTransports(false), SAIMTypes.SAI_ENEMY_CAP_TR, SAIAType.SAI_UT_ENEMY_CAP_TR);
                                OnShoreAdditionalAtt(cm, GetNumEnemyAttackers(false), SAIMTypes.SAI_ENEMY_CAP_ATT, SAIAType.SAI_UT_ENEMY_CAP_ATT);
                                // The mission is kept only if it also got a transport: it then
                                // gets 2 land and 1 naval support and joins sorted_remote_targets;
                                // without one, ClearUnitsFromMission releases whatever it had
                                // gathered.
                                if (cm.NumTransports() > 0)
                                {
                                    OffShoreLandSupport(cm, 2, SAIMTypes.SAI_ENEMY_CAP_LAND_SUPPORT_4TR, SAIAType.SAI_UT_ENEMY_CAP_LAND_SUPPORT);
                                    OffShoreNavalSupport(cm, 1, SAIMTypes.SAI_ENEMY_CAP_SEA_SUPPORT, SAIAType.SAI_UT_ENEMY_CAP_SEA_SUPPORT);
                                    sorted_remote_targets.Add(cm);
                                }
                                else ClearUnitsFromMission(cm);
                            }
                            else cm.m_processed = true;

                        }
                        else
                        {
                            // Neutral rally missions follow the same steps with no support, taking
                            // their transport count from m_neut_transports_reg.
                            OffShoreAdditionalAtt(cm, GetNumNeutralAttackers(false), SAIMTypes.SAI_NEUTRAL_CAP_ATT4TR,
                                                   SAIAType.SAI_UT_NEUT_CAP_ATT4TR);
                            if (cm.NumUnits() > 0)
                            {
                                OffShoreAdditionalTr(cm, m_neut_transports_reg, SAIMTypes.SAI_NEUTRAL_CAP_TR,
                                                      SAIAType.SAI_UT_NEUT_CAP_TR);
                                OnShoreAdditionalAtt(cm, GetNumNeutralAttackers(false), SAIMTypes.SAI_NEUTRAL_CAP_ATT,
                                                      SAIAType.SAI_UT_NEUT_CAP_ATT);
                                if (cm.NumTransports() > 0)
                                {
                                    sorted_remote_targets.Add(cm);
                                }
                                else ClearUnitsFromMission(cm);
                            }
                            else cm.m_processed = true;
                        }
                    }
                }
            }



            //set capturing if there are still missions 
            bool do_caps = sorted_remote_targets.Count > 0 ||
                land_missions.Count > 0;
            // Capturing goes on if any landmass group or remote target exists; when both are
            // empty, for example when every mission was offshore and none got units, all stored
            // missions are scrubbed.
            if (!do_caps)
            {
                //scrub out missions that have not been committed
                foreach (List<CaptureMission> cm_list in m_enemy_caps.Values)
                {
                    // The loop relies on ScrubCaptureMission removing this head from this very
                    // list, so each call shortens it; the emptied lists are then cleared from the
                    // dictionary.
                    while (cm_list.Count > 0)
                    {
                        CaptureMission cm = cm_list[0];
                        ScrubCaptureMission(cm);
                    }
                }
                m_enemy_caps.Clear();
                foreach (List<CaptureMission> cm_list in m_neutral_caps.Values)
                {
                    while (cm_list.Count > 0)
                    {
                        CaptureMission cm = cm_list[0];
                        ScrubCaptureMission(cm);
                    }
                }
                m_neutral_caps.Clear();
            }
        }


        /// <summary>
        /// Removes the mission from each list in both dictionaries where it appears, then releases
        /// its units and sets m_process_flip; callers may loop on the head of one of those lists
        /// because it is removed here.
        /// </summary>
        private void ScrubCaptureMission(CaptureMission cm)
        {
            foreach (List<CaptureMission> cm_list in m_neutral_caps.Values)
            {
                for (int i = 0; i < cm_list.Count; i++)
                {
                    if (cm == cm_list[i])
                    {
                        // Breaking after the first match removes one entry per list and avoids
                        // continuing the index loop over a list that has just shifted.
                        cm_list.RemoveAt(i);
                        break;
                    }
                }
            }
            foreach (List<CaptureMission> cm_list in m_enemy_caps.Values)
            {
                for (int i = 0; i < cm_list.Count; i++)
                {
                    if (cm == cm_list[i])
                    {
                        cm_list.RemoveAt(i);
                        break;
                    }
                }
            }
            // Units are released only after the mission has left both dictionaries.
            ClearUnitsFromMission(cm);
            m_process_flip = true;
        }

        /// <summary>
        /// Runs the early-game build sequence: once there are two cities, or a lone city on an
        /// explored landmass with early units, it requests an early transport and then explorers or
        /// conquest units; afterwards it keeps asking for conquest units until a unit of an early
        /// transport type exists.
        /// </summary>
        private void EarlyExploreCheck()
        {
            elogger_.info("earlyExploreCheck m_early_start: " + m_early_start + " post_early_start: " +
                post_early_start + " CityCount: " + m_cities.Count + " EXCount: " + m_explorers.Count + " m_primary_exp_done: " +
                m_primary_exp_done);

            //an early check - does the player have a single city and can make explorers
            //if he does, don't send an early transport
            if (!m_early_start)
            {
                // single_city becomes true only when primary exploration is done, the first city's
                // landmass is explored and holds exactly one city, and some owned unit is of an
                // early explorer or early conquest type.
                bool single_city = false;
                if (m_cities.Count > 0 && m_primary_exp_done)
                {
                    SAIUnit sai_city = m_cities[0];
                    LandMass lm = GetLandMass(sai_city.m_lm_id);
                    if (lm.IsExplored() && lm.m_cities.Count == 1)
                    {
                        List<string> explorer_str = GetUnitTypes(SAIAType.SAI_UT_EARLY_EX);
                        List<string> conquerer_str = GetUnitTypes(SAIAType.SAI_UT_EARLY_CQ);
                        foreach (CUnit unit in units_)
                        {
                            if (TypeIsIn(unit.entry_.utype(), explorer_str) || 
                                TypeIsIn(unit.entry_.utype(), conquerer_str))
                            {
                                single_city = true;
                                break;
                            }
                        }
                    }
                }

                elogger_.info(" single_city: " + single_city);

                // Needs a turn above 1 plus either two or more cities or the single_city case;
                // otherwise, with at least one city, the else branch below keeps feeding early
                // land units.
                if (curturn_ > 1 && ((m_cities.Count >= 2) | single_city))
                {
                    elogger_.info("Assigning Early Transport");
                    //first check if we already have an early transport
                    List<string> trans_str = GetUnitTypes(SAIAType.SAI_UT_EARLY_TR);

                    // Each early transport type is tried in turn: with nothing of that type
                    // planned at red priority a request is made, a none-available or make-no-more
                    // result drops the type, and any other result rechecks the same type; the loop
                    // ends on a nonzero count or when no types remain.
                    while (trans_str.Count > 0)
                    {
                        elogger_.info("Attempting: " + trans_str[0]);
                        int pcount = PM_GetProductionCount(trans_str[0], false, -1, SAIMTypes.SAI_RED_PRIORITY);
                        elogger_.info("Production Count for " + trans_str[0] + " is " + pcount);
                        if (pcount == 0)
                        {
                            int result = PM_ReqProduction("Assigning Early Transport", trans_str[0], false, -1, false, SAIMTypes.SAI_RED_PRIORITY);
                            if (result == SAIConstants.SAI_REQ_NONE_AVAIL || result == SAIConstants.SAI_REQ_MAKE_NO_MORE) trans_str.RemoveAt(0);
                        }
                        else
                        {
                            //we have someone in planning, so we are done
                            break;
                        }

                    }
                    // Both flags are set whether or not a transport was actually requested, so
                    // this branch runs only once and the post_early_start block below also runs on
                    // this same call.
                    m_early_start = true;
                    post_early_start = true;
                    elogger_.info("m_early_start && post_early_start now set");
                    //do a quick scan - do we have an explorer (i wouldn't expect this to be true but why not?)
                    //do we have two conqueror units?
                    bool have_explorer = false;
                    // Explorer presence is checked one type at a time by exact utype_ equality,
                    // dropping each type after its scan.
                    List<string> explr = GetUnitTypes(SAIAType.SAI_UT_EARLY_EX);
                    //pray we have at least one unit
                    while ((!have_explorer) && (explr.Count > 0))
                    {
                        foreach (CUnit unit in units_)
                        {
                            if (unit.utype_ == explr[0])
                            {
                                have_explorer = true;
                                break;
                            }
                        }
                        explr.RemoveAt(0);
                    }
                    if (!have_explorer)
                    {
                        elogger_.info("Do Not Have Exploration Unit");
                        // Explorer requests follow the transport loop's pattern but at yellow
                        // priority.
                        List<string> exps = GetUnitTypes(SAIAType.SAI_UT_EARLY_EX);

                        while (exps.Count > 0)
                        {
                            int pcount = PM_GetProductionCount(exps[0], false, -1, SAIMTypes.SAI_YELLOW_PRIORITY);
                            elogger_.info("Production Count for " + exps[0] + " is " + pcount);
                            if (pcount == 0)
                            {
                                int result = PM_ReqProduction("Need Explorer Unit", exps[0], false, -1, false, SAIMTypes.SAI_YELLOW_PRIORITY);
                                if (result == SAIConstants.SAI_REQ_NONE_AVAIL || result == SAIConstants.SAI_REQ_MAKE_NO_MORE) exps.RemoveAt(0);
                            }
                            else
                            {
                                //we have someone in planning, so we are done
                                break;
                            }

                        }
                    }
                    else
                    {
                        elogger_.info("Have Exploration Unit");
                        // With an explorer already present, conquest unit types are requested in
                        // the same way.
                        List<string> cqs = GetUnitTypes(SAIAType.SAI_UT_EARLY_CQ);
                        while (cqs.Count > 0)
                        {
                            int pcount = PM_GetProductionCount(cqs[0], false, -1, SAIMTypes.SAI_YELLOW_PRIORITY);
                            elogger_.info("Production Count for " + cqs[0] + " is " + pcount);
                            if (pcount == 0)
                            {
                                int result = PM_ReqProduction("Need Early Conquerer", cqs[0], false, -1, false, SAIMTypes.SAI_YELLOW_PRIORITY);
                                if (result == SAIConstants.SAI_REQ_NONE_AVAIL || result == SAIConstants.SAI_REQ_MAKE_NO_MORE) cqs.RemoveAt(0);
                            }
                            else
                            {
                                //we have someone in planning, so we are done
                                break;
                            }

                        }

                    }
                }
                //hold at the start to handle some early land units
                else if (m_cities.Count > 0)
                {
                    // Before the transport condition holds, each call requests one unit of the
                    // first explorer type if no explorer exists, otherwise one of the first
                    // conquest type, without checking the production count first.
                    bool have_explorer = false;
                    List<string> explr = GetUnitTypes(SAIAType.SAI_UT_EARLY_EX);
                    foreach (CUnit unit in units_)
                    {
                        if (TypeIsIn(unit.utype_, explr))
                        {
                            have_explorer = true;
                            break;
                        }
                    }
                    if (!have_explorer)
                    {
                        elogger_.info("Still need explorer unit");
                        if (explr.Count > 0)
                        {
                            PM_ReqProduction("EarlyExploreCheck needs explorer", explr[0], true, -1, true, SAIMTypes.SAI_YELLOW_PRIORITY);
                        }
                    }
                    else
                    {
                        elogger_.info("Need early conquest units");
                        List<string> cqs = GetUnitTypes(SAIAType.SAI_UT_EARLY_CQ);
                        if (cqs.Count > 0)
                        {
                            PM_ReqProduction("Need early conquest units", cqs[0], true, -1, true, SAIMTypes.SAI_YELLOW_PRIORITY);
                        }

                    }
                }
            }
            elogger_.info("!m_early_start check done");
            if (post_early_start)
            {
                elogger_.info("in post_early_start");
                //now we check if we produced our early transport
                List<string> trans_str = GetUnitTypes(SAIAType.SAI_UT_EARLY_TR);
                // Finding any unit of an early transport type ends the post-early phase, sets
                // m_first_tr_done, and returns before the final log line.
                foreach (CUnit unit in units_)
                {
                    if (TypeIsIn(unit.utype_, trans_str))
                    {
                        post_early_start = false;
                        m_first_tr_done = true;
                        elogger_.info("Early Transport Found");
                        return;
                    }
                }
                //no joy, see about building more early conquest units
                List<string> cqs = GetUnitTypes(SAIAType.SAI_UT_EARLY_CQ);
                // At most one conquest type is looked at per call: the loop breaks after the first
                // request whatever its result, or at once if that type is already in production.
                while (cqs.Count > 0)
                {
                    int pcount = PM_GetProductionCount(cqs[0], false, -1, SAIMTypes.SAI_YELLOW_PRIORITY);
                    elogger_.info("Producton Count For " + cqs[0] + " is " + pcount);
                    if (pcount == 0)
                    {
                        int result = PM_ReqProduction("Requesting Early Conquest Type", cqs[0], false, -1, false, SAIMTypes.SAI_YELLOW_PRIORITY);
                        if (result == SAIConstants.SAI_REQ_NONE_AVAIL || result == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                            cqs.RemoveAt(0);
                        break;

                    }
                    else
                        break;
                }
            }
            elogger_.info("post_early_start check Done");
        }
    }
}
