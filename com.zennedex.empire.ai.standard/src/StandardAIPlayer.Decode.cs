/*
 * Rebuilds the standard AI player from a saved game, offers its hint descriptor, and provides
 * small unit helpers. The constructor reads scalar tuning values and flags from the attribute map
 * caMap. It then walks the sequential encoded buffer bin section by section, so the reads must
 * follow the order in which the data was written. City ids are resolved through SAIGetAnyUnitById,
 * so the unit section has to be decoded before them. After the base class restores, aiRestored
 * relinks every decoded sighting and unit back to this player.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.ai.common.cevent;
using com.zennedex.empire.ai.common.proc;
using com.zennedex.empire.ai.standard.common;
using com.zennedex.empire.ai.standard.mass;
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.util.log;
using com.zennedex.empire.common.util.xml;
using com.zennedex.empire.ai.common.player;

namespace com.zennedex.empire.ai.standard {
    public partial class StandardAIPlayer : AIPlayerData {

        /// <summary>
        /// The base constructor runs first on the same buffer, so bin is already past the base data
        /// when this body starts. caMap must hold every key read below, because the Dictionary
        /// indexer throws KeyNotFoundException on a missing key.
        /// </summary>
        public StandardAIPlayer(int position, Dictionary<string, string> caMap, CEncodedObjectInputBufferI bin,
                                    string logpath, string logname,
                                        AIEventInterfaceI aiEvent, AICommandInterfaceI command,
                                            AIQueryI query, AICheatI cheat, int logLevel)
            : base(position, logpath, logname, caMap, bin, aiEvent, command, query, cheat, logLevel) {

            // The sub-log name carries the seat number, so position 3 gives "SAIPlayer:3".
            elogger_ = new CSubLog("SAIPlayer:" + Convert.ToString(position), realLog_);
            elogger_.info("D Logger Log Open: " + logpath + " " + logname);
            elogger_.info("Position " + Convert.ToString(position) + " waking up.");

            aiLogging_ = true;
            // reloader_ is later copied into aiRestoreLock_ while the base restore runs. It also
            // adds "again" to the wake-up message.
            reloader_ = true;

            // The flags and numbers from here down come only from the attribute map, not from bin.
            // That means the order of these lines has no effect on how the buffer is read.
            m_early_start = EncodeUtil.fromBoolString(caMap[M_EARLY_START]);
            post_early_start = EncodeUtil.fromBoolString(caMap[POST_EARLY_START]);
            m_primary_exp_done = EncodeUtil.fromBoolString(caMap[M_PRIMARY_EXP_DONE]);
            m_first_tr_done = EncodeUtil.fromBoolString(caMap[M_FIRST_TR_DONE]);


            // Each parseInt result is a tuning value kept across saves. The fields are plain ints,
            // read one key each.
            m_blank_count = EncodeUtil.parseInt(caMap[M_BLANK_COUNT_ATTR]);

            m_exp_air = EncodeUtil.parseInt(caMap[M_EXP_AIR]);
            m_exp_land = EncodeUtil.parseInt(caMap[M_EXP_LAND]);
            m_exp_ground = EncodeUtil.parseInt(caMap[M_EXP_GROUND]);
            m_exp_sea = EncodeUtil.parseInt(caMap[M_EXP_SEA_ATTR]);
            m_pri_exp_city_criteria = EncodeUtil.parseInt(caMap[M_PRI_EXP_CITY_CRITERIA]);
            m_pri_exp_land_criteria = EncodeUtil.parseInt(caMap[M_PRI_EXP_LAND_CRITERIA]);
            m_carrier_portage = EncodeUtil.parseInt(caMap[M_CARRIER_PORTAGE]);
            m_dir_assault_per = EncodeUtil.parseInt(caMap[M_DIR_ASSAULT_PER]);
            m_drain_limit = EncodeUtil.parseInt(caMap[M_DRAIN_LIMIT]);
            m_enemy_transports_max = EncodeUtil.parseInt(caMap[M_ENEMY_TRANSPORTS_MAX]);
            m_enemy_transports_reg = EncodeUtil.parseInt(caMap[M_ENEMY_TRANSPORTS_REG]);
            m_neut_transports_reg = EncodeUtil.parseInt(caMap[M_NEUT_TRANSPORTS_REG]);
            m_num_enemy_cap_attackers = EncodeUtil.parseInt(caMap[M_NUM_ENEMY_CAP_ATTA]);
            m_num_naval_supp_max = EncodeUtil.parseInt(caMap[M_NUM_NAVAL_SUPP_MAX]);
            m_num_naval_supp_reg = EncodeUtil.parseInt(caMap[M_NUM_NAVAL_SUPP_REG]);
            m_num_neutral_attackers = EncodeUtil.parseInt(caMap[M_NUM_NEUTRAL_ATTA]);
            m_num_offshore_supp_max = EncodeUtil.parseInt(caMap[M_NUM_OFFSHORE_SUPP_MAX]);
            m_num_offshore_supp_reg = EncodeUtil.parseInt(caMap[M_NUM_OFFSHORE_SUPP_REG]);
            m_sub_evade_count = EncodeUtil.parseInt(caMap[M_SUB_EVADE_COUNT]);
            m_sub_lurk_range = EncodeUtil.parseInt(caMap[M_SUB_LURK_RANGE]);
            m_sub_stalk_count = EncodeUtil.parseInt(caMap[M_SUB_STALK_COUNT]);
            m_sub_surface_range = EncodeUtil.parseInt(caMap[M_SUB_SURFACE_RANGE]);
            m_submerge_tolerance = EncodeUtil.parseInt(caMap[M_SUBMERGE_TOLERANCE]);
            regicide_victory = EncodeUtil.fromBoolString(caMap[REGIC_VIC]);

            eval_missions = EncodeUtil.fromBoolString(caMap[EVAL_MISSIONS]);
            eval_count = EncodeUtil.parseInt(caMap[EVAL_COUNT]);
            m_threat_tolerance = EncodeUtil.parseInt(caMap[M_THREAT_TOLERANCE]);
            m_eval_start = EncodeUtil.parseInt(caMap[M_EVAL_START]);
            m_losses_range = EncodeUtil.parseInt(caMap[M_LOSSES_RANGE]);
            m_exp_num_sea_sq_per_exp = EncodeUtil.parseInt(caMap[M_EXP_NUM_SEA_SQ_PER_EXP]);
            m_exp_num_add_cities = EncodeUtil.parseInt(caMap[M_EXP_NUM_ADD_CITIES]);
            m_exp_num_land_units_exp = EncodeUtil.parseInt(caMap[M_EXP_NUM_LAND_UNITS_EXP]);
            m_exp_num_land_units_exp_size = EncodeUtil.parseInt(caMap[M_EXP_NUM_LAND_UNITS_EXP_SIZE]);
            m_max_range_base = EncodeUtil.parseInt(caMap[M_MAX_RANGE_BASE]);
            m_min_range_base = EncodeUtil.parseInt(caMap[M_MIN_RANGE_BASE]);
            m_pm_prod_tolerance = EncodeUtil.parseInt(caMap[M_PM_PROD_TOLERANCE]);
            m_pm_idle_tolerance = EncodeUtil.parseInt(caMap[M_PM_IDLE_TOLERANCE]);
            m_pm_extra_prod_tolerance = EncodeUtil.parseInt(caMap[M_PM_EXTRA_PROD_TOLERANCE]);
            m_threat_eval_distance = EncodeUtil.parseInt(caMap[M_THREAT_EVAL_DIST]);
            m_threat_age = EncodeUtil.parseInt(caMap[M_THREAT_AGE]);
            m_fudge_factor = EncodeUtil.parseInt(caMap[M_FUDGE_FAC]);

            m_lm_init = EncodeUtil.fromBoolString(caMap[M_LM_INIT]);


            capitalKill_ = EncodeUtil.fromBoolString(caMap[CAPKILL]);
            importantCities_ = EncodeUtil.fromBoolString(caMap[IMPCIT]);
            fileLoaded_ = EncodeUtil.fromBoolString(caMap[FILE_LOADED]);

            // hints_ is the first object read from the sequential buffer. Every read after this
            // consumes bin in order, so a section that is moved or added here must match the
            // encoder.
            hints_ = new CDLLHints(bin);

            // Each call reads the named section into the given list, one after another in a fixed
            // order. The unit-type lists come first, then the capital, important, bpts and spare
            // type lists.
            EncodeUtil.decodeStringList(M_UT_AIR_EXPLORE, m_ut_air_explore, bin);
            EncodeUtil.decodeStringList(M_UT_UNIT_DISBAND, m_ut_unit_disband, bin);
            EncodeUtil.decodeStringList(M_UT_SUPPLY, m_ut_supply, bin);
            EncodeUtil.decodeStringList(M_UT_BASE, m_ut_base, bin);
            EncodeUtil.decodeStringList(M_UT_CARRIER, m_ut_carrier, bin);
            EncodeUtil.decodeStringList(M_UT_CARRIER_ESCORTS, m_ut_carrier_escorts, bin);
            EncodeUtil.decodeStringList(M_UT_CARRIER_GROUPS, m_ut_carrier_groups, bin);
            EncodeUtil.decodeStringList(M_UT_CITY_RETAKE, m_ut_city_retake, bin);
            EncodeUtil.decodeStringList(M_UT_EARLY_CQ, m_ut_early_cq, bin);
            EncodeUtil.decodeStringList(M_UT_EARLY_EX, m_ut_early_ex, bin);
            EncodeUtil.decodeStringList(M_UT_EARLY_TR, m_ut_early_tr, bin);
            EncodeUtil.decodeStringList(M_UT_ENEMY_CAP_AIR_SUPPORT, m_ut_enemy_cap_air_support, bin);
            EncodeUtil.decodeStringList(M_UT_ENEMY_CAP_ATT, m_ut_enemy_cap_att, bin);
            EncodeUtil.decodeStringList(M_UT_ENEMY_CAP_ATT4TR, m_ut_enemy_cap_att4tr, bin);
            EncodeUtil.decodeStringList(M_UT_ENEMY_CAP_LAND_SUPPORT, m_ut_enemy_cap_land_support, bin);
            EncodeUtil.decodeStringList(M_UT_ENEMY_CAP_SEA_SUPPORT, m_ut_enemy_cap_sea_support, bin);
            EncodeUtil.decodeStringList(M_UT_ENEMY_CAP_TR, m_ut_enemy_cap_tr, bin);
            EncodeUtil.decodeStringList(M_UT_ENGINEER, m_ut_engineer, bin);
            EncodeUtil.decodeStringList(M_UT_FORT, m_ut_fort, bin);
            EncodeUtil.decodeStringList(M_UT_GROUND_EXPLORE, m_ut_grnd_explore, bin);
            EncodeUtil.decodeStringList(M_UT_LAND_EXPLORE, m_ut_land_explore, bin);
            EncodeUtil.decodeStringList(M_UT_NEUT_CAP_ATT, m_ut_neut_cap_att, bin);
            EncodeUtil.decodeStringList(M_UT_NEUT_CAP_ATT4TR, m_ut_neut_cap_att4tr, bin);
            EncodeUtil.decodeStringList(M_UT_NEUT_CAP_TR, m_ut_neut_cap_tr, bin);
            EncodeUtil.decodeStringList(M_UT_NUKE, m_ut_nuke, bin);
            EncodeUtil.decodeStringList(M_UT_PLACEMENT, m_ut_placement, bin);
            EncodeUtil.decodeStringList(M_UT_PORTS, m_ut_ports, bin);
            EncodeUtil.decodeStringList(M_UT_PROD_HALT, m_ut_prod_halt, bin);
            EncodeUtil.decodeStringList(M_UT_RES_FAC, m_ut_res_fac, bin);
            EncodeUtil.decodeStringList(M_UT_ROCKET, m_ut_rocket, bin);
            EncodeUtil.decodeStringList(M_UT_SATELLITE, m_ut_satellite, bin);
            EncodeUtil.decodeStringList(M_UT_SEA_EXPLORE, m_ut_sea_explore, bin);
            EncodeUtil.decodeStringList(M_UT_SELECTION, m_ut_selection, bin);
            EncodeUtil.decodeStringList(M_UT_SUB_DEEP, m_ut_sub_deep, bin);
            EncodeUtil.decodeStringList(M_UT_SUB_SUBMERGED, m_ut_sub_submerged, bin);
            EncodeUtil.decodeStringList(M_UT_SUB_SURFACE, m_ut_sub_surface, bin);
            EncodeUtil.decodeStringList(M_UT_SUB_TARGETS, m_ut_sub_targets, bin);
            EncodeUtil.decodeStringList(M_UT_SUBS, m_ut_subs, bin);

            EncodeUtil.decodeStringList(M_CAP_TYPES, m_cap_types, bin);
            EncodeUtil.decodeStringList(M_IMP_TYPES, m_imp_types, bin);
            EncodeUtil.decodeStringList(M_BPTS_TYPES, m_bpts_types, bin);
            EncodeUtil.decodeStringList(M_SPARE_TYPES, m_spare_types, bin);

            // These three calls read keyed sections into the evade-distance, repair and
            // preserved-production maps.
            EncodeUtil.decodeDSI(M_EVADE_DIST, m_evade_dist, bin);
            EncodeUtil.decodeDSI(M_NEEDS_REPAIR, m_needs_repair, bin);
            EncodeUtil.decodeDSI(M_PRESERVED_PROD, m_preserve_prod, bin);

            // This is the section pattern used below. nextTag opens the section and hasChildren
            // guards an empty one. firstChild steps inside, and the loop runs until reachedEndTag.
            // Each LandMass constructor consumes its own element, which is what moves the loop
            // forward. endTag closes the section even when it was empty.
            bin.nextTag(M_LAND_MASSES);
            if (bin.hasChildren()) {
                bin.firstChild();
                while (!bin.reachedEndTag(M_LAND_MASSES)) {
                    m_land_masses.Add(new LandMass(bin));
                }
            }
            bin.endTag(M_LAND_MASSES);

            bin.nextTag(M_SEA_MASSES);
            if (bin.hasChildren()) {
                bin.firstChild();
                while (!bin.reachedEndTag(M_SEA_MASSES)) {
                    // Sea masses are stored as LandMass objects, read with the same constructor as
                    // the land masses.
                    m_sea_masses.Add(new LandMass(bin));
                }
            }
            bin.endTag(M_SEA_MASSES);

            // The section's count is the L attribute, and its entries are the attributes L0..Ln-1
            // and S0..Sn-1. For example, L=2 reads L0, S0, L1 and S1. Both arrays use that one
            // count, so every index needs both an L entry and an S entry.
            bin.nextTag(M_OPTS);
            Dictionary<string, string> attrs = bin.getAttributes();
            int numLand = EncodeUtil.parseInt(attrs["L"]);
            m_lm_opt = new ushort[numLand];
            m_sm_opt = new ushort[numLand];

            for (int i = 0; i < m_lm_opt.Length; i++) {
                m_lm_opt[i] = (ushort)EncodeUtil.parseUInt(attrs["L" + Convert.ToString(i)]);
                m_sm_opt[i] = (ushort)EncodeUtil.parseUInt(attrs["S" + Convert.ToString(i)]);
            }
            bin.endTag(M_OPTS);

            // The road-work section uses the literal tag "RWKS" instead of a named constant. Each
            // RoadData reads one child element.
            bin.nextTag("RWKS");
            if (bin.hasChildren()) {
                bin.firstChild();
                while (!bin.reachedEndTag("RWKS")) {
                    m_road_work.Add(new RoadData(bin));
                }
            }
            bin.endTag("RWKS");


            bin.nextTag(M_SIGHTINGS);
            if (bin.hasChildren()) {
                bin.firstChild();
                while (!bin.reachedEndTag(M_SIGHTINGS)) {
                    // Sightings are keyed by gid_. Dictionary.Add throws ArgumentException if two
                    // entries share a gid.
                    SAISighting saiI = new SAISighting(bin);
                    saiSightings_.Add(saiI.gid_, saiI);
                }
            }
            bin.endTag(M_SIGHTINGS);

            bin.nextTag(M_UNITS);
            if (bin.hasChildren()) {
                bin.firstChild();
                while (!bin.reachedEndTag(M_UNITS)) {
                    // Each unit gets this player and is keyed by gid_. This dictionary must be
                    // full before the city ids further down are resolved.
                    SAIUnit saiI = new SAIUnit(this, bin);
                    saiUnits_.Add(saiI.gid_, saiI);
                }
            }
            bin.endTag(M_UNITS);

            // Capture missions are read for neutral targets first, then enemy targets. This order
            // must match the save order.
            decodeCaptureMission(M_NEUTRAL_CAPS, m_neutral_caps, bin);
            decodeCaptureMission(M_ENEMY_CAPS, m_enemy_caps, bin);

            bin.nextTag(M_PROD_MAP);
            if (bin.hasChildren()) {
                bin.firstChild();
                while (!bin.reachedEndTag(M_PROD_MAP)) {
                    ProductionAssignment pa = new ProductionAssignment(bin);
                    // Production assignments are keyed by puid_, so a repeated puid_ makes Add
                    // throw.
                    m_prod_map.Add(pa.puid_, pa);
                }
            }
            bin.endTag(M_PROD_MAP);

            bin.nextTag(M_COND_MAP);
            if (bin.hasChildren()) {
                bin.firstChild();
                while (!bin.reachedEndTag(M_COND_MAP)) {
                    // Each entry is wrapped in an "I" element holding the UTYPE text, followed by
                    // the conditions object. The type text becomes the map key once the element is
                    // closed.
                    bin.nextTag("I");
                    string type = bin.getObjectText(UTYPE);
                    ROETypeConditions rtc = new ROETypeConditions(this, bin);
                    bin.endTag("I");
                    m_condition_map.Add(type, rtc);
                }
            }
            bin.endTag(M_COND_MAP);

            // Cities are saved as id strings and turned back into unit references here. An id that
            // is not in saiUnits_ adds null to m_cities, because SAIGetAnyUnitById returns null
            // when the id is missing.
            List<string> cityGids = new List<string>();
            EncodeUtil.decodeStringList(M_CITIES, cityGids, bin);
            foreach (string s in cityGids) {
                m_cities.Add(SAIGetAnyUnitById(EncodeUtil.parseUInt(s)));
            }

            decodeUnitList(M_EXPLORERS, m_explorers, bin);
            decodeUnitList(M_REACTORS, m_reactors, bin);
            decodeUnitList(M_ENGINEERS, m_engineers, bin);
            decodeUnitList(M_OIL_FACS, m_oil_facilities, bin);
            decodeUnitList(M_BASES, m_bases, bin);
            decodeUnitList(M_PORTS, m_ports, bin);
            decodeUnitList(M_MISSILES, m_missiles, bin);
            decodeUnitList(M_NUKES, m_nukes, bin);
            decodeUnitList(M_FORTS, m_forts, bin);
            decodeUnitList(M_CARRIERS, m_carriers, bin);
            decodeUnitList(M_SUBS, m_subs, bin);
            decodeUnitList(M_REGICIDE_UNITS, m_regicide_units, bin);
            decodeUnitList(M_SATELLITES, m_satellites, bin);

            // One temporary list is filled, copied and cleared, then reused for the second
            // section. Both dictionaries act as sets with the value true, and a repeated id throws
            // on Add.
            List<string> mines = new List<string>();
            EncodeUtil.decodeStringList(MINES_I_OWN, mines, bin);
            foreach (string s in mines) mines_i_own.Add(s, true);
            mines.Clear();
            EncodeUtil.decodeStringList(MINES_TO_REMOVE, mines, bin);
            foreach (string s in mines) mines_to_remove.Add(s, true);

            // The capital location is optional. It is read only when the current tag matches, and
            // otherwise m_capital_loc keeps its current value.
            if (bin.thisTag() == M_CAPITAL_LOC) m_capital_loc = CLoc.fromKey(bin.getObjectText(M_CAPITAL_LOC));

            // Queue entries are location keys turned into CLoc values, kept in the order they were
            // saved.
            List<string> dq = new List<string>();
            EncodeUtil.decodeStringList(M_ACTION_DQ, dq, bin);
            foreach (string s in dq) m_action_dq.Add(CLoc.fromKey(s));

            // The immunity hint comes from hints_, which was decoded from bin earlier. When it is
            // true, the engine is told through cheat_ and the local flag is set to match.
            if (EncodeUtil.fromBoolString(hints_.hints_[IMMUNE].getValue())) {
                cheat_.immuneToDrain(position_);
                iAmImmune_ = true;
            }
        }


        /// <summary>
        /// Reads one capture-mission section. Each M_CAP child holds a CAP_REF_ID attribute and
        /// zero or more CaptureMission children. The list is added under its key before the
        /// children are read, so an M_CAP with no children still produces an empty list. A repeated
        /// CAP_REF_ID throws on Add.
        /// </summary>
        private void decodeCaptureMission(string tag, Dictionary<uint, List<CaptureMission>> cms, CEncodedObjectInputBufferI bin) {
            bin.nextTag(tag);
            if (bin.hasChildren()) {
                bin.firstChild();
                while (!bin.reachedEndTag(tag)) {
                    bin.nextTag(M_CAP);
                    Dictionary<string, string> aMap = bin.getAttributes();

                    uint key = EncodeUtil.parseUInt(aMap[CAP_REF_ID]);
                    List<CaptureMission> missions = new List<CaptureMission>();
                    cms.Add(key, missions);

                    if (bin.hasChildren()) {
                        bin.firstChild();
                        while (!bin.reachedEndTag(M_CAP)) missions.Add(new CaptureMission(this, bin));
                    }
                    bin.endTag(M_CAP);
                }
            }
            bin.endTag(tag);
        }


        /// <summary>
        /// aiRestoreLock_ mirrors reloader_ only while base.aiRestored runs, and is cleared
        /// straight after. Sightings, then units, are relinked once the base restore completes.
        /// </summary>
        public override void aiRestored(CStateEvent cse) {
            elogger_.info("Restored started");
            aiRestoreLock_ = reloader_;

            base.aiRestored(cse);
            /*
			 * Attempts to unlock the critical sections within the engine that can cause problems in reloading. 
			 */

            aiRestoreLock_ = false;

            foreach (var v in saiSightings_.Values) v.relink(this);
            foreach (var v in saiUnits_.Values) v.relink(this);

            elogger_.info("Restored done");

            elogger_.info(pname_ + " is now self aware" + (reloader_ ? " again" : "") + ".");
        }


        /// <summary>
        /// Builds the descriptor for this AI with no saved state. It holds the general name hint, a
        /// script-file hint whose default text is "NULL", the drain-immunity hint and the general
        /// file-name hint.
        /// </summary>
        public static CDLLHints getHints() {

            CDLLHints hints = new CDLLHints(new CDLLInfo("EnhancedStandardAI", "Enhanced AI", "AI Used in EDEE", "1.0"));

            hints.addInfo(getGeneralNameHint());
            hints.addInfo(new com.zennedex.empire.common.game.hints.CDLLFileValueHintInfo(SCRIPT_FILE_NAME,
                                                        "AI Script Name",
                                                        "Full Path Location Of The AI Script To Use",
                                                        "NULL"));
            hints.addInfo(getImuuneDrainHint());
            hints.addInfo(getGeneralFileNameHint());
            return hints;
        }


        /// <summary>
        /// A unit that has orders gets the "NO" order, and nothing else changes. Only when the unit
        /// has no orders is a city or producer switched to "CNUT" production with 0. The cast
        /// relies on such units being CProducerUnit.
        /// </summary>
        public void ClearOrders(CUnit useUnit) {
            if (!NoOrders(useUnit))
                base.setUnitOrder(useUnit.gid_, new COrder("NO"));
            else if (useUnit.entry_.isCity() || useUnit.entry_.isProducer()) {
                CProducerUnit cpu = (CProducerUnit)useUnit;
                base.setProduction(cpu.gid_, "CNUT", 0);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the id is unknown. Callers such as the city
        /// decoding above can therefore receive null.
        /// </summary>
        public SAIUnit SAIGetAnyUnitById(uint uid) {
            if (saiUnits_.ContainsKey(uid)) return saiUnits_[uid];
            return null;
        }

        /// <summary>
        /// Same lookup for sightings, returning null when the id has no entry.
        /// </summary>
        public SAISighting SAIGetAnySightingById(uint sid) {
            if (saiSightings_.ContainsKey(sid)) return saiSightings_[sid];
            return null;
        }




    }
}
