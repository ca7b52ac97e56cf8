/*
 * Keeps the standard AI's bookkeeping in step with the game as its own units and spotted units
 * appear, change and disappear, and decides how many explorers to field. removeUnit and removeSpot
 * take a departed unit or sighting out of the per-role registries, the capture mission rosters and
 * the reactor tables, then pass it on to AIPlayerData. addSpot, extraTerrainUpdate and
 * extraUnitUpdate record new sightings, revealed squares and neutral/owned flips in the land and
 * sea mass model and in m_neutral_caps and m_enemy_caps, which hold capture missions keyed by
 * target gid. Many of these steps set eval_missions or m_process_flip so that a later planning
 * pass re-plans. EvaluateExploration uses m_blank_count, which extraTerrainUpdate lowers as blank
 * squares are revealed, to size air, land, sea and ground explorer demand: it first draws existing
 * units through UM_RequestUnit, then counts and orders production.
 */
using System.Collections.Generic;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.ai.standard.common;
using com.zennedex.empire.ai.standard.mass;
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.common.util.xml;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.ai.common.cevent;
using com.zennedex.empire.ai.standard.defs;

namespace com.zennedex.empire.ai.standard
{
    public partial class StandardAIPlayer : AIPlayerData
    {
        /// <summary>
        /// Finds the AI wrapper for du and unhooks it from the registry its m_mission_type selects.
        /// It then charges a loss to any capture mission it served and drops missions that were
        /// staged from it if it was a city. Base removal is skipped for cities, and saiUnits_ is
        /// cleared last so every lookup above still finds the wrapper.
        /// </summary>
        public override void removeUnit(CUnit du)
        {
            // The result is dereferenced with no null check, so du must be a unit this player
            // already wraps.
            SAIUnit saiu = SAIGetAnyUnitById(du.gid_);
            CaptureMission cm = null;

            if (saiu.m_mission_type == SAIMTypes.SAI_CITY)
            {
                PM_RemoveCity(saiu);
            }

            // Each explorer kind keeps a counter that EvaluateExploration subtracts from its
            // demand. The counter is lowered even when the gid is missing from m_explorers.
            if (saiu.m_mission_type == SAIMTypes.SAI_EX_AIR)
            {
                m_exp_air--;
                if (m_explorers.ContainsKey(saiu.unit_.gid_))
                {
                    m_explorers.Remove(saiu.unit_.gid_);
                }
            }
            if (saiu.m_mission_type == SAIMTypes.SAI_EX_LAND)
            {
                m_exp_land--;
                if (m_explorers.ContainsKey(saiu.unit_.gid_))
                {
                    m_explorers.Remove(saiu.unit_.gid_);
                }
            }
            if (saiu.m_mission_type == SAIMTypes.SAI_EX_SEA)
            {
                m_exp_sea--;
                if (m_explorers.ContainsKey(saiu.unit_.gid_))
                {
                    m_explorers.Remove(saiu.unit_.gid_);
                }
            }
            if (saiu.m_mission_type == SAIMTypes.SAI_EX_GROUND)
            {
                m_exp_ground--;
                if (m_explorers.ContainsKey(saiu.unit_.gid_))
                {
                    m_explorers.Remove(saiu.unit_.gid_);
                }
            }
            // Transports are looked for in the neutral missions for the target first. cm ends up
            // as the last mission in that list whose transport vectors gave a true result.
            if (saiu.m_mission_type == SAIMTypes.SAI_NEUTRAL_CAP_TR || saiu.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_TR)
            {
                if (m_neutral_caps.ContainsKey(saiu.m_mission_ref_id))
                {
                    List<CaptureMission> missions = m_neutral_caps[saiu.m_mission_ref_id];

                    foreach (CaptureMission mission in missions)
                    {
                        if (ClearUnitFromVector(mission.att_transports, saiu))
                            cm = mission;
                        else if (ClearUnitFromVector(mission.stg_transports, saiu))
                            cm = mission;
                    }
                }
                // Enemy missions for the same ref id are searched only when no neutral mission
                // claimed the unit.
                if (cm == null && m_enemy_caps.ContainsKey(saiu.m_mission_ref_id))
                {
                    List<CaptureMission> missions = m_enemy_caps[saiu.m_mission_ref_id];

                    foreach (CaptureMission mission in missions)
                    {
                        if (ClearUnitFromVector(mission.att_transports, saiu))
                            cm = mission;
                        else if (ClearUnitFromVector(mission.stg_transports, saiu))
                            cm = mission;
                    }
                }
            }
            // Within each mission the else-if chain stops at the first attacker vector that gives
            // true for this unit.
            if (saiu.m_mission_type == SAIMTypes.SAI_NEUTRAL_CAP_ATT || saiu.m_mission_type == SAIMTypes.SAI_NEUTRAL_CAP_ATT4TR
                || saiu.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_ATT || saiu.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_ATT4TR)
            {
                if (m_neutral_caps.ContainsKey(saiu.m_mission_ref_id))
                {
                    List<CaptureMission> missions = m_neutral_caps[saiu.m_mission_ref_id];

                    foreach (CaptureMission mission in missions)
                    {
                        if (ClearUnitFromVector(mission.attackers, saiu))
                            cm = mission;
                        else if (ClearUnitFromVector(mission.att_for_tr, saiu))
                            cm = mission;
                        else if (ClearUnitFromVector(mission.att_for_stg, saiu))
                            cm = mission;
                    }
                }
                if (cm == null && m_enemy_caps.ContainsKey(saiu.m_mission_ref_id))
                {
                    List<CaptureMission> missions = m_enemy_caps[saiu.m_mission_ref_id];

                    foreach (CaptureMission mission in missions)
                    {
                        if (ClearUnitFromVector(mission.attackers, saiu))
                            cm = mission;
                        else if (ClearUnitFromVector(mission.att_for_tr, saiu))
                            cm = mission;
                        else if (ClearUnitFromVector(mission.att_for_stg, saiu))
                            cm = mission;
                    }
                }
            }
            // Air, land and sea support roles are looked for only in m_enemy_caps.
            if (saiu.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_AIR_SUPPORT)
            {
                if (m_enemy_caps.ContainsKey(saiu.m_mission_ref_id))
                {
                    List<CaptureMission> missions = m_enemy_caps[saiu.m_mission_ref_id];
                    foreach (CaptureMission mission in missions)
                    {
                        if (ClearUnitFromVector(mission.air_supp, saiu))
                            cm = mission;
                    }
                }
            }
            if (saiu.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_LAND_SUPPORT || saiu.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_LAND_SUPPORT_4TR)
            {
                if (m_enemy_caps.ContainsKey(saiu.m_mission_ref_id))
                {
                    List<CaptureMission> missions = m_enemy_caps[saiu.m_mission_ref_id];
                    foreach (CaptureMission mission in missions)
                    {
                        if (ClearUnitFromVector(mission.land_supp, saiu))
                            cm = mission;
                        else if (ClearUnitFromVector(mission.land_supp_for_stg, saiu))
                            cm = mission;
                        else if (ClearUnitFromVector(mission.land_supp_for_tr, saiu))
                            cm = mission;
                    }
                }
            }
            if (saiu.m_mission_type == SAIMTypes.SAI_ENEMY_CAP_SEA_SUPPORT)
            {
                if (m_enemy_caps.ContainsKey(saiu.m_mission_ref_id))
                {
                    List<CaptureMission> missions = m_enemy_caps[saiu.m_mission_ref_id];
                    foreach (CaptureMission mission in missions)
                    {
                        if (ClearUnitFromVector(mission.sea_supp, saiu))
                            cm = mission;
                    }
                }
            }
            // These registries are keyed by the unit's own gid. The ContainsKey guards make a
            // missing entry a no-op.
            if (saiu.m_mission_type == SAIMTypes.SAI_SATELLITE_WATCH || saiu.m_mission_type == SAIMTypes.SAI_SATELLITE_EXPLORE)
            {
                if (m_satellites.ContainsKey(saiu.unit_.gid_))
                    m_satellites.Remove(saiu.unit_.gid_);

            }
            if (saiu.m_mission_type == SAIMTypes.SAI_RES_FACILITY)
            {
                if (m_oil_facilities.ContainsKey(saiu.unit_.gid_))
                    m_oil_facilities.Remove(saiu.unit_.gid_);

            }
            if (saiu.m_mission_type == SAIMTypes.SAI_ENGINEER)
            {
                if (m_engineers.ContainsKey(saiu.unit_.gid_))
                    m_engineers.Remove(saiu.unit_.gid_);

            }
            if (saiu.m_mission_type == SAIMTypes.SAI_PORT)
            {
                if (m_ports.ContainsKey(saiu.unit_.gid_))
                    m_ports.Remove(saiu.unit_.gid_);

            }
            if (saiu.m_mission_type == SAIMTypes.SAI_BASE)
            {
                if (m_bases.ContainsKey(saiu.unit_.gid_))
                    m_bases.Remove(saiu.unit_.gid_);

            }
            if (saiu.m_mission_type == SAIMTypes.SAI_MISSILE)
            {
                if (m_missiles.ContainsKey(saiu.unit_.gid_))
                    m_missiles.Remove(saiu.unit_.gid_);

            }
            if (saiu.m_mission_type == SAIMTypes.SAI_NUKE)
            {
                if (m_nukes.ContainsKey(saiu.unit_.gid_))
                    m_nukes.Remove(saiu.unit_.gid_);

            }
            if (saiu.m_mission_type == SAIMTypes.SAI_FORT)
            {
                if (m_forts.ContainsKey(saiu.unit_.gid_))
                    m_forts.Remove(saiu.unit_.gid_);

            }
            // The units linked to this carrier are collected and unassigned before the carrier
            // leaves m_carriers.
            if (saiu.m_mission_type == SAIMTypes.SAI_CARRIER)
            {
                List<SAIUnit> lu = new List<SAIUnit>();

                GetCarrierUnits(saiu.unit_.gid_, lu);
                UnassignUnits(lu);

                if (m_carriers.ContainsKey(saiu.unit_.gid_))
                    m_carriers.Remove(saiu.unit_.gid_);
            }
            if (saiu.m_mission_type == SAIMTypes.SAI_SUB)
            {
                if (m_subs.ContainsKey(saiu.unit_.gid_))
                    m_subs.Remove(saiu.unit_.gid_);

            }
            if (saiu.m_mission_type == SAIMTypes.SAI_REGICIDE_UNIT)
            {
                if (m_regicide_units.ContainsKey(saiu.unit_.gid_))
                    m_regicide_units.Remove(saiu.unit_.gid_);

            }

            // cm is non-null only when one of the capture branches above took the unit out of a
            // mission vector.
            if (cm != null)
            {
                cm.m_losses++;
                // Losses are counted per mission, and the landing zone is recomputed only on every
                // tenth loss. Going from 9 to 10 recomputes it, while going from 10 to 11 does
                // not.
                if (cm.m_losses % 10 == 0)
                {
                    LandMass obj_lm = LocBelongsToLM(cm.objective_loc);
                    LandMass stage_lm = LocBelongsToLM(cm.m_staging_loc);
                    // When no sea mass joins the objective's and the staging point's land masses,
                    // the old m_landing_zone is kept.
                    LandMass sea_mass = JoiningSeaMass(obj_lm, stage_lm);

                    if (sea_mass != null)
                        FindClosestLandBetweenSea(sea_mass, obj_lm, cm.objective_loc,
                            out cm.m_landing_zone, cm.m_staging_loc);
                }


            }
            // A city leaving our hands voids every capture mission that staged from it, and
            // mission planning is flagged for re-evaluation.
            if (saiu.unit_.entry_.isCity())
            {
                eval_missions = true;

                List<CaptureMission> capsToBeRemoved = new List<CaptureMission>();

                foreach (List<CaptureMission> caps in m_neutral_caps.Values)
                {
                    foreach (CaptureMission temp_cm in caps)
                    {
                        bool added = false;
                        // A mission matches when either its staging location or its transport
                        // staging location is the city's square.
                        if ((temp_cm.m_staging_loc != null && temp_cm.m_staging_loc.areEqual(saiu.unit_.getLoc()))
                            || (temp_cm.m_staging_loc_tr != null && temp_cm.m_staging_loc_tr.areEqual(saiu.unit_.getLoc())))
                        {
                            added = true;
                            capsToBeRemoved.Add(temp_cm);
                        }
                        // Missions not matched by location are still dropped when their ct refers
                        // to this city's gid in fr_ct_id or fr_id.
                        if (!added)
                        {
                            // possible that we removed the staging city.
                            if ((temp_cm.ct.fr_ct_id == saiu.unit_.gid_ || temp_cm.ct.fr_id == saiu.unit_.gid_))
                            {
                                capsToBeRemoved.Add(temp_cm);
                            }
                        }
                    }
                }

                // Matches are gathered first and handed over after the loops, so LostStagingLoc
                // never runs while m_neutral_caps is being enumerated.
                LostStagingLoc(capsToBeRemoved);

                // A fresh list keeps the neutral matches from being passed to LostStagingLoc a
                // second time.
                capsToBeRemoved = new List<CaptureMission>();

                foreach (List<CaptureMission> caps in m_enemy_caps.Values)
                {
                    foreach (CaptureMission temp_cm in caps)
                    {
                        bool added = false;
                        if ((temp_cm.m_staging_loc != null && temp_cm.m_staging_loc.areEqual(saiu.unit_.getLoc()))
                            || (temp_cm.m_staging_loc_tr != null && temp_cm.m_staging_loc_tr.areEqual(saiu.unit_.getLoc())))
                        {
                            capsToBeRemoved.Add(temp_cm);
                            added = true;
                        }
                        if (!added)
                        {
                            // possible that we removed the staging city.
                            if ((temp_cm.ct.fr_ct_id == saiu.unit_.gid_ || temp_cm.ct.fr_id == saiu.unit_.gid_))
                            {
                                capsToBeRemoved.Add(temp_cm);
                            }
                        }
                    }
                }

                LostStagingLoc(capsToBeRemoved);
            }
            // reactorsChanged_ is raised only when a reactor entry was actually removed.
            if (m_reactors.ContainsKey(saiu.unit_.gid_))
            {
                m_reactors.Remove(saiu.unit_.gid_);
                reactorsChanged_ = true;
            }

            // Cities stay registered with the base class; every other unit type is removed there
            // too.
            if (!saiu.unit_.entry_.isCity())
                base.removeUnit(du);

            // The wrapper is dropped last because every step above still reads saiu.
            saiUnits_.Remove(saiu.unit_.gid_);

        }

        // remove a spotting from the world, due to out-of-sight or unit death
        public override void removeSpot(CUnit du)
        {
            // Capture missions targeting a vanished spot are scrubbed, and the key for that target
            // is removed from both mission dictionaries.
            if (m_neutral_caps.ContainsKey(du.gid_))
            {
                List<CaptureMission> l = m_neutral_caps[du.gid_];
                // The loop always takes l[0], so it ends only if ScrubCaptureMission takes that
                // mission out of this same list.
                while (l.Count > 0)
                {
                    ScrubCaptureMission(l[0]);
                }
                m_neutral_caps.Remove(du.gid_);
            }
            if (m_enemy_caps.ContainsKey(du.gid_))
            {
                List<CaptureMission> l = m_enemy_caps[du.gid_];
                while (l.Count > 0)
                {
                    ScrubCaptureMission(l[0]);
                }

                m_enemy_caps.Remove(du.gid_);
            }

            // Every reactor loses any reaction entry keyed by the vanished spot's gid.
            foreach (SAIUnit u in m_reactors.Values)
            {
                if (u.reactions.ContainsKey(du.gid_))
                    u.reactions.Remove(du.gid_);
            }

            // The sighting is read before it is removed from saiSightings_. The lookup result is
            // dereferenced, so du must have a sighting here.
            if (SAIGetAnySightingById(du.gid_).spot_.entry_.isCity())
                eval_missions = true;
            saiSightings_.Remove(du.gid_);

            base.removeSpot(du);

        }

        /// <summary>
        /// Runs the AI's own terrain bookkeeping around the base event handler. Mine and wasteland
        /// checks run before base.processEvent, and the blank-square handling runs after it.
        /// </summary>
        private void extraTerrainUpdate(CGameEvent ge)
        {
            CMapLocInfo mli = ge.locInfo_;
            // blank is captured before the event goes to the base class, so it describes the
            // square as it was before this update.
            bool blank = (map_.getMapLocation(mli.loc_) == "B");

            // A reported mine is queued for removal only when the map does not show it as a mine,
            // we do not own it, no engineer is assigned there and it is not already queued.
            if (mli.mine_ && !map_.isMine(mli.loc_) && !mines_i_own.ContainsKey(mli.loc_.getKey())
                && ! EngAssignedLoc(mli.loc_) && !mines_to_remove.ContainsKey(mli.loc_.getKey()))
                mines_to_remove.Add(mli.loc_.getKey(), true);
            // A square newly reported as wasteland is dropped from the city lists of the land and
            // sea masses that contain it.
            if (mli.wasteland_ && !LocHasWasteland(mli.loc_))
            {
                LandMass lm = LocBelongsToLM(mli.loc_);
                LandMass sm = LocBelongsToSM(mli.loc_);

                if (lm != null)
                    lm.RemoveCity(mli.loc_);
                if (sm != null)
                    sm.RemoveCity(mli.loc_);
            }

            base.processEvent(ge, elogger_);

            // A square that was blank is added to the land or sea model according to its reported
            // terrain. The masses that contain it then have their explored state refreshed.
            if (blank)
            {
                if (IsLandType(mli.terrain_))
                    AddLandLocation(mli.loc_);
                else
                    AddSeaLocation(mli.loc_);

                LandMass lm = LocBelongsToLM(mli.loc_);
                LandMass sm = LocBelongsToSM(mli.loc_);

                if (lm != null)
                    ExploreUpdate(lm, true);
                if (sm != null)
                    ExploreUpdate(sm, false);
                // One fewer blank square feeds the demand scaling in EvaluateExploration. At zero,
                // that method releases all explorers.
                m_blank_count--;
            }
        }
        /// <summary>
        /// Reacts only to owner ("OW") updates, moving a city's capture missions between the
        /// neutral and enemy dictionaries when it changes between owner -1 and a real owner.
        /// </summary>
        private void extraUnitUpdate(CGameEvent ge)
        {
            CUpdate cu = ge.cUpdate_;

            if (cu.updates_.ContainsKey("OW"))
            {
                CUnit spot = base.getSpot(cu.gid_);
                // The spot is read before any owner change is applied here, so spot.owner_ still
                // holds the old owner.
                int newOwner = EncodeUtil.parseInt(cu.updates_["OW"]);

                // Only changes that involve -1 qualify. A city going from -1 to 3 moves its
                // missions from neutral to enemy, while a change from 2 to 3 is ignored.
                if (spot.entry_.isCity() && spot.owner_ != newOwner
                    && (newOwner == -1 || spot.owner_ == -1))
                {
                    Dictionary<uint, List<CaptureMission>> fromCaps = null;
                    Dictionary<uint, List<CaptureMission>> toCaps = null;

                    // An old owner of -1 is handled as neutral, so missions leave m_neutral_caps
                    // and go to m_enemy_caps; otherwise they move the other way.
                    if (spot.owner_ == -1)
                    {
                        fromCaps = m_neutral_caps;
                        toCaps = m_enemy_caps;
                    }
                    else
                    {
                        toCaps = m_neutral_caps;
                        fromCaps = m_enemy_caps;
                    }

                    if (fromCaps.ContainsKey(cu.gid_))
                    {
                        List<CaptureMission> l1 = fromCaps[cu.gid_];

                        // Each mission has its type switched and is appended to the target's list
                        // in toCaps, which is created on first use.
                        foreach (CaptureMission m in l1)
                        {
                            SwitchMissionType(m);
                            List<CaptureMission> l2 = null;
                            if (toCaps.ContainsKey(cu.gid_))
                                l2 = toCaps[cu.gid_];
                            else
                            {
                                l2 = new List<CaptureMission>();
                                toCaps.Add(cu.gid_, l2);
                            }

                            l2.Add(m);
                        }

                        // The source key is removed only after the loop, so l1 is not changed
                        // while it is being enumerated.
                        fromCaps.Remove(cu.gid_);
                    }
                    // m_process_flip is set for every qualifying change, even when the city had no
                    // capture missions.
                    m_process_flip = true;
                }

            }
        }


        // add a new spotting into the world
        public override void addSpot(CUnit su)
        {
            // The base class records the spot before the AI wrapper is built.
            base.addSpot(su);

            //from a saved game no need to add the extra mumbo jumbo
            if (aiRestoreLock_)
                return;

            // Each new spot gets an SAISighting keyed by its gid. Dictionary.Add throws if that
            // gid is already present.
            SAISighting ss = new SAISighting(su);

            saiSightings_.Add(ss.spot_.gid_, ss);

            // Threat analysis runs for every new sighting, not just cities.
            ROEThreatAnalysis(ss);

            //
            //  New sighting event
            //
            if (ss.spot_.entry_.isCity() && m_lm_init)
            {
                // City sightings are placed into the mass model only once m_lm_init is set. They
                // also mark missions for re-evaluation.
                eval_missions = true;
                ss.m_port = PortCheck(ss.spot_.getLoc());

                CLoc loc = ss.spot_.getLoc();
                LandMass lm;
                // A port city is registered with its sea mass, and m_sm_id is read straight after
                // AddSMPort without a null check.
                if (ss.m_port)
                {
                    AddSMPort(loc);
                    ss.m_sm_id = LocBelongsToSM(loc).GetId();
                }

                lm = LocBelongsToLM(loc);
                // When the city's square is not yet in any land mass, it is added as land and
                // looked up again, so lm is used below as non-null.
                if (lm == null)
                {
                    AddLandLocation(loc);
                    lm = LocBelongsToLM(loc);
                }
                ss.m_lm_id = lm.GetId();
                lm.AddCity(loc);
            }
        }


        // explansion
        // add as many explorers as possible
        private void EvaluateExploration()
        {
            // With no blank squares left, every explorer is released. The values are copied to a
            // list first so they can still be unassigned after m_explorers is cleared.
            if (m_blank_count == 0)
            {
                // better clear this stuff up, we have no blank locations
                List<SAIUnit> explorers = new List<SAIUnit>(m_explorers.Values);
                m_explorers.Clear();
                if (explorers.Count > 0)
                    UnassignUnits(explorers);

                return; // nothing to explore
            }

            // Apart from that cleanup, nothing more is done until m_early_start is set.
            if (!m_early_start)
                return;

            // The same dictionary is passed to every UM_RequestUnit call in this pass, across air,
            // land, sea and ground.
            Dictionary<uint, SAIUnit> all = new Dictionary<uint, SAIUnit>();

            int need = 0;
            // Air demand sums, over unexplored land masses, 1 for having any cities plus one per
            // m_exp_num_add_cities cities, capped at 2. With m_exp_num_add_cities of 3, 5 cities
            // give 1 + 1 = 2, and 9 cities give 1 + 3, capped at 2.
            for (int m = 0; m < m_land_masses.Count; m++)
            {
                LandMass lm = m_land_masses[m];
                if (lm.IsExplored())
                    continue; // no need, we already have everything there explored

                int cities = CitiesOnLM(lm);


                int d = 0;
                if (cities != 0)
                    d = 1;

                int tot = d + (m_exp_num_add_cities != 0 ? cities / m_exp_num_add_cities : 0);
                if (tot > 2)
                    tot = 2;

                need += tot;
            }

            // Demand is scaled by the blank fraction of the map, using integer division. A raw
            // need of 4 with 500 blank squares on a 50 by 40 map gives 4 * 500 / 2000 = 1.
            need = need * m_blank_count / (mapUtil_.height_ * mapUtil_.width_);

            // Zero is raised to one, so while any square is blank at least one air explorer is
            // wanted even if every land mass is explored.
            if ((need == 0))
                need = 1;

            // Air explorers already counted in m_exp_air are subtracted, so a negative need skips
            // the whole air block.
            need -= m_exp_air;

            if (need > 0)
            {
                List<string> types = GetUnitTypes(SAIAType.SAI_UT_AIR_EXPLORE);
                while (need > 0)
                {
                    int j = 0;
                    int res = 1;


                    //first choice
                    SAIUnit u = null;
                    while (j < types.Count)
                    {
                        // Types are tried in order, and each call receives the res left by the
                        // previous one. The inner loop stops at the first unit found or at
                        // SAI_REQ_MAKE_NO_MORE.
                        UM_Result umr = UM_RequestUnit("Eval Exp air # 1", types[j], true, SAIConstants.NO_LM, false, null, res, all, basicRange);
                        u = umr.saiu_;
                        res = umr.res_;

                        if (u != null || res == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                        {
                            break;
                        }
                        j++;
                    }

                    // Only a "SS" result from SetExplore counts the unit and registers it as an
                    // air explorer. Without a unit, the outer loop ends on SAI_REQ_MAKE_NO_MORE or
                    // once every type was tried.
                    if (u != null)
                    {
                        if (SetExplore(u.unit_.gid_, false) == "SS")
                        {
                            need--;
                            m_exp_air++;
                            u.m_mission_type = SAIMTypes.SAI_EX_AIR;
                            m_explorers.Add(u.unit_.gid_, u);
                        }
                    }
                    else if (res == SAIConstants.SAI_REQ_MAKE_NO_MORE || j == types.Count)
                        break;
                }

                // Any remaining need is reduced by the explore-type units already in production
                // for these types.
                if (need > 0)
                {
                    // second, add some pp 

                    int in_prod = 0;

                    for (int ll = 0; ll < types.Count; ll++)
                    {
                        in_prod += PM_GetProductionCount(types[ll], true, -1, SAIMTypes.SAI_EXPLORE_DEPRICATED);
                    }

                    need -= in_prod;

                    if (need > 0)
                    {
                        //third, randomly add some stuff to prod
                        while (need > 0 && types.Count > 0)
                        {
                            // Random types are ordered until need is met. SAI_REQ_MAKE_NO_MORE
                            // stops ordering, SAI_REQ_SURE_THING counts one unit, and any other
                            // result drops that type from types.
                            int rand = random_.nextInt(types.Count);
                            int prodResult = PM_ReqProduction("Eval Exp air # 2", types[rand], true, -1, false, SAIMTypes.SAI_EXPLORE_DEPRICATED);

                            if (prodResult == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                                break;
                            else if (prodResult == SAIConstants.SAI_REQ_SURE_THING)
                                need--;
                            else
                            {
                                types.RemoveAt(rand);
                                if (types.Count == 0)
                                    break;
                            }
                        }
                    }
                }

                // done with the air units
            }

            // Used as a set of the ids of unexplored land masses that hold at least one of our
            // cities. The stored value is not read.
            Dictionary<int, int> massesToCheck = new Dictionary<int, int>(); // land mass's to check
            for (int m = 0; m < m_cities.Count; m++)
            {
                SAIUnit sa = m_cities[m];
                LandMass lm = GetLandMass(sa.m_lm_id);
                if (lm.IsExplored())
                    continue; // no need, we already have everything there explored

                if (!massesToCheck.ContainsKey(sa.m_lm_id)) // first city in the list for this land mass
                    massesToCheck.Add(sa.m_lm_id, 1);
            }

            foreach (int id in massesToCheck.Keys)
            {
                List<string> types = GetUnitTypes(SAIAType.SAI_UT_LAND_EXPLORE);

                // Land demand per mass is m_exp_num_land_units_exp plus one per
                // m_exp_num_land_units_exp_size squares, and the size term is skipped when the
                // base count is 0. A base of 2 and size 120 with a step of 50 gives 2 + 2 = 4.
                LandMass lm = GetLandMass(id);
                //land explorers
                need = m_exp_num_land_units_exp + (m_exp_num_land_units_exp > 0 ? (lm.Size() / m_exp_num_land_units_exp_size) : 0);

                // Any explorer that is a land unit standing on this mass is subtracted, whatever
                // its explorer mission type.
                foreach (SAIUnit u in m_explorers.Values)
                {
                    if (u.unit_.entry_.isLand() && lm.HasLand(u.unit_.getLoc()))
                        need--;
                }

                if (need > 0)
                {
                    while (need > 0)
                    {
                        int j = 0;
                        int res = 1;

                        //first choice
                        SAIUnit u = null;
                        while (j < types.Count)
                        {
                            // Requests are limited to this land mass id. The result handling
                            // matches the air loop above.
                            UM_Result umr = UM_RequestUnit("Eval Exp land # 1", types[j], true, lm.GetId(), true, null, res, all, basicRange);
                            u = umr.saiu_;
                            res = umr.res_;
                            if (u != null || res == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                            {
                                break;
                            }
                            j++;
                        }

                        if (u != null)
                        {
                            if (SetExplore(u.unit_.gid_, false) == "SS")
                            {
                                need--;
                                m_exp_land++;
                                u.m_mission_type = SAIMTypes.SAI_EX_LAND;
                                m_explorers.Add(u.unit_.gid_, u);
                            }
                        }
                        else if (res == SAIConstants.SAI_REQ_MAKE_NO_MORE || j == types.Count)
                            break;
                    }

                    // A negative need also enters here, but the later need > 0 check keeps it from
                    // ordering production.
                    if (need != 0)
                    {
                        // second, add some pp 

                        int in_prod = 0;

                        for (int ll = 0; ll < types.Count; ll++)
                        {
                            in_prod += PM_GetProductionCount(types[ll], true, lm.GetId(), SAIMTypes.SAI_EXPLORE_DEPRICATED);
                        }

                        need -= in_prod;

                        if (need > 0)
                        {
                            //third, randomly add some stuff to prod
                            while (need > 0 && types.Count > 0)
                            {
                                int rand = random_.nextInt(types.Count);
                                int prodResult = PM_ReqProduction("Eval Exp land # 2", types[rand], true, lm.GetId(), true, SAIMTypes.SAI_EXPLORE_DEPRICATED);

                                if (prodResult == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                                    break;
                                else if (prodResult == SAIConstants.SAI_REQ_SURE_THING)
                                    need--;
                                else
                                {
                                    types.RemoveAt(rand);
                                    if (types.Count == 0)
                                        break;
                                }

                            }
                        }
                    }


                }
            }

            // now the sea
            for (int sm = 0; sm < m_sea_masses.Count; sm++)
            {
                LandMass lm = m_sea_masses[sm];
                // Sea masses are skipped when explored or when m_exp_num_sea_sq_per_exp is 0. The
                // zero check also guards the division below.
                if (lm.IsExplored() || m_exp_num_sea_sq_per_exp == 0)
                    continue; // no need, we already have everything there explored

                // One explorer per m_exp_num_sea_sq_per_exp squares, scaled by the blank fraction,
                // plus one. Size 400 at 100 per explorer with 500 of 2000 squares blank gives 4 *
                // 500 / 2000 + 1 = 2.
                need = ((lm.Size() / m_exp_num_sea_sq_per_exp) * m_blank_count) / (mapUtil_.width_ * mapUtil_.height_) + 1;

                // Only SAI_EX_SEA sea units located in this mass reduce the need.
                foreach (SAIUnit u in m_explorers.Values)
                {
                    if (u.m_mission_type == SAIMTypes.SAI_EX_SEA && u.unit_.entry_.isSea() && lm.HasLand(u.unit_.getLoc()))
                        need--;
                }

                List<string> types = GetUnitTypes(SAIAType.SAI_UT_SEA_EXPLORE);
                while (need > 0)
                {
                    int res = 1;

                    SAIUnit u = null;
                    int j = 0;
                    while (j < types.Count)
                    {
                        // Sea requests pass false where the air and land requests pass true, and
                        // they are limited to this sea mass id.
                        UM_Result umr = UM_RequestUnit("Eval Exp Sea # 1", types[j], false, lm.GetId(), true, null, res, all, basicRange);
                        res = umr.res_;
                        u = umr.saiu_;
                        if (u != null || res == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                        {
                            break;
                        }
                        j++;
                    }

                    if (u != null)
                    {
                        if (SetExplore(u.unit_.gid_, false) == "SS")
                        {
                            need--;
                            m_exp_sea++;
                            u.m_mission_type = SAIMTypes.SAI_EX_SEA;
                            m_explorers.Add(u.unit_.gid_, u);
                        }
                    }
                    else if (res == SAIConstants.SAI_REQ_MAKE_NO_MORE || j == types.Count)
                        break;
                }

                // Sea explorer production is ordered only after m_first_tr_done is set. Before
                // that, only existing units are drawn.
                if (m_first_tr_done && need > 0)
                {
                    // second, add some pp 

                    int in_prod = 0;

                    for (int ll = 0; ll < types.Count; ll++)
                    {
                        in_prod += PM_GetProductionCount(types[ll], false, lm.GetId(), SAIMTypes.SAI_EXPLORE_DEPRICATED);
                    }

                    need -= in_prod;

                    if (need > 0)
                    {
                        //third, randomly add some stuff to prod
                        while (need > 0 && types.Count > 0)
                        {
                            int rand = random_.nextInt(types.Count);
                            int prodResult = PM_ReqProduction("Eval Exp Sea # 2", types[rand], false, lm.GetId(), true, SAIMTypes.SAI_EXPLORE_DEPRICATED);

                            if (prodResult == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                                break;
                            else if (prodResult == SAIConstants.SAI_REQ_SURE_THING)
                                need--;
                            else
                            {
                                types.RemoveAt(rand);
                                if (types.Count == 0)
                                    break;
                            }
                        }
                    }
                }


            }

            // Ground explorers are sized per unexplored sea mass with the same formula as sea
            // explorers. Unlike the other kinds, they get no production step when the request loop
            // falls short.
            for (int sm = 0; sm < m_sea_masses.Count; sm++)
            {
                LandMass lm = m_sea_masses[sm];
                if (lm.IsExplored() || m_exp_num_sea_sq_per_exp == 0)
                    continue; // no need, we already have everything there explored

                need = ((lm.Size() / m_exp_num_sea_sq_per_exp) * m_blank_count) / (mapUtil_.height_ * mapUtil_.width_) + 1;

                foreach (SAIUnit u in m_explorers.Values)
                {
                    // Only SAI_EX_GROUND land units whose square this sea mass reports through
                    // HasLand reduce the need.
                    if (u.m_mission_type == SAIMTypes.SAI_EX_GROUND && u.unit_.entry_.isLand() && lm.HasLand(u.unit_.getLoc()))
                        need--;
                }

                List<string> types = GetUnitTypes(SAIAType.SAI_UT_GRND_EXPLORE);
                while (need > 0)
                {
                    int j = 0;
                    int res = 1;


                    //first choice
                    SAIUnit u = null;
                    while (j < types.Count)
                    {
                        // Ground explore types are requested against the sea mass id, and a "SS"
                        // result registers the unit under SAI_EX_GROUND.
                        UM_Result umr = UM_RequestUnit("Eval Exp Ground", types[j], false, lm.GetId(), true, null, res, all, basicRange);
                        res = umr.res_;
                        u = umr.saiu_;

                        if (u != null || res == SAIConstants.SAI_REQ_MAKE_NO_MORE)
                        {
                            break;
                        }
                        j++;
                    }

                    if (u != null)
                    {
                        if (SetExplore(u.unit_.gid_, false) == "SS")
                        {
                            need--;
                            m_exp_ground++;
                            u.m_mission_type = SAIMTypes.SAI_EX_GROUND;
                            m_explorers.Add(u.unit_.gid_, u);
                        }
                    }
                    else if (res == SAIConstants.SAI_REQ_MAKE_NO_MORE || j == types.Count)
                        break;
                }
            }
        }


    }
}
