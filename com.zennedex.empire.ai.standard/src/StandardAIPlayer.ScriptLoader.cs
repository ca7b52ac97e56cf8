/*
 * Reads the standard AI's tuning script and loads it into this player's settings: rules of
 * engagement, lists of unit type ids (BIDs), BID-to-number maps and single integer settings. The
 * script is read from the named file if it exists, otherwise from the built-in DEFAULT_SCRIPT
 * text. Each line is split into square-bracket groups by GetDelimString; the first group is the
 * key that picks the handler, and rule lines carry round-bracket groups inside the third group.
 * BIDs are looked up through query_, so it must be set before loading, and messages go to
 * elogger_.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

using com.zennedex.empire.common.util.xml;

using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.ai.standard.common;

namespace com.zennedex.empire.ai.standard
{
	public partial class StandardAIPlayer : AIPlayerData
	{
		/////////////// ROE loader ////////////////
		private void LoadPropertiesScript(string fname)
		{
			// Handles one script line at a time, so a key may appear more than once. List handlers
			// append, map handlers overwrite per key and scalar keys overwrite the field, so the
			// last line for a scalar or map key wins. Lists grow with each repeat, or with each
			// further load.
			elogger_.info("Loading Script File: "+fname);
			StreamReader fp = null;

			try
			{
				StringData tempUse = new StringData();

				// A null, empty or missing path is not an error. The built-in DEFAULT_SCRIPT is
				// wrapped as UTF-8 in a MemoryStream, so the rest of the loop reads both sources
				// the same way.
				if(string.IsNullOrEmpty(fname) || !File.Exists(fname))
				{
					// for embedded and mobile devices, fname can not be reached; so script has to be reached a different way
					MemoryStream ms=new MemoryStream(Encoding.UTF8.GetBytes(DEFAULT_SCRIPT));
					fp=new StreamReader(ms);
				}
				else
				{
					fp = new StreamReader(fname);
				}

				// ReadLine returns null at the end of the stream, and that is the only exit from
				// this loop apart from an exception.
				while (true)
				{
					string buf = fp.ReadLine();
					if (buf == null) break;

					// Only lines whose first character is '[' are parsed. Comment lines, indented
					// lines and blank lines are dropped here.
					if (!buf.StartsWith("[")) continue;

					if (GetBracketedString(1, tempUse, buf) == false)
					{
						continue;	// blank line and eof handling
					}

					// Keys are matched exactly and case-sensitively, through _tcscmp. A key
					// matching none of the branches below is ignored without a log entry.
					if (_tcscmp(tempUse, "SAI_ROE"))
					{
						ProcessROELine(buf);
					}
					else if (_tcscmp(tempUse, "SAI_ROE_PRI"))
					{
						ProcessROEPriority(buf);
					}
					else if (_tcscmp(tempUse, "SAI_ROE_DEF"))
					{
						ProcessROEDefault(buf);
					}
					// this is where all of the Under The Hood stuff starts.
					else if (_tcscmp(tempUse, "SAI_UT_AIR_EXPLORE"))
					{
						// Each of these keys fills one list with the BIDs in groups 2 and onward.
						// Existing entries are kept, so this adds to whatever the list already
						// holds.
						ProcessROEBasicIdVector(buf, m_ut_air_explore);
					}
					else if (_tcscmp(tempUse, "SAI_UT_LAND_EXPLORE"))
					{
						ProcessROEBasicIdVector(buf, m_ut_land_explore);
					}
					else if (_tcscmp(tempUse, "SAI_UT_GRND_EXPLORE"))
					{
						ProcessROEBasicIdVector(buf, m_ut_grnd_explore);
					}
					else if (_tcscmp(tempUse, "SAI_UT_SEA_EXPLORE"))
					{
						ProcessROEBasicIdVector(buf, m_ut_sea_explore);
					}
					else if (_tcscmp(tempUse, "SAI_UT_NEUT_CAP_ATT"))
					{
						ProcessROEBasicIdVector(buf, m_ut_neut_cap_att);
					}
					else if (_tcscmp(tempUse, "SAI_UT_NEUT_CAP_ATT4TR"))
					{
						ProcessROEBasicIdVector(buf, m_ut_neut_cap_att4tr);
					}
					else if (_tcscmp(tempUse, "SAI_UT_NEUT_CAP_TR"))
					{
						ProcessROEBasicIdVector(buf, m_ut_neut_cap_tr);
					}
					else if (_tcscmp(tempUse, "SAI_UT_PROD_HALT"))
					{
						ProcessROEBasicIdVector(buf, m_ut_prod_halt);
					}
					else if (_tcscmp(tempUse, "SAI_UT_UNIT_DISBAND"))
					{
						ProcessROEBasicIdVector(buf, m_ut_unit_disband);
					}
					else if (_tcscmp(tempUse, "SAI_UT_ENEMY_CAP_TR"))
					{
						ProcessROEBasicIdVector(buf, m_ut_enemy_cap_tr);
					}
					else if (_tcscmp(tempUse, "SAI_UT_ENEMY_CAP_ATT"))
					{
						ProcessROEBasicIdVector(buf, m_ut_enemy_cap_att);
					}
					else if (_tcscmp(tempUse, "SAI_UT_ENEMY_CAP_ATT4TR"))
					{
						ProcessROEBasicIdVector(buf, m_ut_enemy_cap_att4tr);
					}
					else if (_tcscmp(tempUse, "SAI_UT_ENEMY_CAP_AIR_SUPPORT"))
					{
						ProcessROEBasicIdVector(buf, m_ut_enemy_cap_air_support);
					}
					else if (_tcscmp(tempUse, "SAI_UT_ENEMY_CAP_LAND_SUPPORT"))
					{
						ProcessROEBasicIdVector(buf, m_ut_enemy_cap_land_support);
					}
					else if (_tcscmp(tempUse, "SAI_UT_ENEMY_CAP_SEA_SUPPORT"))
					{
						ProcessROEBasicIdVector(buf, m_ut_enemy_cap_sea_support);
					}
					else if (_tcscmp(tempUse, "SAI_UT_EARLY_CQ"))
					{
						ProcessROEBasicIdVector(buf, m_ut_early_cq);
					}
					else if (_tcscmp(tempUse, "SAI_UT_EARLY_TR"))
					{
						ProcessROEBasicIdVector(buf, m_ut_early_tr);
					}
					else if (_tcscmp(tempUse, "SAI_UT_EARLY_EX"))
					{
						ProcessROEBasicIdVector(buf, m_ut_early_ex);
					}
					else if (_tcscmp(tempUse, "SAI_UT_SATELLITE"))
					{
						ProcessROEBasicIdVector(buf, m_ut_satellite);
					}
					else if (_tcscmp(tempUse, "SAI_UT_ROCKET"))
					{
						ProcessROEBasicIdVector(buf, m_ut_rocket);
					}
					else if (_tcscmp(tempUse, "SAI_UT_NUKE"))
					{
						ProcessROEBasicIdVector(buf, m_ut_nuke);
					}
					else if (_tcscmp(tempUse, "SAI_UT_ENGINEER"))
					{
						ProcessROEBasicIdVector(buf, m_ut_engineer);
					}
					else if (_tcscmp(tempUse, "SAI_UT_SUPPLY"))
					{
						ProcessROEBasicIdVector(buf, m_ut_supply);
					}
					else if (_tcscmp(tempUse, "SAI_UT_RES_FAC"))
					{
						ProcessROEBasicIdVector(buf, m_ut_res_fac);
					}
					else if (_tcscmp(tempUse, "SAI_UT_PORTS"))
					{
						ProcessROEBasicIdVector(buf, m_ut_ports);
					}
					else if (_tcscmp(tempUse, "SAI_UT_BASE"))
					{
						ProcessROEBasicIdVector(buf, m_ut_base);
					}
					else if (_tcscmp(tempUse, "SAI_UT_FORT"))
					{
						ProcessROEBasicIdVector(buf, m_ut_fort);
					}
					else if (_tcscmp(tempUse, "SAI_UT_CARRIER"))
					{
						ProcessROEBasicIdVector(buf, m_ut_carrier);
					}
					else if (_tcscmp(tempUse, "SAI_UT_CARRIER_GROUP"))
					{
						ProcessROEBasicIdVector(buf, m_ut_carrier_groups);
					}
					else if (_tcscmp(tempUse, "SAI_UT_SUBS"))
					{
						ProcessROEBasicIdVector(buf, m_ut_subs);
					}
					else if (_tcscmp(tempUse, "SAI_UT_SUB_SURFACE"))
					{
						ProcessROEBasicIdVector(buf, m_ut_sub_surface);
					}
					else if (_tcscmp(tempUse, "SAI_UT_SUB_SUBMERGED"))
					{
						ProcessROEBasicIdVector(buf, m_ut_sub_submerged);
					}
					else if (_tcscmp(tempUse, "SAI_UT_SUB_DEEP"))
					{
						ProcessROEBasicIdVector(buf, m_ut_sub_deep);
					}
					else if (_tcscmp(tempUse, "SAI_UT_SUB_TARGETS"))
					{
						ProcessROEBasicIdVector(buf, m_ut_sub_targets);
					}
					else if (_tcscmp(tempUse, "SAI_UT_CARRIER_ESCORTS"))
					{
						ProcessROEBasicIdVector(buf, m_ut_carrier_escorts);
					}
					else if (_tcscmp(tempUse, "SAI_UT_CITY_RETAKE"))
					{
						ProcessROEBasicIdVector(buf, m_ut_city_retake);
					}
					else if (_tcscmp(tempUse, "SAI_UT_SELECTION"))
					{
						ProcessROEBasicIdVector(buf, m_ut_selection);
					}
					else if (_tcscmp(tempUse, "SAI_UT_PLACEMENT"))
					{
						ProcessROEBasicIdVector(buf, m_ut_placement);
					}
					else if (_tcscmp(tempUse, "SAI_PRESERVE_PROD"))
					{
						// Groups here take the form "(bid)(number)", for example
						// "[SAI_PRESERVE_PROD][(B1)(2)]", which stores 2 under B1 if B1 is a known
						// BID.
						ProcessRoeIntMap(buf, m_preserve_prod);
					}
					else if (_tcscmp(tempUse, "SAI_DRAIN_LIMIT"))
					{
						// Scalar keys read only group 2. If that group is absent the field keeps
						// its earlier value, and any groups after it are ignored.
						if (GetBracketedString(2, tempUse, buf))
						{
							m_drain_limit = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_NUM_NEUTRAL_ATTACKERS"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_num_neutral_attackers = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_NUM_ENEMY_CAP_ATTACKERS"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_num_enemy_cap_attackers = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_SPARE_TYPES"))
					{
						// This is the same list parsing as the SAI_UT_ keys, through
						// ProcessROEBasicIdDeque.
						ProcessROEBasicIdDeque(buf, m_spare_types);
					}
					else if (_tcscmp(tempUse, "SAI_SUBMERGE_TOLERANCE"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_submerge_tolerance = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_SUB_LURK_RANGE"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_sub_lurk_range = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_SUB_STALK_COUNT"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_sub_stalk_count = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_SUB_EVADE_COUNT"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_sub_evade_count = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_EVADE_DIST"))
					{
						ProcessRoeIntMap(buf, m_evade_dist);
					}
					else if (_tcscmp(tempUse, "SAI_NEEDS_REPAIR"))
					{
						ProcessRoeIntMap(buf, m_needs_repair);
					}
					else if (_tcscmp(tempUse, "SAI_SUB_SURFACE_RANGE"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_sub_surface_range = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_CARRIER_PORTAGE"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_carrier_portage = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_NEXT_CAP_PROD"))
					{
						ProcessROEBasicIdDeque(buf, m_cap_types);
					}
					else if (_tcscmp(tempUse, "SAI_NEXT_IMP_PROD"))
					{
						ProcessROEBasicIdDeque(buf, m_imp_types);
					}
					else if (_tcscmp(tempUse, "SAI_BUYPOINT_TYPES"))
					{
						ProcessROEBasicIdDeque(buf, m_bpts_types);
					}
					else if (_tcscmp(tempUse, "SAI_NUM_OFFSHORE_SUPP_REG"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_num_offshore_supp_reg = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_NUM_OFFSHORE_SUPP_MAX"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_num_offshore_supp_max = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_NUM_NAVAL_SUPP_REG"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_num_naval_supp_reg = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_NUM_NAVAL_SUPP_MAX"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_num_naval_supp_max = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_DIR_ASSAULT_PER"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_dir_assault_per = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_NEUT_TRANSPORTS_REG"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_neut_transports_reg = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_ENEMY_TRANSPORTS_MAX"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_enemy_transports_max = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_ENEMY_TRANSPORTS_REG"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_enemy_transports_reg = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_PRI_EXP_CITY_CRITERIA"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_pri_exp_city_criteria = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_PRI_EXP_LAND_CRITERIA"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_pri_exp_land_criteria = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_THREAT_TOLERANCE"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_threat_tolerance = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_LOSSES_RANGE"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_losses_range = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_EVAL_START"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_eval_start = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_NUM_ADD_CITIES"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_exp_num_add_cities = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_NUM_LAND_UNITS_EXP"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_exp_num_land_units_exp = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_NUM_SEA_SQ_PER_EXP"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_exp_num_sea_sq_per_exp = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_NUM_LAND_UNITS_EXP_SIZE"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_exp_num_land_units_exp_size = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_MAX_BASE_RANGE"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_max_range_base = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_MIN_BASE_RANGE"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_min_range_base = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_PM_PROD_TOLERANCE"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_pm_prod_tolerance = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_PM_IDLE_TOLERANCE"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_pm_idle_tolerance = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_PM_EXTRA_PROD_TOLERANCE"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_pm_extra_prod_tolerance = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_THREAT_EVAL_DISTANCE"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_threat_eval_distance = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_THREAT_AGE"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_threat_age = EncodeUtil.parseInt(tempUse.s);
						}
					}
					else if (_tcscmp(tempUse, "SAI_MISSION_REVIEW_FUDGE"))
					{
						if (GetBracketedString(2, tempUse, buf))
						{
							m_fudge_factor = EncodeUtil.parseInt(tempUse.s);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception from a handler ends the whole load after it is logged. Settings
				// from lines already processed stay in place, and later lines are not read.
				elogger_.info((ex));
				return;
			}
			finally
			{
				// This still runs after the return in the catch. Close errors are swallowed so
				// that they cannot hide the exception already logged.
				if (fp != null)
				{
					try
					{
						fp.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/////////////////////////////////////////////
		// This function processes a line in a ROE file. This
		// is usually the BIDs followed by the response. In the
		// case of a 'pri' group, the response is only a priority.
		// The third case is actually the rule.
		private void ProcessROELine(string ls)
		{
			// Adds one conditional rule for a BID from a line like
			// "[SAI_ROE][bid][(A)(LVL)(EQ)(SB)][ME]". Group 2 is the BID, group 3 the condition
			// list and group 4 the action code. The rule is appended to that BID's
			// ROETypeConditions, so the order of lines in the script is the order of the rules.
			int action = -1;
			string build_id = null;
			StringData tempUse = new StringData();

			if (GetBracketedString(2, tempUse, ls))
			{
				build_id = tempUse.s;
			}
			else
			{
				return;
			}

			// bidCheck only logs an unknown BID. The rule is still stored under it, unlike the
			// list handlers, which skip unknown BIDs.
			bidCheck(build_id);

			// The action code is read before the conditions. ME gives 1, NA gives 0, FE gives 3
			// and EV gives 4. Any other code, or a missing group 4, drops the line without
			// logging.
			if (GetBracketedString(4, tempUse, ls))
			{
				if (_tcscmp(tempUse, "ME"))
				{
					action = 1;
				}
				else if (_tcscmp(tempUse, "NA"))
				{
					action = 0;
				}
				else if (_tcscmp(tempUse, "FE"))
				{
					action = 3;
				}
				else if (_tcscmp(tempUse, "EV"))
				{
					action = 4;
				}
				if (action < 0) return;
			}
			else
			{
				return;
			}

			if (!GetBracketedString(3, tempUse, ls)) return;

			StringData group = new StringData();
			bool use_and = false;
			ROETypeConditions rtc;

			// The map entry for the BID is created before any condition is checked. A line
			// rejected later by bad_flag therefore still leaves an entry, possibly with no rules.
			if (m_condition_map.ContainsKey(build_id))
			{
				rtc = m_condition_map[build_id];
			}
			else
			{
				rtc = new ROETypeConditions();
				m_condition_map[build_id] = rtc;
			}

			// The first round group selects how the conditions combine: text beginning with 'A'
			// sets use_and. Anything else, or no round groups at all, leaves it false.
			if (GetCurvedBracketedString(1, group, tempUse.s))
			{
				if (group.s.StartsWith('A')) use_and = true;
			}

			RoeConditionSet rcs = new RoeConditionSet(use_and);

			// Conditions are read as triplets of type, operator and value starting at round group
			// 2. For "(A)(LVL)(EQ)(SB)(PLY)(NE)(NEUT)", k covers 2–4 and then 5–7. Group 8 is
			// missing, so the loop ends with two conditions. Any incomplete trailing triplet is
			// dropped.
			int k = 2;
			while (true)
			{
				string cond_type = null;
				int cond_op = 0;
				string valuation = null;
				bool bad_flag = false;

				if (GetCurvedBracketedString(k, group, tempUse.s))
				{
					if (_tcscmp(group, "LVL")) cond_type = "CT_LEVEL";
					else if (_tcscmp(group, "DIS")) cond_type = "CT_DIST";
					else if (_tcscmp(group, "PLY")) cond_type = "CT_PLAYER";
					else if (_tcscmp(group, "TYPE")) cond_type = "CT_TYPE";
					else if (_tcscmp(group, "RNG")) cond_type = "CT_RANGE";
					else if (_tcscmp(group, "DMG")) cond_type = "CT_HITS";
					else if (_tcscmp(group, "HOST")) cond_type = "CT_HOSTED";
					else if (_tcscmp(group, "UNIT")) cond_type = "CT_UNITS";
					else if (_tcscmp(group, "PEFF")) cond_type = "CT_PEFF"; else bad_flag = true;
				}
				else
				{
					break;
				}
				k++;

				if (GetCurvedBracketedString(k, group, tempUse.s))
				{
					if (_tcscmp(group, "NE")) cond_op = ROE_Condition.OT_NE;
					else if (_tcscmp(group, "EQ")) cond_op = ROE_Condition.OT_EQ;
					else if (_tcscmp(group, "LE")) cond_op = ROE_Condition.OT_LE;
					else if (_tcscmp(group, "LT")) cond_op = ROE_Condition.OT_LT;
					else if (_tcscmp(group, "GT")) cond_op = ROE_Condition.OT_GT;
					else if (_tcscmp(group, "GE")) cond_op = ROE_Condition.OT_GE; else bad_flag = true;
				}
				else
				{
					break;
				}
				k++;

				if (GetCurvedBracketedString(k, group, tempUse.s))
				{
					// semantic/grammar check
					switch (cond_type)
					{
						// Level and player values are turned into fixed names here. A value not in
						// these tables sets bad_flag.
						case "CT_LEVEL":
							if (_tcscmp(group, "SB"))
							{
								valuation = "LEVEL_SUB";
							}
							else if (_tcscmp(group, "GR"))
							{
								valuation = "LEVEL_GROUND";
							}
							else if (_tcscmp(group, "OF"))
							{
								valuation = "LEVEL_OVERFLIGHT";
							}
							else if (_tcscmp(group, "OB"))
							{
								valuation = "LEVEL_ORBITAL";
							}
							else if (_tcscmp(group, "RE"))
							{
								valuation = "LEVEL_ORBITAL_REENTRY";
							}
							else
							{
								bad_flag = true;
							}
							break;
						// Hit, efficiency, distance and type values are passed on as raw text.
						// They are not checked here and are interpreted by ROE_Condition or
						// whatever reads it.
						case "CT_HITS":
						case "CT_PEFF":
							valuation = group.s;
							break;
						case "CT_DIST":
							valuation = group.s;
							break;
						case "CT_RANGE":
							{
								if (_tcscmp(group, "FRNG"))
								{
									valuation = "CTR_FRANGE";
								}
								else
								{
									bad_flag = true;
								}
							}
							break;
						case "CT_PLAYER":
							// The value text "OF" maps to PLY_HUMAN_LOCAL under PLY, but to
							// LEVEL_OVERFLIGHT under LVL. The meaning of a value depends on the
							// type before it.
							if (_tcscmp(group, "NEUT")) valuation = "NEUTRAL_PLAYER_ID";
							else if (_tcscmp(group, "COMP")) valuation = "PLY_COMPUTER";
							else if (_tcscmp(group, "OF")) valuation = "PLY_HUMAN_LOCAL";
							else bad_flag = true;
							break;
						case "CT_TYPE":
							valuation = group.s;
							break;
						case "CT_HOSTED":
							// Hosted and unit flags never reject a value. Anything starting with
							// 'T' becomes "TRUE" and everything else, including an empty group,
							// becomes "FALSE".
							if (group.s.StartsWith('T'))
							{
								valuation = "TRUE";
							}
							else
							{
								valuation = "FALSE";
							}
							break;
						case "CT_UNITS":
							if (group.s.StartsWith('T'))
							{
								valuation = "TRUE";
							}
							else
							{
								valuation = "FALSE";
							}
							break;
						default:
							bad_flag = true;
							break;
					}
					// bad_flag may have been set by the type or operator groups as well as by the
					// value. It is only acted on here, after the value group is read, so a triplet
					// cut short before its value ends the list without a log entry. A bad line
					// stores no rule.
					if (bad_flag)
					{
						elogger_.info("Bad AI Script Data : " + ls);
						return;
					}
				}
				else
				{
					break;
				}
				k++;
				// Done semantic check
				rcs.AddCondition(new ROE_Condition(cond_type, cond_op, valuation));
			}

			// An empty condition list is still stored. This happens when group 3 has no round
			// groups, or only the combiner.
			rtc.conditions.Add(new RoeConditionCheck(rcs, action));
		}

		private void ProcessROEPriority(string ls)
		{
			// Sets the priority of one response BID within a BID's rules, from
			// "[SAI_ROE_PRI][bid][response][number]".
			StringData tempUse = new StringData();

			string build_id = null;
			if (GetBracketedString(2, tempUse, ls)) build_id = tempUse.s;
			bidCheck(build_id);

			string response_bid = null;
			if (GetBracketedString(3, tempUse, ls)) response_bid = tempUse.s;
			bidCheck(response_bid);

			// Both BIDs and group 4 must be present; otherwise nothing is stored. The earlier
			// bidCheck calls only log, so unknown BIDs are still accepted.
			if (build_id != null && response_bid != null && GetBracketedString(4, tempUse, ls))
			{
				int priority = EncodeUtil.parseInt(tempUse.s);

				ROETypeConditions rtc;
				if (m_condition_map.ContainsKey(build_id))
				{
					rtc = m_condition_map[build_id];
				}
				else
				{
					rtc = new ROETypeConditions();
					m_condition_map.Add(build_id, rtc);
				}

				// A repeated bid and response pair overwrites the earlier priority.
				if (rtc.priorities.ContainsKey(response_bid))
				{
					rtc.priorities[response_bid] = priority;
				}
				else
				{
					rtc.priorities.Add(response_bid, priority);
				}
			}
		}


		public void ProcessROEDefault(string ls)
		{
			// Sets the default action for a BID from "[SAI_ROE_DEF][bid][code]". It uses the same
			// code table as ProcessROELine.
			string build_id = null;
			StringData tempUse = new StringData();

			if (GetBracketedString(2, tempUse, ls)) build_id = tempUse.s;
			bidCheck(build_id);

			if (build_id != null && GetBracketedString(3, tempUse, ls))
			{
				int action = -1;
				if (_tcscmp(tempUse, "ME")) action = 1;
				else if (_tcscmp(tempUse, "NA")) action = 0;
				else if (_tcscmp(tempUse, "FE")) action = 3;
				else if (_tcscmp(tempUse, "EV")) action = 4;
				if (action < 0) return;

				ROETypeConditions rtc;
				if (m_condition_map.ContainsKey(build_id))
				{
					rtc = m_condition_map[build_id];
				}
				else
				{
					rtc = new ROETypeConditions();
					m_condition_map.Add(build_id, rtc);
				}

				// Only the action of def_result is written. A later default line for the same BID
				// replaces this value.
				rtc.def_result.action = action;
			}
		}

		// This function processes one of the LISTS of BIDs
		// in the roe file. Nothing really overly difficult here
		// there are no priorities or responses to deal with.
		// We just REALLY need to make sure that the BID passed
		// in exists.
		private void ProcessROEBasicIdVector(string ls, List<string> bidv)
		{
			// Reads groups 2, 3 and so on until GetBracketedString finds no further group. An
			// empty group "[]" yields "" and does not stop the loop.
			StringData tempUse = new StringData();

			int cur_tok = 2;

			while (GetBracketedString(cur_tok, tempUse, ls))
			{
				string bid = tempUse.s;
				// now check to see if bid exists:
				bidCheck(bid);
				// Only BIDs that query_ resolves are kept. Duplicates are added again, since the
				// list is not searched first. If query_ is null this call throws, and the load
				// stops in LoadPropertiesScript's catch.
				if (query_.unitQuery(bid) != null)
				{
					bidv.Add(bid);
				}
				cur_tok++;
			}

		}

		// This function processes one of the DEQUES of BIDs
		// in the roe file. Nothing really overly difficult here
		// there are no priorities or responses to deal with.
		// We just REALLY need to make sure that the BID passed
		// in exists.
		private void ProcessROEBasicIdDeque(string ls, List<string> bidd)
		{
			// This behaves the same as ProcessROEBasicIdVector; both fill a List<string>.
			StringData tempUse = new StringData();

			int cur_tok = 2;

			while (GetBracketedString(cur_tok, tempUse, ls))
			{
				string bid = tempUse.s;
				bidCheck(bid);
				if (query_.unitQuery(bid) != null)
				{
					bidd.Add(bid);
				}
				cur_tok++;
			}

		}

		private void ProcessRoeIntMap(string ls, Dictionary<string, int> im)
		{
			// Each square group from 2 onward holds a "(bid)(number)" pair. A group with an
			// unknown BID or no number group is skipped, and the loop moves on to the next group.
			StringData tempUse = new StringData();
			StringData tempUse2 = new StringData();
			int cur_tok = 2;

			while (GetBracketedString(cur_tok, tempUse, ls))
			{
				if (GetCurvedBracketedString(1, tempUse2, tempUse.s))
				{
					string bid = tempUse2.s;
					bidCheck(bid);
					if (query_.unitQuery(bid) != null)
					{
						// The value is parsed with EncodeUtil.parseInt, and a BID seen again
						// overwrites its earlier value.
						if (GetCurvedBracketedString(2, tempUse2, tempUse.s))
						{
							int val = EncodeUtil.parseInt(tempUse2.s);
							if (im.ContainsKey(bid))
								im[bid] = val;
							else
								im.Add(bid, val);
						}
					}
				}
				cur_tok++;
			}
		}


		////////////////////////////////////////////////////
		// Convenience functions to convert from C to C#   //
		////////////////////////////////////////////////////

		/// convert from C to C#
		/// <summary>
		/// Compare a string with a value
		/// </summary>
		/// <param name="tempUse">string to compare with</param>
		/// <param name="s">string value for comparison</param>
		private bool _tcscmp(StringData tempUse, string s)
		{
			// A null field never matches. Otherwise this is C# string equality, which is ordinal
			// and case-sensitive.
			if (tempUse.s == null) return false;
			return (tempUse.s == s);
		}

		/// <summary>
		/// Returns the string with index from begining within parenthesis start and end
		/// </summary>
		private string GetDelimString(char start, char end, int index, string get_from)
		{
			//If no input, or less than 2 characters
			if (get_from == null || !(get_from.Length > 1)) return null;

			// Counts opening characters from the left and ignores nesting, so for "[a][(x)(y)][b]"
			// with '[' the index-3 text is "b". Round brackets inside a square group are reached
			// by a second call on that group's text.
			int curplace = 0;
			char[] get_char = get_from.ToCharArray();
			int len = get_char.Length;
			int depth = 0;
			int begin = 0;
			// The loop stops just after the index-th start character. If there are fewer start
			// characters than index, curplace reaches the end.
			while (depth != (index) && curplace < get_char.Length)
			{
				if (depth >= len)
				{
					return null;
				}

				if (get_char[curplace] == start)
				{
					depth++;
					begin++;
				}
				curplace++;
			}
			// Text runs from after that start character to the next end character, or to the end
			// of the string if there is none. "[]" yields "" rather than null, and a start
			// character at the very end yields null.
			if (curplace < get_char.Length && (depth == begin) && (depth < len))
			{
				StringBuilder newString = new StringBuilder("");
				int pos = curplace;
				while (pos < get_char.Length && get_char[pos] != end)
				{
					if (depth >= len) return null;
					newString.Append(get_char[pos]);
					pos++;
					depth++;
				}
				return newString.ToString();
			}
			return null;
		}

		private bool GetBracketedString(int index, StringData sd, string get_from)
		{
			// Stores the result in sd.s, null when the group is absent, so the shared StringData
			// holds only the latest group. Callers read it before the next call.
			sd.s = GetDelimString('[', ']', index, get_from);
			return (sd.s != null);
		}

		private bool GetCurvedBracketedString(int index, StringData sd, string get_from)
		{
			// This is the round-bracket form of GetBracketedString, used for the groups inside a
			// square group's text.
			sd.s = GetDelimString('(', ')', index, get_from);
			return (sd.s != null);
		}

		private void bidCheck(string bid)
		{
			// Only logs and never throws; a null BID or a failing lookup is reported as "Exception
			// BID". Callers decide on their own whether to keep a BID.
			try
			{
				if (query_ == null) elogger_.info("NULL Query");
				else if (query_.unitQuery(bid) == null) elogger_.info("Bad BID: " + bid);
			}
			catch (Exception)
			{
				elogger_.info("Exception BID: " + bid);
			}

		}

		////////////////////////////////////////////////////
		// END Convenience functions to convert from C to C#   //
		////////////////////////////////////////////////////
	}
}
