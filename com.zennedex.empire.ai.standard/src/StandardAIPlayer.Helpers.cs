/*
 * Helper methods for the standard AI player: copying configured unit-type lists by category code,
 * type membership and production-preservation tests, a loop guard, thin map lookups, and choosing
 * a capital location. GetUnitTypes hands out fresh copies, so callers can change the result
 * without touching the player's configured lists. LoopCheck uses one LoopCounter shared by every
 * caller, so ResetLoopCounter must run before each guarded loop starts. DetermineCapitalLoc reads
 * m_cities and units_ and sets m_capital_loc, and may also set importantCities_ and capitalKill_.
 */
using System;
using System.Collections.Generic;

using com.zennedex.empire.common.game.map;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.game.unit;

using com.zennedex.empire.ai.standard.unit;

using com.zennedex.empire.ai.standard.defs;

//------------------------------------------------
namespace com.zennedex.empire.ai.standard {


	public partial class StandardAIPlayer : AIPlayerData {
		 /// Return the list of unit types for the given type code
		/// @param type_code	The type code we are checking
		/// @return	The vector of standard AI unit codes, or null if the type code is not recognized
		//-------
		private List<string> GetUnitTypes(SAIAType type_code) {

			// Each branch copies the matching field into a new list, so changing the returned list
			// leaves the field unchanged. A code with no branch gives null, and callers must check
			// for it before iterating.
			if (type_code == SAIAType.SAI_UT_AIR_EXPLORE) return(new List<string>(m_ut_air_explore));
			if (type_code == (SAIAType.SAI_UT_LAND_EXPLORE)) return(new List<string>(m_ut_land_explore));
			if (type_code == (SAIAType.SAI_UT_GRND_EXPLORE)) return(new List<string>(m_ut_grnd_explore));
			if (type_code == (SAIAType.SAI_UT_SEA_EXPLORE)) return(new List<string>(m_ut_sea_explore));
			if (type_code == (SAIAType.SAI_UT_NEUT_CAP_ATT)) return(new List<string>(m_ut_neut_cap_att));
			if (type_code == (SAIAType.SAI_UT_NEUT_CAP_ATT4TR)) return(new List<string>(m_ut_neut_cap_att4tr));
			if (type_code == (SAIAType.SAI_UT_NEUT_CAP_TR)) return(new List<string>(m_ut_neut_cap_tr));
			if (type_code == (SAIAType.SAI_UT_PROD_HALT)) return(new List<string>(m_ut_prod_halt));
			if (type_code == (SAIAType.SAI_UT_UNIT_DISBAND)) return(new List<string>(m_ut_unit_disband));
			if (type_code == (SAIAType.SAI_UT_ENEMY_CAP_TR)) return(new List<string>(m_ut_enemy_cap_tr));
			if (type_code == (SAIAType.SAI_UT_ENEMY_CAP_ATT)) return(new List<string>(m_ut_enemy_cap_att));
			if (type_code == (SAIAType.SAI_UT_ENEMY_CAP_ATT4TR)) return(new List<string>(m_ut_enemy_cap_att4tr));
			if (type_code == (SAIAType.SAI_UT_ENEMY_CAP_AIR_SUPPORT)) return(new List<string>(m_ut_enemy_cap_air_support));
			if (type_code == (SAIAType.SAI_UT_ENEMY_CAP_LAND_SUPPORT)) return(new List<string>(m_ut_enemy_cap_land_support));
			if (type_code == (SAIAType.SAI_UT_ENEMY_CAP_SEA_SUPPORT)) return(new List<string>(m_ut_enemy_cap_sea_support));
			if (type_code == (SAIAType.SAI_UT_EARLY_CQ)) return(new List<string>(m_ut_early_cq));
			if (type_code == (SAIAType.SAI_UT_EARLY_TR)) return(new List<string>(m_ut_early_tr));
			if (type_code == (SAIAType.SAI_UT_EARLY_EX)) return(new List<string>(m_ut_early_ex));
			if (type_code == (SAIAType.SAI_UT_SATELLITE)) return(new List<string>(m_ut_satellite));
			if (type_code == (SAIAType.SAI_UT_ROCKET)) return(new List<string>(m_ut_rocket));
			if (type_code == (SAIAType.SAI_UT_NUKE)) return(new List<string>(m_ut_nuke));
			if (type_code == (SAIAType.SAI_UT_ENGINEER)) return(new List<string>(m_ut_engineer));
			if (type_code == (SAIAType.SAI_UT_SUPPLY)) return(new List<string>(m_ut_supply));
			if (type_code == (SAIAType.SAI_UT_RES_FAC)) return(new List<string>(m_ut_res_fac));
			if (type_code == (SAIAType.SAI_UT_PORTS)) return(new List<string>(m_ut_ports));
			if (type_code == (SAIAType.SAI_UT_BASE)) return(new List<string>(m_ut_base));
			if (type_code == (SAIAType.SAI_UT_FORT)) return(new List<string>(m_ut_fort));
			if (type_code == (SAIAType.SAI_UT_CARRIER)) return(new List<string>(m_ut_carrier));
			if (type_code == (SAIAType.SAI_UT_CARRIER_GROUP)) return(new List<string>(m_ut_carrier_groups));
			if (type_code == (SAIAType.SAI_UT_SUBS)) return(new List<string>(m_ut_subs));
			if (type_code == (SAIAType.SAI_UT_SUB_SURFACE)) return(new List<string>(m_ut_sub_surface));
			if (type_code == (SAIAType.SAI_UT_SUB_SUBMERGED)) return(new List<string>(m_ut_sub_submerged));
			if (type_code == (SAIAType.SAI_UT_SUB_DEEP)) return(new List<string>(m_ut_sub_deep));
			if (type_code == (SAIAType.SAI_UT_SUB_TARGETS)) return(new List<string>(m_ut_sub_targets));
			if (type_code == (SAIAType.SAI_UT_CARRIER_ESCORTS)) return(new List<string>(m_ut_carrier_escorts));
			if (type_code == (SAIAType.SAI_UT_CITY_RETAKE)) return(new List<string>(m_ut_city_retake));
			if (type_code == (SAIAType.SAI_UT_SELECTION)) return(new List<string>(m_ut_selection));
			if (type_code == (SAIAType.SAI_UT_PLACEMENT)) return(new List<string>(m_ut_placement));
			return null;
		} /*GetUnitTypes*/

		/// <summary>
		/// Linear scan using string value equality; an empty list gives false.
		/// </summary>
		private bool TypeIsIn(string utype, List<string> types) {
			foreach (string s in types) {
				if (utype == s) return true;
			}
			return false;
		}

		//-------
		private bool IsPreserveProdType(string type, int tc) {
			// Types with no entry in m_preserve_prod are never preserved.
			if (!m_preserve_prod.ContainsKey(type)) return false;

			// True only while tc is below the stored limit: with a limit of 3, tc values 0, 1 and
			// 2 give true, and 3 or more give false.
			return tc < m_preserve_prod[type];
		} /*IsPreserveProdType*/

		//---------
		//sets the LoopCounter to 0
		private void ResetLoopCounter() {
			LoopCounter = 0;
		} /*ResetLoopCounter*/

		/// <summary>
		/// Each call adds one to LoopCounter until it passes LOOP_MAX. The first call past the
		/// limit throws with the calling function's name. Later calls return false instead of
		/// throwing, because ResetLoopCounter leaves LoopReported set.
		/// </summary>
		private bool LoopCheck(string func_name) {
			if (LoopCounter > StandardAIPlayer.LOOP_MAX) {

				if (!LoopReported) {

					// The flag is set before the throw, so a caller that catches the exception and
					// goes on gets false rather than a second exception.
					LoopReported = true;

					throw new Exception("LOOP ERROR: " + func_name);

				}
				return false;
			} else {
				LoopCounter++;
				return true;
			}
		} /*LoopCheck*/

		/// <summary>
		/// Linear scan of m_cities, comparing each city's location to L with areEqual.
		/// </summary>
		private bool IsACityLoc(CLoc L) {

			for (int i=0;i<m_cities.Count;i++) {
				SAIUnit city = m_cities[i];
				if (city.unit_.getLoc().areEqual(L)) return true;
			}
			return false;
		} /*IsACityLoc*/

		private void DetermineCapitalLoc() {

			if (m_cities.Count > 0) {

				int cx = 0, cy = 0;

				for (int i = 0; i < m_cities.Count; i++) {
					SAIUnit city = m_cities[i];
               // The cast expects every entry in m_cities to hold a CProducerUnit.
               var cityUnit = (CProducerUnit) city.unit_;
					if (cityUnit.isImportant_) importantCities_ = true;
					// The first capital found wins and the method returns at once, so
					// importantCities_ only reflects the cities scanned before it.
					if (cityUnit.isCapital_) {
						this.m_capital_loc = cityUnit.getLoc().copy();
						this.capitalKill_ = true;
						return;
					}
					cx += cityUnit.getLoc().x;
					cy += cityUnit.getLoc().y;
				}

				// Integer division truncates: cities at x 3 and 6 give an average x of 4.
				int x = cx / m_cities.Count;
				int y = cy / m_cities.Count;

				CLoc avgLoc = new (x, y);

				// The average point may not be a city, so the city closest to it by getLocRange is
				// chosen. Because the test is strict, the earliest city wins a tie.
				int minRange = int.MaxValue;

				for (int i = 0; i < m_cities.Count; i++) {
					SAIUnit city = m_cities[i];
					int r = this.mapUtil_.getLocRange(avgLoc, city.unit_.getLoc());
					if (minRange > r) {
						minRange = r;
						this.m_capital_loc = city.unit_.getLoc().copy();
					}
				}

			} else if (units_.Count > 0) {

				//Pick one of the units randomly

				int idx = this.random_.nextInt(units_.Count);
				// With no cities, the location of a randomly picked unit is used.
				var u = units_[idx];
				this.m_capital_loc = u.getLoc().copy();
				return;

			} else {

				//we can just plop it down in a random location
				int randX = this.random_.nextInt(this.mapUtil_.width_);
				// With no cities and no units, the coordinates are drawn at random, bounded by the
				// map's width and height.
				int randY = this.random_.nextInt(this.mapUtil_.height_);

				this.m_capital_loc = new CLoc(randX, randY);

			}
		} /*DetermineCapitalLoc*/

		//---------
		private bool LocHasWasteland(CLoc L) {
			return this.map_.isWasteland(L);
		} /*LocHasWasteland*/

		//---------
		private bool LocHasMine(CLoc L) {
			return this.map_.isMine(L);
		} /*LocHasMine*/

		//---------
		private int LocHasResource(CLoc L) {
			// Returns the map's resource value for L, not a bool.
			return this.map_.resourceValue(L);
		} /*LocHasResource*/

		//------
		private bool IsTransportingMissionUnits(SAIUnit atr) {
			// True as soon as any cargo unit carried by atr has the same m_mission_ref_id as atr.
			// Cargo ids are looked up through SAIGetAnyUnitById.
			for (int i = 0; i < atr.unit_.cunits_.Count; i++) {
				SAIUnit cargo = this.SAIGetAnyUnitById(atr.unit_.cunits_[i]);
				if (cargo.m_mission_ref_id == atr.m_mission_ref_id) return true;
			}
			return false;
		} /*IsTransportingMissionUnits*/

	}
}
