/*
 * Keeps the AI's picture of the map as connected land masses and sea masses, and uses it for
 * exploration, port and base placement, and movement checks. LandAndSeaMassSetupFromMap
 * flood-fills the map into m_land_masses and m_sea_masses. AddLandLocation, AddSeaLocation and
 * AddSMPort later grow and merge those masses. Every cell also has a slot in m_lm_opt and
 * m_sm_opt, indexed by mapArrayValue, that holds a mass id, REF_LM, or NO_LM; lookups try the slot
 * first and otherwise scan the lists. ProcessExploration drives explorer units, and ExploreUpdate
 * releases explorers from a finished mass and signals that through m_process_flip.
 */
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.ai.standard.mass;
using com.zennedex.empire.ai.standard.defs;
using com.zennedex.empire.ai.standard.common;

namespace com.zennedex.empire.ai.standard
{
	public partial class StandardAIPlayer : AIPlayerData
	{
		#region exploration handling
		/// <summary>
		/// Runs one pass over the explorer units. It returns true when the pass finishes, or false
		/// as soon as an explorer is dropped or a move response means the caller should run the
		/// pass again. When ProcessEarlyExplore returns false, the whole pass is skipped and
		/// reported as finished.
		/// </summary>
		bool ProcessExploration()
		{
			// Cleared first, so that only an ExploreUpdate made during this pass can set it and
			// end the loop below.
			m_process_flip = false;
			

			if (false == ProcessEarlyExplore())
				return true;

			foreach (SAIUnit sexp in m_explorers.Values)
			{

				// An explorer that needs repair gives up its mission and its place in the
				// per-category counter. The method returns right after Remove because changing
				// m_explorers invalidates the running foreach.
				if (NeedsRepair(sexp))
				{
					UnassignUnit(sexp);

					m_explorers.Remove(sexp.unit_.gid_);

					// Only the first matching category counter is decremented, tested in the order
					// air, ground, land, sea.
					if (TypeIsIn(sexp.unit_.utype_, GetUnitTypes(SAIAType.SAI_UT_AIR_EXPLORE)))
						m_exp_air--;
					else if (TypeIsIn(sexp.unit_.utype_, GetUnitTypes(SAIAType.SAI_UT_GRND_EXPLORE)))
						m_exp_ground--;
					else if (TypeIsIn(sexp.unit_.utype_, GetUnitTypes(SAIAType.SAI_UT_LAND_EXPLORE)))
						m_exp_land--;
					else if (TypeIsIn(sexp.unit_.utype_, GetUnitTypes(SAIAType.SAI_UT_SEA_EXPLORE)))
						m_exp_sea--;

					// return false so the explorer can be reassigned
					return false;
				}

				// Units with no remaining moves this turn are left alone.
				if (sexp.unit_.rmvs_ > 0)
				{
					// By De Morgan the first clause is true exactly when the mission is
					// SAI_EX_AIR, SAI_EX_LAND or SAI_EX_SEA. With the second clause added, the
					// block runs for the four explore missions and skips every other mission type.
					if (!(SAIMTypes.SAI_EX_AIR != sexp.m_mission_type && SAIMTypes.SAI_EX_LAND != sexp.m_mission_type && SAIMTypes.SAI_EX_SEA != sexp.m_mission_type) || sexp.m_mission_type == SAIMTypes.SAI_EX_GROUND)
					{
						string resp;

						// Units without stored orders, and every explorer once the turn passes
						// 150, fall back to SetExplore; the others continue their own orders.
						if (NoOrders(sexp) || curturn_ > 150)
							resp = SetExplore(sexp.unit_.gid_, true);
						else
							resp = ExecuteUnitOrders(sexp);

						// A sighting, or a "UD" or "UDA" response, stops the pass with false while
						// the explorer keeps its assignment.
						if (SightingCode(resp))
							return false;
						if (resp == "UD" || resp == "UDA")
							return false;
						// ExploreUpdate sets this flag after removing explorers from m_explorers,
						// so the foreach must not continue over the changed dictionary. The flag
						// is cleared before leaving.
						if (m_process_flip)
						{
							m_process_flip = false;
							return false;
						}

						// Taken together the test is true for every response except "SS". Any
						// other outcome therefore ends the assignment the same way as the repair
						// case above.
						if (resp == "MOR" || resp != "SS")
						{
							UnassignUnit(sexp);

							m_explorers.Remove(sexp.unit_.gid_);

							if (TypeIsIn(sexp.unit_.utype_, GetUnitTypes(SAIAType.SAI_UT_AIR_EXPLORE)))
								m_exp_air--;
							else if (TypeIsIn(sexp.unit_.utype_, GetUnitTypes(SAIAType.SAI_UT_GRND_EXPLORE)))
								m_exp_ground--;
							else if (TypeIsIn(sexp.unit_.utype_, GetUnitTypes(SAIAType.SAI_UT_LAND_EXPLORE)))
								m_exp_land--;
							else if (TypeIsIn(sexp.unit_.utype_, GetUnitTypes(SAIAType.SAI_UT_SEA_EXPLORE)))
								m_exp_sea--;

							// return false so the explorer can be reassigned
							return false;
						}
					}
				}
			}
			// Reached only when every explorer was visited without one being released or a stop
			// response.
			return true;
		}

		/// <summary>
		/// Decides whether the opening exploration phase is over; m_primary_exp_done is set here
		/// and never cleared. With no cities in m_cities the loop does nothing and the phase stays
		/// open.
		/// </summary>
		void EvalPrimaryExploration()
		{
			if (!m_primary_exp_done)
			{
				// A zero m_blank_count ends the phase at once.
				if (m_blank_count == 0)
				{
					m_primary_exp_done = true;
				}
				else
				{
					int lm_id = -1;
					for (int i = 0; i < m_cities.Count; i++)
					{
						SAIUnit city = m_cities[i];
						if (lm_id == -1)
						{
							lm_id = city.m_lm_id;
							LandMass lm = GetLandMass(lm_id);
							// The negations reduce to: explored, or at least
							// m_pri_exp_city_criteria cities, or size at least
							// m_pri_exp_land_criteria. For example, with a city criteria of 3, a
							// home mass already holding 3 cities ends the phase even while
							// unexplored.
							if (!(!lm.m_explored && lm.m_cities.Count < m_pri_exp_city_criteria) || !(lm.Size() < m_pri_exp_land_criteria))
							{
								m_primary_exp_done = true;
								break;
							}
						}
						else if (lm_id != city.m_lm_id)
						{
							m_primary_exp_done = true;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Linear search by IsId over the land list; returns null when no mass answers to the id.
		/// </summary>
		LandMass GetLandMass(int id)
		{
			for (int i = 0; i < m_land_masses.Count; i++)
			{
				LandMass lm = m_land_masses[i];
				if (lm.IsId(id))
					return lm;
			}
			return null;
		}

		LandMass GetSeaMass(int id)
		{
			for (int i = 0; i < m_sea_masses.Count; i++)
			{
				LandMass lm = m_sea_masses[i];
				if (lm.IsId(id))
					return lm;
			}
			return null;
		}

		/// <summary>
		/// Fast path: a slot below REF_LM names the mass directly, and NO_LM means no land mass.
		/// Any other slot value, or a missing lookup array, falls through to scanning every land
		/// mass with HasLand.
		/// </summary>
		LandMass LocBelongsToLM(CLoc L)
		{
			if (null == L) return null;

			if (null != m_lm_opt)
			{
				int key = m_lm_opt[mapArrayValue(L)];
				if (key == SAIConstants.NO_LM) return null;
				if (key < SAIConstants.REF_LM){
					return GetLandMass(key);
				}
			}

			for (int i = 0; i < m_land_masses.Count; i++)
			{
				LandMass lm = m_land_masses[i];
				if (lm.HasLand(L))
					return lm;
			}
			return null;
		}

		/// <summary>
		/// Row-major index into the lookup arrays; for example, with width_ 40 the cell (5, 2) maps
		/// to 5 + 2 * 40 = 85.
		/// </summary>
		int mapArrayValue(CLoc L)
		{
			return L.x + (L.y * mapUtil_.width_);
		}

		/// <summary>
		/// Same lookup as LocBelongsToLM, applied to sea masses and m_sm_opt.
		/// </summary>
		LandMass LocBelongsToSM(CLoc L)
		{
			if (m_sm_opt != null)
			{
				int key = m_sm_opt[mapArrayValue(L)];
				if (key == SAIConstants.NO_LM) return null;
				if(key < SAIConstants.REF_LM) 
					return GetSeaMass(key);
			}
			for (int i = 0; i < m_sea_masses.Count; i++)
			{
				LandMass lm = m_sea_masses[i];
				if (lm.HasLand(L))
					return lm;
			}
			return null;
		}

		/// <summary>
		/// Refreshes the explored set, then picks the unexplored cell of the mass nearest to L by
		/// getLocRange. City cells and L itself (range 0) are left out. Ties keep the first cell
		/// met in key order, and the result is null when nothing qualifies.
		/// </summary>
		CLoc GetClosestUnexploredLoc(LandMass lm, CLoc L)
		{

			CLoc retVal = null;

			RefineUnexplored(lm);

			int min = int.MaxValue;

			foreach (string L2K in lm.m_land.Keys)
			{
				CLoc T = CLoc.fromKey(L2K);
				if (lm.LocIsExplored(T)) continue;
				bool ok = true;
				foreach (string LK in lm.m_cities.Keys)
				{
					CLoc LL = CLoc.fromKey(LK);
					if (T.areEqual(LL))
					{
						ok = false;
						break;
					}
				}
				if (ok)
				{
					int r = mapUtil_.getLocRange(T, L);
					if (r > 0 && r < min)
					{
						min = r;
						retVal = T;
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Marks as explored each unexplored cell of the mass that has no "B" cell among its eight
		/// neighbours; neighbours off the map are ignored. A mass already flagged explored is left
		/// alone.
		/// </summary>
		void RefineUnexplored(LandMass lm)
		{
			if (lm.m_explored) return;
			System.Collections.Generic.List<CLoc> adds = new System.Collections.Generic.List<CLoc>();
			foreach (string L2K in lm.m_land.Keys)
			{
				CLoc L2 = CLoc.fromKey(L2K);
				if (lm.LocIsExplored(L2)) continue;
				bool ok = true;
				for (int dir = 0; dir < 8; dir++)
				{
					CLoc LL = mapUtil_.getLocationFromAdjustment(L2, CMapUtil.XDir(dir), CMapUtil.YDir(dir));
					if (LL == null) continue;
					if (map_.getMapLocation(LL) == "B")
					{
						ok = false;
						break;
					}
				}
				if (ok)
					adds.Add(L2);
			}
			lm.MarkAsExplored(adds);
		}

		/// <summary>
		/// Counts every city key on the mass whatever its owner, unlike CityCount.
		/// </summary>
		int CitiesOnLM(LandMass lm)
		{
			return lm.m_cities.Count;
		}

		/// <summary>
		/// Returns the first sea mass, in m_sea_masses order, that touches both masses. Returns
		/// null if either mass is null or no sea mass touches both.
		/// </summary>
		LandMass JoiningSeaMass(LandMass A, LandMass B)
		{
			if (A == null || B == null) return null;
			for (int i = 0; i < m_sea_masses.Count; i++)
			{
				LandMass sm = m_sea_masses[i];
				if (AreAdjacent(A, sm) && AreAdjacent(B, sm))
					return sm;
			}
			return null;
		}

		/// <summary>
		/// True when any cell of A has a neighbour belonging to B; the cost grows with the number
		/// of cells in A.
		/// </summary>
		bool AreAdjacent(LandMass A, LandMass B)
		{
			if (A == null || B == null) return false;
			foreach (string K in A.m_land.Keys)
			{
				CLoc T = CLoc.fromKey(K);
				if (LocConnectsToLM(T, B))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Tests the eight neighbours of L against the lookup array that matches the mass type. A
		/// slot below REF_LM is compared by id, a REF_LM slot is resolved with HasLand, and any
		/// other value never matches. L itself is not tested.
		/// </summary>
		bool LocConnectsToLM(CLoc L, LandMass lm)
		{
			ushort[] opts = m_lm_opt;
			if (!lm.m_land_type) opts = m_sm_opt;
			for (int dir = 0; dir < 8; dir++)
			{
				CLoc LL = mapUtil_.getLocationFromAdjustment(L, CMapUtil.XDir(dir), CMapUtil.YDir(dir));
				if (LL == null) continue;
				ushort key = opts[mapArrayValue(LL)];
				if (key < SAIConstants.REF_LM)
				{
					if (lm.IsId(key)) return true;
				}
				else if (key == SAIConstants.REF_LM)
				{
					if (lm.HasLand(LL))
						return true;
				}
			}
			return false;

		}

		/// <summary>
		/// True when any neighbour is one of the two water codes used by IsWaterType.
		/// </summary>
		bool PortCheck(CLoc L)
		{
			for (int dir = 0; dir < 8; dir++)
			{
				CLoc LL = mapUtil_.getLocationFromDir(L.x, L.y, dir, 1);
				if (LL == null) continue;
				string mapLoc = map_.getMapLocation(LL);
				if (mapLoc == "S" || mapLoc == "A")
					return true;
			}
			return false;
		}

		bool PortAtLocation(CLoc L)
		{
			foreach (SAIUnit su in m_ports.Values)
			{
				if (su.unit_.getLoc().areEqual(L))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Checks whether any entry of m_cities stands on a cell of the sea mass; AddSMPort is what
		/// puts such cells into a sea mass.
		/// </summary>
		bool OwnedPortLikeCityOnSeaMass(LandMass sea)
		{
			for (int x = 0; x < m_cities.Count; x++)
			{
				SAIUnit city = m_cities[x];
				if (sea.HasLand(city.unit_.getLoc()))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the location of the first port in m_ports that lies on the land mass and touches
		/// the sea mass, or null.
		/// </summary>
		CLoc FindPortFor(LandMass land, LandMass sea)
		{
			foreach (SAIUnit p in m_ports.Values)
			{
				if (land.HasLand(p.unit_.getLoc()))
				{
					if (LocConnectsToLM(p.unit_.getLoc(), sea))
						return p.unit_.getLoc();
				}
			}
			return null;
		}

		/// <summary>
		/// Adds a port cell to the sea it borders. Nothing happens before initialisation, when the
		/// cell already belongs to a sea mass, or when it touches no sea mass. Otherwise the cell
		/// joins the first touching sea mass and is recorded in its m_cities, and any other
		/// touching seas are merged into that mass.
		/// </summary>
		void AddSMPort(CLoc L)
		{
			if (LocBelongsToSM(L) != null || !m_lm_init) return;

			System.Collections.Generic.List<LandMass> tmerge = new System.Collections.Generic.List<LandMass>();
			for (int i = 0; i < m_sea_masses.Count; i++)
			{
				LandMass sea = m_sea_masses[i];
				if (LocConnectsToLM(L, sea))
				{
					tmerge.Add(sea);
				}
			}
			if (tmerge.Count == 0) return;

			LandMass smain = tmerge[0];
			tmerge.RemoveAt(0);

			AddSea(smain, L);
			smain.m_cities.Add(L.getKey(), true);

			MergeMasses(smain, tmerge, m_sea_masses);
		}
		#endregion // exploration handling

		#region mass creation
		/// <summary>
		/// Adds the cell to the mass and stores the mass id in m_lm_opt. Ids of REF_LM or more are
		/// stored as REF_LM, which sends later lookups to the HasLand scan. A null location is
		/// ignored.
		/// </summary>
		void AddLand(LandMass lm, CLoc L)
		{
			if (null == L) return;
			lm.AddLand(L);
			int id = lm.GetId();
			if (id >= SAIConstants.REF_LM) id = SAIConstants.REF_LM;
			m_lm_opt[mapArrayValue(L)] = (ushort)id;
		}

		/// <summary>
		/// Sea counterpart of AddLand, writing to m_sm_opt.
		/// </summary>
		void AddSea(LandMass sm, CLoc L)
		{
			if (null == L) return;
			sm.AddLand(L);
			int id = sm.GetId();
			if (id >= SAIConstants.REF_LM) id = SAIConstants.REF_LM;
			m_sm_opt[mapArrayValue(L)] = (ushort)id;
		}

		/// <summary>
		/// Empties toMerge, folding each mass into amass and removing it from globalCol by
		/// reference. The caller's list is left empty.
		/// </summary>
		void MergeMasses(LandMass amass, System.Collections.Generic.List<LandMass> toMerge, System.Collections.Generic.List<LandMass> globalCol)
		{
			while (toMerge.Count > 0)
			{
				LandMass torm = toMerge[0];
				toMerge.RemoveAt(0);
				amass.Merge(torm);
				for (int x = 0; x < globalCol.Count; x++)
				{
					if (torm == globalCol[x])
					{
						globalCol.RemoveAt(x);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Counts city cells on the mass whose host unit belongs to this player (owner_ equal to
		/// position_).
		/// </summary>
		int CityCount(LandMass lm)
		{
			int retVal = 0;
			foreach (string kk in lm.m_cities.Keys)
			{
				CLoc LL = CLoc.fromKey(kk);
				CUnit city = getHostAtLoc(LL, "L", 0);
				if (city != null && city.owner_ == position_)
					retVal++;
			}
			return retVal;
		}
		#endregion // mass creation	

		#region staging area calculations
		bool TrStagingAreaInUse(CLoc L)
		{
			return StagingLocCheck(L, true);
		}

		/// <summary>
		/// Scans neutral and then enemy capture missions; tr_loc chooses which staging location of
		/// each mission is compared with L. The default branch is never reached, because mt only
		/// takes 0 and 1.
		/// </summary>
		bool StagingLocCheck(CLoc L, bool tr_loc)
		{
			for (int mt = 0; mt < 2; mt++)
			{
				System.Collections.Generic.Dictionary<uint, System.Collections.Generic.List<CaptureMission>> caps = null;
				switch (mt)
				{
					case 0: caps = m_neutral_caps; break;
					case 1: caps = m_enemy_caps; break;
					default: return false;
				}

				#region capture staging areas
				foreach (System.Collections.Generic.List<CaptureMission> captureList in caps.Values)
				{
					foreach (CaptureMission cm in captureList)
					{
						if (!tr_loc && L.areEqual(cm.m_staging_loc))
							return true;
						if (tr_loc && L.areEqual(cm.m_staging_loc_tr))
							return true;
					}
				}

				#endregion // capture staging areas
			}

			return false;
		}
		#endregion // staging area calculations

		/// <summary>
		/// Appends, without clearing locs, every cell of the mass where LocHasResource is positive.
		/// </summary>
		void GetResourceLocs(LandMass lm, System.Collections.Generic.List<CLoc> locs)
		{
			foreach (string K in lm.m_land.Keys)
			{
				CLoc T = CLoc.fromKey(K);
				if (LocHasResource(T) > 0) locs.Add(T);
			}
		}

		/// <summary>
		/// Returns true when occupying L would cut passage through its mass; our own city cells
		/// never count as blocking. A cell that belongs to no mass, or that lies next to a "B"
		/// cell, counts as blocked.
		/// </summary>
		bool LandBlocked(CLoc L)
		{
			for (int i = 0; i < m_cities.Count; i++)
			{
				SAIUnit city = m_cities[i];
				if (city.unit_.getLoc().areEqual(L))
					return false;
			}

			LandMass lm = LocBelongsToLM(L);
			if (null == lm) lm = LocBelongsToSM(L);
			if (null == lm)
			{
				elogger_.info("Cannot find mass for loc " + L);
				return true; // impassable? we don't know it belongs to anything
			}
			bool[] valids = new bool[8];
			for (int dir = 0; dir < 8; dir++)
			{
				valids[dir] = false;
				CLoc nloc = mapUtil_.getLocationFromAdjustment(L, CMapUtil.XDir(dir), CMapUtil.YDir(dir));
				if (null == nloc) continue;
				if (map_.getMapLocation(nloc) == "B") return true;
				// A neighbour counts as passable when it is in the same mass and has no mine, no
				// wasteland and no mine of ours.
				if (lm.HasLand(nloc) && !LocHasMine(nloc) && !LocHasWasteland(nloc) && !mines_i_own.ContainsKey(nloc.getKey()))
				{
					valids[dir] = true;
				}
			}
			// The index arithmetic reads the eight directions as a ring, so (dir + 4) % 8 is the
			// direction opposite dir. For example, with only directions 0 and 4 passable, dir 0
			// meets the second test because 2 and 6 are closed, and true is returned. The dir + 3
			// and dir + 5 tests do the same for nearly opposite pairs.
			for (int dir = 0; dir < 8; dir++)
			{
				if (valids[dir])
				{
					if (valids[(dir + 3) % 8])
					{
						if (!valids[(dir + 2) % 8] && (!valids[(dir + 6) % 8] || !valids[(dir + 4) % 8]))
						{
							return true;
						}
					}
					if (valids[(dir + 4) % 8])
					{
						if (!valids[(dir + 2) % 8] && !valids[(dir + 6) % 8])
							return true;
					}
					if (valids[(dir + 5) % 8])
					{
						if ((!valids[(dir + 2) % 8] || !valids[(dir + 4) % 8]) && !valids[(dir + 6) % 8])
							return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Get a vector of currently owned cities on a given land mass
		/// </summary>
		/// <param name="lm">land mass</param>
		/// <param name="ocv">list that receives the units</param>
		void GetOwnedCitiesOnLM(LandMass lm, System.Collections.Generic.List<SAIUnit> ocv)
		{
			// Each city cell whose host belongs to this player is turned into its SAIUnit through
			// SAIGetAnyUnitById and appended; ocv is not cleared first.
			foreach (string L in lm.m_cities.Keys)
			{
				CLoc LL = CLoc.fromKey(L);
				CUnit host = getHostAtLoc(LL, "L", 0);
				if (null != host && host.owner_ == position_)
				{
					SAIUnit su = SAIGetAnyUnitById(host.gid_);
					ocv.Add(su);
				}
			}
		}

		/// <summary>
		/// Get a vector of currently owned ports on a given land mass
		/// </summary>
		/// <param name="lm">land mass</param>
		/// <param name="ocv">list that receives the units</param>
		void GetPortsOnLM(LandMass lm, System.Collections.Generic.List<SAIUnit> ocv)
		{
			foreach (SAIUnit su in m_ports.Values)
			{
				if (lm.HasLand(su.unit_.getLoc())) ocv.Add(su);
			}
		}

		/// <summary>
		/// Get a vector of currently owned bases on a given land mass
		/// </summary>
		/// <param name="lm">land mass</param>
		/// <param name="ocv">list that receives the units</param>
		void GetBasesOnLM(LandMass lm, System.Collections.Generic.List<SAIUnit> ocv)
		{
			foreach (SAIUnit su in m_bases.Values)
			{
				if (lm.HasLand(su.unit_.getLoc())) ocv.Add(su);
			}
		}

		/// <summary>
		/// Find a map location on the shore of a given land mass that is suitable for placing a port
		/// </summary>
		/// <param name="lm">land mass</param>
		/// <returns>map location, or null if none is found</returns>
		CLoc FindBestPortLoc(LandMass lm)
		{
			// Only explored masses, and only when at least one port unit type exists, are
			// considered.
			if (!lm.IsExplored()) return null;
			System.Collections.Generic.List<string> ptypes = GetUnitTypes(SAIAType.SAI_UT_PORTS);
			if (ptypes.Count == 0) return null;
			System.Collections.Generic.List<LandMass> seamasses = new System.Collections.Generic.List<LandMass>();
			for (int i = 0; i < m_sea_masses.Count; i++)
			{
				LandMass m = m_sea_masses[i];
				if (AreAdjacent(lm, m))
				{
					seamasses.Add(m);
				}
			}
			// Adjacent seas are tried in the order that LandMassCitySorter gives. The first sea
			// whose shore has no port yet and has at least one cell a port type can move on
			// supplies a random one of those cells.
			seamasses.Sort(new LandMassCitySorter());
			for (int i = 0; i < seamasses.Count; i++)
			{
				LandMass sea = seamasses[i];
				System.Collections.Generic.List<CLoc> sea_shore = new System.Collections.Generic.List<CLoc>();
				System.Collections.Generic.List<CLoc> possibles = new System.Collections.Generic.List<CLoc>();
				FindLandMassEdge(lm, sea, sea_shore);
				bool hasPort = false;
				for (int j = 0; j < sea_shore.Count; ++j)
				{
					CLoc shore_cell = sea_shore[j];
					CUnit host = getHostAtLoc(shore_cell, "L", 0);
					// A port already on this shore rules out the whole sea, so the shore scan
					// stops early.
					if (host != null && TypeIsIn(host.utype_, ptypes))
					{
						hasPort = true;
						break;
					}
					for (int k = 0; k < ptypes.Count; ++k)
					{
						string test_type = ptypes[k];
						string mv = map_.getMapLocation(shore_cell);
						UnitQueryI uq = query_.unitQuery(test_type);
						if (uq.canMove(mv))
						{
							possibles.Add(shore_cell);
							break;
						}
					}
				}
				if (hasPort || possibles.Count == 0) continue;
				return possibles[random_.nextInt(possibles.Count)];
			}
			return null;
		}

		/// <summary>
		/// Find a map location on a given land mass that is suitable for anchoring a base and where we can reach
		/// </summary>
		/// <param name="lm">land mass</param>
		/// <returns>map location, or null if none is found</returns>
		CLoc FindBestBaseLoc(LandMass lm)
		{
			// Needs an explored mass and at least one base type.
			if (!lm.IsExplored()) return null;
			System.Collections.Generic.List<string> btypes = GetUnitTypes(SAIAType.SAI_UT_BASE);
			if (btypes.Count == 0) return null;
			
			System.Collections.Generic.List<CLoc> ground = new System.Collections.Generic.List<CLoc>();
			System.Collections.Generic.List<CLoc> possibles = new System.Collections.Generic.List<CLoc>();
			// find a loc on this mass that does not already have a base and where units can land
			GetBaseLocsOnLandMass(ground, lm);
			foreach (string L in lm.m_cities.Keys)
			{
				CLoc LL = CLoc.fromKey(L);
				CUnit host = getHostAtLoc(LL, "L", 0);
				if (null != host) ground.Add(LL);
			}
			foreach (string K2 in lm.m_land.Keys)
			{
				CLoc L2 = CLoc.fromKey(K2);
				// test range to all cities and bases
				bool ok = true;
				bool close_enough = false;
				// A cell is kept only if it is at least m_min_range_base from every reference
				// point and within m_max_range_base of at least one. For example, with limits 3
				// and 6, ranges 4 and 9 pass, while ranges 2 and 5 fail on the 2. With no
				// reference points nothing is close enough, and null is returned.
				for (int i = 0; i < ground.Count; i++)
				{
					CLoc gbase = ground[i];
					int r = mapUtil_.getLocRange(L2, gbase);
					if (r < m_min_range_base)
					{
						ok = false;
						break;
					}
					else if (r <= m_max_range_base)
						close_enough = true;
				}
				if (ok && close_enough)
				{
					// test placing a unit on this tile
					ok = false;
					// The cell must also be terrain that one of the base types can move on.
					for (int t = 0; t < btypes.Count; ++t)
					{
						string test_type = btypes[t];
						string mv = map_.getMapLocation(L2);
						UnitQueryI uq = query_.unitQuery(test_type);
						if (uq.canMove(mv))
						{
							ok = true;
							break;
						}
					}
				}
				if (ok && close_enough) possibles.Add(L2);
			}
			if (possibles.Count > 0)
			{
				return possibles[random_.nextInt(possibles.Count)];
			}
			return null;
		}

		/// <summary>
		/// Get all bases on a given land mass
		/// </summary>
		/// <param name="lm">land mass</param>
		/// <param name="lv">locations</param>
		void GetBaseLocsOnLandMass(System.Collections.Generic.List<CLoc> lv, LandMass lm)
		{
			foreach (SAIUnit su in m_bases.Values)
			{
				if (lm.HasLand(su.unit_.getLoc())) lv.Add(su.unit_.getLoc());
			}
		}

		#region terrain handling
		bool IsWaterType(string tc)
		{
			return tc == "S" || tc == "A";
		}

		/// <summary>
		/// Everything that is not water, "B" or "E" counts as land.
		/// </summary>
		bool IsLandType(string tc)
		{
			return tc == "C" || (!IsWaterType(tc) && tc != "B" && tc != "E");

		}
		#endregion // terrain handling

		#region land and sea mass construction
		/// <summary>
		/// Builds all masses in two row-by-row passes: pass 1 flood-fills land and pass 2
		/// flood-fills water. Cells already claimed are skipped, and in the sea pass so are cells
		/// claimed as land. On an axis that does not wrap, the first and last rows or columns are
		/// skipped as seeds.
		/// </summary>
		void LandAndSeaMassSetupFromMap()
		{
			CLoc checker = new CLoc(0, 0);
			for (int typ = 1; typ <= 2; typ++)
			{
				while (checker.y < mapUtil_.height_)
				{
					if (!mapUtil_.vwrap_)
					{
						if (checker.y == 0 || checker.y == mapUtil_.height_ - 1)
						{
							checker.y++;
							continue;
						}
					}
					while (checker.x < mapUtil_.width_)
					{

						int key_array = mapArrayValue(checker);
						if (typ == 1 && m_lm_opt[key_array] != SAIConstants.NO_LM)
						{
							checker.x++;
							continue;
						}
						if (typ == 2)
						{
							if ((m_lm_opt[key_array] != SAIConstants.NO_LM || m_sm_opt[key_array] != SAIConstants.NO_LM))
							{
								checker.x++;
								continue;
							}
						}
						if (!mapUtil_.hwrap_)
						{
							if (checker.x == 0 || checker.x == mapUtil_.width_ - 1)
							{
								checker.x++;
								continue;
							}
						}
						string mapV = map_.getMapLocation(checker);
						if (mapV == "B")
						{
							checker.x++;
							continue;
						}
						if (typ == 1 && !IsLandType(mapV))
						{
							checker.x++;
							continue;
						}
						if (typ == 2 && !IsWaterType(mapV))
						{
							checker.x++;
							continue;
						}
						System.Collections.Generic.List<CLoc> workspace = new System.Collections.Generic.List<CLoc>();
						workspace.Add(checker);
						LandMass lm_new = new LandMass(typ == 1);
						// The seed is marked before the fill and each neighbour is marked before
						// it is queued, so no cell is queued twice.
						if (typ == 1) m_lm_opt[key_array] = (ushort)lm_new.GetId();
						else m_sm_opt[key_array] = (ushort)lm_new.GetId();
						// Breadth-first fill over eight neighbours, taking cells from the front of
						// the list.
						while (workspace.Count > 0)
						{
							CLoc top = workspace[0];
							workspace.RemoveAt(0);
							lm_new.AddLand(top);
							// look at all neighbors, if they are land mass tiles and not present, push on ws
							for (int dir = 0; dir < 8; dir++)
							{
								CLoc adjL = mapUtil_.getLocationFromAdjustment(top, CMapUtil.XDir(dir), CMapUtil.YDir(dir));
								if (null == adjL) continue;
								int adjK_opt = mapArrayValue(adjL);
								// && binds tighter than ||, so this reads: land pass with no land
								// id yet, or sea pass with neither id set.
								if (typ == 1 && m_lm_opt[adjK_opt] == SAIConstants.NO_LM || typ == 2 && (m_sm_opt[adjK_opt] == SAIConstants.NO_LM && m_lm_opt[adjK_opt] == SAIConstants.NO_LM))
								{

									string adjMV = map_.getMapLocation(adjL);

									if (typ == 1 && IsLandType(adjMV))
									{
										m_lm_opt[adjK_opt] = (ushort)lm_new.GetId();
										workspace.Add(adjL);
									}
									else if (typ == 2 && IsWaterType(adjMV))
									{
										m_sm_opt[adjK_opt] = (ushort)lm_new.GetId();
										workspace.Add(adjL);

									}
								}
							}
						}
						// The mass is added to its list only after its whole component has been
						// filled.
						if (typ == 1) m_land_masses.Add(lm_new);
						else m_sea_masses.Add(lm_new);

						checker.x++;
						continue;
					}
					checker.y++;
					checker.x = 0;
				}
				// Reset so the sea pass rescans from the top-left corner.
				checker.x = 0;
				checker.y = 0;
			}
		}



		/// <summary>
		/// Adds a newly known land cell; as in the setup scan, edge cells on non-wrapping axes are
		/// ignored. The cell joins the first land mass it touches, and every other touching mass is
		/// merged into it, so a cell bridging two islands joins them. A cell touching no mass
		/// starts a new one.
		/// </summary>
		void AddLandLocation(CLoc L)
		{
			if (!mapUtil_.hwrap_)
			{
				if (L.x == 0 || L.x == mapUtil_.width_ - 1)
					return;
			}
			if (!mapUtil_.vwrap_)
			{
				if (L.y == 0 || L.y == mapUtil_.height_ - 1)
					return;
			}

			System.Collections.Generic.List<LandMass> tmerge = new System.Collections.Generic.List<LandMass>();
			for (int i = 0; i < m_land_masses.Count; i++)
			{
				LandMass lm = m_land_masses[i];
				if (LocConnectsToLM(L, lm))
				{
					tmerge.Add(lm);
				}
			}
			if (tmerge.Count > 0)
			{
				LandMass lmain = tmerge[0];
				tmerge.RemoveAt(0);

				AddLand(lmain, L);
				MergeMasses(lmain, tmerge, m_land_masses);
			}
			else
			{
				LandMass lm_new = new LandMass(true);
				AddLand(lm_new, L);
				m_land_masses.Add(lm_new);
			}
		}

		/// <summary>
		/// Sea counterpart of AddLandLocation, using m_sea_masses and AddSea.
		/// </summary>
		void AddSeaLocation(CLoc L)
		{
			if (!mapUtil_.hwrap_)
			{
				if (L.x == 0 || L.x == mapUtil_.width_ - 1)
					return;
			}
			if (!mapUtil_.vwrap_)
			{
				if (L.y == 0 || L.y == mapUtil_.height_ - 1)
					return;
			}

			System.Collections.Generic.List<LandMass> tmerge = new System.Collections.Generic.List<LandMass>();
			for (int i = 0; i < m_sea_masses.Count; i++)
			{
				LandMass sm = m_sea_masses[i];
				if (LocConnectsToLM(L, sm))
				{
					tmerge.Add(sm);
				}
			}
			if (tmerge.Count > 0)
			{
				LandMass smain = tmerge[0];
				tmerge.RemoveAt(0);

				AddSea(smain, L);
				MergeMasses(smain, tmerge, m_sea_masses);
			}
			else
			{
				LandMass sm_new = new LandMass(false);
				AddSea(sm_new, L);
				m_sea_masses.Add(sm_new);
			}


		}
		#endregion // land and sea mass construction

		#region exploration method
		/// <summary>
		/// Marks a mass explored once RefineUnexplored covers it, then releases the explorers on
		/// it. Does nothing before initialisation or for a mass already explored.
		/// </summary>
		void ExploreUpdate(LandMass lm, bool land)
		{
			if (lm.m_explored || !m_lm_init) return;
			RefineUnexplored(lm);
			// Completion compares counts only: m_land_exp must be non-empty and as large as
			// m_land.
			if (lm.m_land_exp.Count == 0 || lm.m_land.Count != lm.m_land_exp.Count) return;

			lm.m_explored = true;
			if (land)
			{
				// for each explorer, is it on LM?  if so, flip off and remove from assignments
				System.Collections.Generic.List<uint> remove_these = new System.Collections.Generic.List<uint>();
				foreach (SAIUnit su in m_explorers.Values)
				{
					if (su.unit_.entry_.isLand())
					{
						if (lm == LocBelongsToLM(su.unit_.getLoc()))
							remove_these.Add(su.unit_.gid_);
					}
				}
				// The flag tells ProcessExploration to stop its loop over m_explorers.
				if (remove_these.Count > 0) m_process_flip = true;
				while (remove_these.Count > 0)
				{
					uint key = remove_these[0];
					remove_these.RemoveAt(0);
					SAIUnit su = m_explorers[key];
					m_explorers.Remove(key);
					UnassignUnit(su);
					m_exp_land--;
				}
			}
			else
			{
				// Same release for sea units whose location lies in this sea mass, each
				// decrementing m_exp_sea.
				System.Collections.Generic.List<uint> remove_these = new System.Collections.Generic.List<uint>();
				foreach (SAIUnit su in m_explorers.Values)
				{
					if (su.unit_.entry_.isSea())
					{
						if (lm == LocBelongsToSM(su.unit_.getLoc()))
							remove_these.Add(su.unit_.gid_);
					}
				}
				if (remove_these.Count > 0) m_process_flip = true;
				while (remove_these.Count > 0)
				{
					uint key = remove_these[0];
					remove_these.RemoveAt(0);
					SAIUnit su = m_explorers[key];
					m_explorers.Remove(key);
					UnassignUnit(su);
					m_exp_sea--;
				}
			}

		}
		#endregion // exploration method

	}
}
