/*
 * Writes the full state of the standard AI player into an encoded output buffer. Plain settings go
 * out first as attributes, then inherited children, hints, the unit-type and other string lists,
 * and then a series of nested objects, each opened and closed around its entries. Those nested
 * objects cover land and sea masses, optimisation values, road work, sightings, units, capture
 * missions, production assignments and per-type conditions. Units that appear in several role
 * lists are written in full only once, under the units object; every role list stores only gids.
 * decodeUnitList turns such a gid list back into a dictionary by looking each gid up through
 * SAIGetAnyUnitById, so the units must already be known to that lookup when it runs.
 */
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.ai.standard.common;
using com.zennedex.empire.ai.standard.mass;
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.util.xml;
using System;
using System.Collections.Generic;

namespace com.zennedex.empire.ai.standard
{
    public partial class StandardAIPlayer : AIPlayerData
    {
        /// <summary>
        /// All plain attributes are written before encodeChildren and any nested object, which
        /// keeps the scalar settings together at the top of this player's entry; add new scalar
        /// settings inside this block.
        /// </summary>
        public override void encodeInternal(CEncodedObjectOutputBufferI output)
        {
            encodeAttr(output);
            // Booleans go through EncodeUtil.makeBoolString, while numbers are written with
            // Convert.ToString; each value is keyed by its own attribute constant, which a reader
            // must match.
            output.addAttr(M_EARLY_START, EncodeUtil.makeBoolString(m_early_start));
            output.addAttr(POST_EARLY_START, EncodeUtil.makeBoolString(post_early_start));
            output.addAttr(M_PRIMARY_EXP_DONE, EncodeUtil.makeBoolString(m_primary_exp_done));
            output.addAttr(M_FIRST_TR_DONE, EncodeUtil.makeBoolString(m_first_tr_done));
            output.addAttr(M_BLANK_COUNT_ATTR, Convert.ToString(m_blank_count));
            output.addAttr(M_EXP_AIR, Convert.ToString(m_exp_air));
            output.addAttr(M_EXP_LAND, Convert.ToString(m_exp_land));
            output.addAttr(M_EXP_GROUND, Convert.ToString(m_exp_ground));
            output.addAttr(M_EXP_SEA_ATTR, Convert.ToString(m_exp_sea));
            output.addAttr(M_PRI_EXP_CITY_CRITERIA, Convert.ToString(m_pri_exp_city_criteria));
            output.addAttr(M_PRI_EXP_LAND_CRITERIA, Convert.ToString(m_pri_exp_land_criteria));
            output.addAttr(M_CARRIER_PORTAGE, Convert.ToString(m_carrier_portage));
            output.addAttr(M_DIR_ASSAULT_PER, Convert.ToString(m_dir_assault_per));
            output.addAttr(M_DRAIN_LIMIT, Convert.ToString(m_drain_limit));
            output.addAttr(M_ENEMY_TRANSPORTS_MAX, Convert.ToString(m_enemy_transports_max));
            output.addAttr(M_ENEMY_TRANSPORTS_REG, Convert.ToString(m_enemy_transports_reg));
            output.addAttr(M_NEUT_TRANSPORTS_REG, Convert.ToString(m_neut_transports_reg));
            output.addAttr(M_NUM_ENEMY_CAP_ATTA, Convert.ToString(m_num_enemy_cap_attackers));
            output.addAttr(M_NUM_NAVAL_SUPP_MAX, Convert.ToString(m_num_naval_supp_max));
            output.addAttr(M_NUM_NAVAL_SUPP_REG, Convert.ToString(m_num_naval_supp_reg));
            output.addAttr(M_NUM_NEUTRAL_ATTA, Convert.ToString(m_num_neutral_attackers));
            output.addAttr(M_NUM_OFFSHORE_SUPP_MAX, Convert.ToString(m_num_offshore_supp_max));
            output.addAttr(M_NUM_OFFSHORE_SUPP_REG, Convert.ToString(m_num_offshore_supp_reg));
            output.addAttr(M_SUB_EVADE_COUNT, Convert.ToString(m_sub_evade_count));
            output.addAttr(M_SUB_LURK_RANGE, Convert.ToString(m_sub_lurk_range));
            output.addAttr(M_SUB_STALK_COUNT, Convert.ToString(m_sub_stalk_count));
            output.addAttr(M_SUB_SURFACE_RANGE, Convert.ToString(m_sub_surface_range));
            output.addAttr(M_SUBMERGE_TOLERANCE, Convert.ToString(m_submerge_tolerance));
            output.addAttr(REGIC_VIC, EncodeUtil.makeBoolString(regicide_victory));
            output.addAttr(EVAL_MISSIONS, Convert.ToString(eval_missions));
            output.addAttr(EVAL_COUNT, Convert.ToString(eval_count));
            output.addAttr(M_THREAT_TOLERANCE, Convert.ToString(m_threat_tolerance));
            output.addAttr(M_EVAL_START, Convert.ToString(m_eval_start));
            output.addAttr(M_LOSSES_RANGE, Convert.ToString(m_losses_range));
            output.addAttr(M_EXP_NUM_SEA_SQ_PER_EXP, Convert.ToString(m_exp_num_sea_sq_per_exp));
            output.addAttr(M_EXP_NUM_ADD_CITIES, Convert.ToString(m_exp_num_add_cities));
            output.addAttr(M_EXP_NUM_LAND_UNITS_EXP, Convert.ToString(m_exp_num_land_units_exp));
            output.addAttr(M_EXP_NUM_LAND_UNITS_EXP_SIZE, Convert.ToString(m_exp_num_land_units_exp_size));
            output.addAttr(M_MAX_RANGE_BASE, Convert.ToString(m_max_range_base));
            output.addAttr(M_MIN_RANGE_BASE, Convert.ToString(m_min_range_base));
            output.addAttr(M_PM_PROD_TOLERANCE, Convert.ToString(m_pm_prod_tolerance));
            output.addAttr(M_PM_IDLE_TOLERANCE, Convert.ToString(m_pm_idle_tolerance));
            output.addAttr(M_PM_EXTRA_PROD_TOLERANCE, Convert.ToString(m_pm_extra_prod_tolerance));
            output.addAttr(M_THREAT_EVAL_DIST, Convert.ToString(this.m_threat_eval_distance));
            output.addAttr(M_THREAT_AGE, Convert.ToString(this.m_threat_age));
            output.addAttr(M_FUDGE_FAC, Convert.ToString(this.m_fudge_factor));
            output.addAttr(M_LM_INIT, EncodeUtil.makeBoolString(this.m_lm_init));
            output.addAttr(CAPKILL, EncodeUtil.makeBoolString(this.capitalKill_));
            output.addAttr(IMPCIT, EncodeUtil.makeBoolString(this.importantCities_));
            output.addAttr(FILE_LOADED, EncodeUtil.makeBoolString(this.fileLoaded_));

            // Inherited child content is written after this class's attributes and before the
            // hints and lists.
            encodeChildren(output);

            //  hints

            hints_.encode(output);

            //  unit type string lists

            EncodeUtil.encodeStringList(M_UT_AIR_EXPLORE, this.m_ut_air_explore, output);
            // Each unit-type list is written under its own tag constant with
            // EncodeUtil.encodeStringList, one call per list.
            EncodeUtil.encodeStringList(M_UT_UNIT_DISBAND, this.m_ut_unit_disband, output);
            EncodeUtil.encodeStringList(M_UT_SUPPLY, this.m_ut_supply, output);
            EncodeUtil.encodeStringList(M_UT_BASE, this.m_ut_base, output);
            EncodeUtil.encodeStringList(M_UT_CARRIER, this.m_ut_carrier, output);
            EncodeUtil.encodeStringList(M_UT_CARRIER_ESCORTS, this.m_ut_carrier_escorts, output);
            EncodeUtil.encodeStringList(M_UT_CARRIER_GROUPS, this.m_ut_carrier_groups, output);
            EncodeUtil.encodeStringList(M_UT_CITY_RETAKE, this.m_ut_city_retake, output);
            EncodeUtil.encodeStringList(M_UT_EARLY_CQ, this.m_ut_early_cq, output);
            EncodeUtil.encodeStringList(M_UT_EARLY_EX, this.m_ut_early_ex, output);
            EncodeUtil.encodeStringList(M_UT_EARLY_TR, this.m_ut_early_tr, output);
            EncodeUtil.encodeStringList(M_UT_ENEMY_CAP_AIR_SUPPORT, this.m_ut_enemy_cap_air_support, output);
            EncodeUtil.encodeStringList(M_UT_ENEMY_CAP_ATT, this.m_ut_enemy_cap_att, output);
            EncodeUtil.encodeStringList(M_UT_ENEMY_CAP_ATT4TR, this.m_ut_enemy_cap_att4tr, output);
            EncodeUtil.encodeStringList(M_UT_ENEMY_CAP_LAND_SUPPORT, this.m_ut_enemy_cap_land_support, output);
            EncodeUtil.encodeStringList(M_UT_ENEMY_CAP_SEA_SUPPORT, this.m_ut_enemy_cap_sea_support, output);
            EncodeUtil.encodeStringList(M_UT_ENEMY_CAP_TR, this.m_ut_enemy_cap_tr, output);
            EncodeUtil.encodeStringList(M_UT_ENGINEER, this.m_ut_engineer, output);
            EncodeUtil.encodeStringList(M_UT_FORT, this.m_ut_fort, output);
            EncodeUtil.encodeStringList(M_UT_GROUND_EXPLORE, this.m_ut_grnd_explore, output);
            EncodeUtil.encodeStringList(M_UT_LAND_EXPLORE, this.m_ut_land_explore, output);
            EncodeUtil.encodeStringList(M_UT_NEUT_CAP_ATT, this.m_ut_neut_cap_att, output);
            EncodeUtil.encodeStringList(M_UT_NEUT_CAP_ATT4TR, this.m_ut_neut_cap_att4tr, output);
            EncodeUtil.encodeStringList(M_UT_NEUT_CAP_TR, this.m_ut_neut_cap_tr, output);
            EncodeUtil.encodeStringList(M_UT_NUKE, this.m_ut_nuke, output);
            EncodeUtil.encodeStringList(M_UT_PLACEMENT, this.m_ut_placement, output);
            EncodeUtil.encodeStringList(M_UT_PORTS, this.m_ut_ports, output);
            EncodeUtil.encodeStringList(M_UT_PROD_HALT, this.m_ut_prod_halt, output);
            EncodeUtil.encodeStringList(M_UT_RES_FAC, this.m_ut_res_fac, output);
            EncodeUtil.encodeStringList(M_UT_ROCKET, this.m_ut_rocket, output);
            EncodeUtil.encodeStringList(M_UT_SATELLITE, this.m_ut_satellite, output);
            EncodeUtil.encodeStringList(M_UT_SEA_EXPLORE, this.m_ut_sea_explore, output);
            EncodeUtil.encodeStringList(M_UT_SELECTION, this.m_ut_selection, output);
            EncodeUtil.encodeStringList(M_UT_SUB_DEEP, this.m_ut_sub_deep, output);
            EncodeUtil.encodeStringList(M_UT_SUB_SUBMERGED, this.m_ut_sub_submerged, output);
            EncodeUtil.encodeStringList(M_UT_SUB_SURFACE, this.m_ut_sub_surface, output);
            EncodeUtil.encodeStringList(M_UT_SUB_TARGETS, this.m_ut_sub_targets, output);
            EncodeUtil.encodeStringList(M_UT_SUBS, this.m_ut_subs, output);

            // the other slists

            EncodeUtil.encodeStringList(M_CAP_TYPES, this.m_cap_types, output);
            // The remaining string lists use the same helper and the same one-tag-per-list pattern
            // as the unit-type lists.
            EncodeUtil.encodeStringList(M_IMP_TYPES, this.m_imp_types, output);
            EncodeUtil.encodeStringList(M_BPTS_TYPES, this.m_bpts_types, output);
            EncodeUtil.encodeStringList(M_SPARE_TYPES, this.m_spare_types, output);

            // distylists

            EncodeUtil.encodeDSI(M_EVADE_DIST, this.m_evade_dist, output);
            // These three fields are written with EncodeUtil.encodeDSI under their own tags.
            EncodeUtil.encodeDSI(M_NEEDS_REPAIR, this.m_needs_repair, output);
            EncodeUtil.encodeDSI(M_PRESERVED_PROD, this.m_preserve_prod, output);

            // land and sea masses

            output.openObject(M_LAND_MASSES);

            // Each land mass writes itself inside the M_LAND_MASSES wrapper, and the wrapper is
            // closed by the matching objectEnd call; an empty collection still produces an empty
            // wrapper.
            foreach (LandMass l in this.m_land_masses)
            {
                l.encode(output);
            }
            output.objectEnd();
            output.openObject(M_SEA_MASSES);

            // The sea-mass collection is enumerated as LandMass objects and encoded the same way,
            // inside its own wrapper.
            foreach (LandMass l in this.m_sea_masses)
            {
                l.encode(output);
            }
            output.objectEnd();
            output.openObject(M_OPTS);

            // do lms
            output.addAttr("L", Convert.ToString(m_lm_opt.Length));
            // The loop runs to the length of m_lm_opt and reads m_sm_opt at the same index, so
            // m_sm_opt must be at least that long or indexing throws IndexOutOfRangeException. For
            // example, a length of 3 gives L=3, then L0, S0, L1, S1, L2, S2.
            for (int i = 0; i < m_lm_opt.Length; i++)
            {
                output.addAttr("L" + Convert.ToString(i), Convert.ToString(m_lm_opt[i]));
                output.addAttr("S" + Convert.ToString(i), Convert.ToString(m_sm_opt[i]));
            }
            output.objectEnd();
            output.openObject("RWKS");

            // Road work goes under the literal tag RWKS rather than a named constant.
            foreach (RoadData r in this.m_road_work)
            {
                r.encode(output);
            }
            output.objectEnd();

            output.openObject(M_SIGHTINGS);

            // Only the dictionary values are written, in the dictionary's enumeration order; each
            // sighting encodes itself.
            foreach (SAISighting sai in saiSightings_.Values)
            {
                sai.encode(output);
            }
            output.objectEnd();

            output.openObject(M_UNITS);

            // This is where each unit is written in full; the role lists further down refer back
            // to these units by gid only.
            foreach (SAIUnit sai in saiUnits_.Values)
            {
                sai.encode(output);
            }
            output.objectEnd();

            // Neutral and enemy capture missions share one helper and differ only in their wrapper
            // tag.
            encodeCaptureMissions(M_NEUTRAL_CAPS, m_neutral_caps, output);
            encodeCaptureMissions(M_ENEMY_CAPS, m_enemy_caps, output);

            // functional encodables

            output.openObject(M_PROD_MAP);

            // Only the production assignments are written; the m_prod_map keys are not part of the
            // output.
            foreach (ProductionAssignment pa in m_prod_map.Values)
            {
                pa.encode(output);
            }
            output.objectEnd();

            output.openObject(M_COND_MAP);

            foreach (KeyValuePair<string, ROETypeConditions> entry in m_condition_map)
            {
                output.openObject("I");
                output.addTextObject(UTYPE, entry.Key);
                entry.Value.encode(output);
                output.objectEnd();
            }
            output.objectEnd();

            // unit lists are written as slists of gids

            List<string> cities = new List<string>();

            // m_cities is enumerated directly as SAIUnit items rather than as dictionary values,
            // so its gid list is built here instead of through encodeUnitList.
            foreach (SAIUnit sai in m_cities)
            {
                cities.Add(Convert.ToString(sai.unit_.gid_));
            }
            EncodeUtil.encodeStringList(M_CITIES, cities, output);
            // Every other unit role list goes through encodeUnitList, which reduces each list to
            // the gids of its units.
            encodeUnitList(M_EXPLORERS, m_explorers, output);
            encodeUnitList(M_REACTORS, m_reactors, output);
            encodeUnitList(M_ENGINEERS, m_engineers, output);
            encodeUnitList(M_OIL_FACS, m_oil_facilities, output);
            encodeUnitList(M_BASES, m_bases, output);
            encodeUnitList(M_PORTS, m_ports, output);
            encodeUnitList(M_MISSILES, m_missiles, output);
            encodeUnitList(M_NUKES, m_nukes, output);
            encodeUnitList(M_FORTS, m_forts, output);
            encodeUnitList(M_CARRIERS, m_carriers, output);
            encodeUnitList(M_SUBS, m_subs, output);
            encodeUnitList(M_REGICIDE_UNITS, m_regicide_units, output);
            encodeUnitList(M_SATELLITES, m_satellites, output);

            // Mines I own ...
            // and mines marked for removal

            List<String> mines = new List<string>(this.mines_i_own.Keys);
            // Only the mine keys are written; whatever values the dictionary holds are dropped.
            EncodeUtil.encodeStringList(MINES_I_OWN, mines, output);

            // The same local is reused for the removal set, which is also written as its keys
            // only.
            mines = new List<String>(this.mines_to_remove.Keys);
            EncodeUtil.encodeStringList(MINES_TO_REMOVE, mines, output);

            // capital loc, if set

            if (this.m_capital_loc != null)
            {
                // When m_capital_loc is null, no M_CAPITAL_LOC object is written at all, so a
                // reader has to treat its absence as "not set".
                output.addTextObject(M_CAPITAL_LOC, this.m_capital_loc.getKey());
            }

            // and the action dq

            List<string> maplocs = new List<string>();

            // Each location is reduced to its getKey string, and the list keeps the order in which
            // m_action_dq enumerates.
            foreach (CLoc l in this.m_action_dq)
            {
                maplocs.Add(l.getKey());
            }

            EncodeUtil.encodeStringList(M_ACTION_DQ, maplocs, output);
        }

        /// <summary>
        /// Writes one M_CAP object per dictionary entry, carrying the uint key as the CAP_REF_ID
        /// attribute and then each mission's own encoding. A key with an empty mission list still
        /// yields an M_CAP holding only its attribute, and an empty dictionary yields just the open
        /// and closed tag object.
        /// </summary>
        private void encodeCaptureMissions(string tag, Dictionary<uint, List<CaptureMission>> cms, CEncodedObjectOutputBufferI output)
        {
            output.openObject(tag);

            foreach (KeyValuePair<uint, List<CaptureMission>> klm in cms)
            {
                output.openObject(M_CAP);
                output.addAttr(CAP_REF_ID, Convert.ToString(klm.Key));
                foreach (CaptureMission m in klm.Value)
                {
                    m.encode(output);
                }
                output.objectEnd();
            }
            output.objectEnd();
        }

        /// <summary>
        /// Ignores the dictionary keys and writes the gid taken from each unit's unit_.gid_ field,
        /// in value-enumeration order, as one string list under the given tag.
        /// </summary>
        private void encodeUnitList(string tag, Dictionary<uint, SAIUnit> saiUnits, CEncodedObjectOutputBufferI output)
        {
            List<string> gidlist = new List<string>();

            foreach(SAIUnit sai in saiUnits.Values)
            {
                gidlist.Add(Convert.ToString(sai.unit_.gid_));
            }

            EncodeUtil.encodeStringList(tag, gidlist, output);
        }

        /// <summary>
        /// Reads the string list under the tag, parses each entry with EncodeUtil.parseUInt and
        /// resolves it through SAIGetAnyUnitById. Each unit is then added keyed by its own gid_,
        /// not by the parsed string, so a gid that appears twice makes Dictionary.Add throw
        /// ArgumentException. The caller supplies the dictionary to fill, and any entries already
        /// in it stay in place.
        /// </summary>
        private void decodeUnitList(string tag, Dictionary<uint, SAIUnit> saiUnits, CEncodedObjectInputBufferI bin)
        {
            List<string> gidlist = new List<string>();

            EncodeUtil.decodeStringList(tag, gidlist, bin);

            foreach (String s in gidlist)
            {
                uint key = EncodeUtil.parseUInt(s);
                SAIUnit sai = SAIGetAnyUnitById(key);
                saiUnits.Add(sai.gid_, sai);
            }
        }

    }
}
