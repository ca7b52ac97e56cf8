/*
 * Tracks one group of cities, keyed by lockey_, split into owned (cowned_) and still-needed
 * (cneed_) sets, and drives infantry orders and city production to take and then use them.
 * conquestUpdate, conqueredUpdate and lostUpdate each return early unless the group is in their
 * state: some cities owned and some needed, all owned, or none owned. cityChange moves cities
 * between the two sets as ownership flips. onConquest and onUnconquest then set or undo production
 * and staging flags. The same IslandCityInfo objects are shared between the owned and needed sets
 * and the stageable and non-stageable sets, and the whole state round-trips through encode and the
 * decoding constructor.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.ai.expand.player;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.util.xml;
using com.zennedex.empire.ai.expand.group;
using com.zennedex.empire.common.game.order;
namespace com.zennedex.empire.ai.expand.island
{
	public class IslandGroup
	{
		public const string TAGS = "IGRPS";
		public const string TAG = "IGRP";
		public const string LOCKEY_ATTR = "LID";
		private const string HASCONQ_ATTR = "HCQ";
		
		private const string COWNED_TAG = "COWNED";
		private const string CNEED_TAG = "CNEED";
		private const string INFANTRY_TAG = "INF";
		private const string STAGEABLES_TAG = "STG";
		private const string NOT_STAGEABLES_TAG = "NSTG";
		private const string SINGLE_ASSIGNED_ATTR = "SA";
		
		private const string LIST_TAG = "LIST";
		private const string KEY_ATTR = "K";

		
		public readonly string lockey_;
		private readonly ExpandPlayer player_;
		
		/// <summary>
		/// cityChange moves an entry from one of these two dictionaries to the other rather than
		/// copying it, keyed by the city's gid.
		/// </summary>
		public readonly Dictionary<uint, IslandCityInfo> cowned_ = new Dictionary<uint, IslandCityInfo>();
		public readonly Dictionary<uint, IslandCityInfo> cneed_ = new Dictionary<uint, IslandCityInfo>();
		public readonly Dictionary<uint, IslandInfantryInfo> infantry_ = new Dictionary<uint, IslandInfantryInfo>();
		public readonly Dictionary<int, List<IslandCityInfo>> stageables_ = new Dictionary<int, List<IslandCityInfo>>();
		public readonly Dictionary<uint, IslandCityInfo> notStageables_ = new Dictionary<uint, IslandCityInfo>();
		
		/// <summary>
		/// Records that onConquest has run. cityChange clears it on a loss, and conqueredUpdate
		/// uses it so the conquest setup runs once.
		/// </summary>
		private bool hasConquered_ = false;
		/// <summary>
		/// Marks that runSingle has already made its one-time production choice among several
		/// singles. It is cleared when the group joins the singles list or loses its city.
		/// </summary>
		private bool singleAssigned_ = false;
		
		public IslandGroup(ExpandPlayer player, string lockey)
		{
			lockey_ = lockey;
			player_ = player;
		}
		
		/// <summary>
		/// Files the city in cneed_ or cowned_ and, separately, as stageable or not by its sea
		/// mass. The city is not stageable when the city count cheat_ reports for the sea mass
		/// equals the reported size or is 1. For example, size 6 with 3 cities appends it to
		/// stageables_[smid], creating that list if needed. Calling this twice for one gid throws,
		/// because Dictionary.Add rejects duplicate keys.
		/// </summary>
		public void setCity(CProducerUnit cpu, bool owned)
		{
			IslandCityInfo ici = new IslandCityInfo(cpu.gid_, cpu.getLoc());
			if( ! owned)
				cneed_.Add(ici.gid_, ici);
			else
				cowned_.Add(ici.gid_, ici);
			
			int smid = player_.cheat_.getSeaMassId(player_.position_, cpu.getLoc());
			List<uint> cities = player_.cheat_.getCitiesBySeaMass(player_.position_, smid);
			int size = player_.cheat_.getSeaMassSize(player_.position_, smid);
			player_.elogger_.info("Sea Mass for "+cpu);
			player_.elogger_.info("ID: "+Convert.ToString(smid)+" Count: "+cities.Count+" Size: "+Convert.ToString(size));
			if(cities.Count == size || cities.Count == 1)
			{
				notStageables_.Add(ici.gid_, ici);
			}
			else
			{
				List<IslandCityInfo> stageList = null;
				if(stageables_.ContainsKey(smid))
					stageList = stageables_[smid];
				else
				{
					stageList = new List<IslandCityInfo>();
					stageables_.Add(smid, stageList);
				}
					
				stageList.Add(ici);
			}
		}

		public bool isLost()
		{
			return cowned_.Count == 0;
		}

		public bool isConquered()
		{
			return cneed_.Count == 0;
		}
		
		public void conquestUpdate(SingleIslandAccessCBI scb)
		{
			// Runs only while some cities are owned and some are still needed; the other two
			// states belong to conqueredUpdate and lostUpdate.
			if(isLost() || isConquered())
				return;
			
			player_.elogger_.info("IslandGroup "+lockey_+" working on conquest");
			// Owned cities that getCity no longer returns are collected first and moved
			// afterwards, because changing cowned_ while enumerating it would throw.
			List<uint> lostGids = new List<uint>();
			foreach(IslandCityInfo c in cowned_.Values)
			{
				CProducerUnit capt = player_.getCity(c.gid_);
				if(capt is null)
					lostGids.Add(c.gid_);
				else
				{
					player_.elogger_.info("Check Production for "+capt.gid_);
					if(capt.producing_ == "CNUT")
					{
						player_.elogger_.info("Setting Production for "+capt.gid_);
						player_.setProduction(capt.gid_, "IN", 0);
					}
				}
			}
			if(lostGids.Count > 0)
			{
				foreach(uint bgid in lostGids)
				{
					player_.elogger_.info("Bug Hunt Caught "+bgid+" IS IN CNEED: "+Convert.ToString(cneed_.ContainsKey(bgid)));
					// The ContainsKey check keeps Add from throwing when the gid is already in
					// cneed_.
					if(! cneed_.ContainsKey(bgid))
						cneed_.Add(bgid, cowned_[bgid]);
					cowned_.Remove(bgid);
				}
			}
			// Works on a copy of the values because removeInfantry edits infantry_ during the
			// loop.
			List<IslandInfantryInfo> inf = new List<IslandInfantryInfo>(infantry_.Values);
			if( ! isConquered())
			{
				foreach(IslandInfantryInfo ii in inf)
				{
					CUnit u = player_.getUnit(ii.inf_);
					if(u is null)
						removeInfantry(ii.inf_);
					else
					{
						// A unit is retargeted when it has no order (NO) or its tcid_ has left
						// cneed_; otherwise its existing order is executed again. If
						// getClosestCityTarget finds nothing, the unit is left alone this pass.
						if(u.ord_.ordType_ == "NO" || ! cneed_.ContainsKey(ii.tcid_))
						{
							CProducerUnit capt = getClosestCityTarget(u);
							if(capt == null) continue;
							ii.tcid_ = capt.gid_;
							player_.setAndExecuteUnitOrder(ii.inf_, new COrder("MI2", capt.getLoc()));
						}
						else
							player_.executeUnitOrder(u.gid_);
						// Checked after each unit so the loop stops as soon as cneed_ is empty.
						if(isConquered())
							break;
					}
				}
				if(isConquered())
					onConquest(scb);
			}
		}
		
		public void conqueredUpdate(SingleIslandAccessCBI scb)
		{
			if(isLost() || ! isConquered()) 
				return;
			// Runs the conquest setup if the group became fully owned without it having run, for
			// example when cityChange took the last needed city.
			if(! hasConquered_)
				onConquest(scb);
			
			player_.elogger_.info("IslandGroup "+lockey_+" working on conquered");
			
			// A single-city group handles its production through runSingle instead of moving
			// infantry.
			if(isSingle())
				runSingle(scb);
			else
			{
				
				List<IslandInfantryInfo> inf = new List<IslandInfantryInfo>(infantry_.Values);
				foreach(IslandInfantryInfo ii in inf)
				{
					CUnit u = player_.getUnit(ii.inf_);
					if(u is null)
						removeInfantry(ii.inf_);
					else
					{
						// Idle infantry (order NO) head for the nearest staging city.
						// checkIfInfAtStage then drops each unit from infantry_ once it is inside
						// a staging city or a transport.
						if(u.ord_.ordType_ == "NO")
						{
							CProducerUnit capt = getClosestStageCity(u);
							if(capt == null) continue;
							ii.tcid_ = capt.gid_;
							player_.setAndExecuteUnitOrder(ii.inf_, new COrder("MI2", capt.getLoc()));
						}
						else
							player_.executeUnitOrder(u.gid_);
						player_.elogger_.info("moving Inf: "+u.gid_);
						checkIfInfAtStage(u.gid_);
					}
				}
			}
		}
		
		public void lostUpdate(SingleIslandAccessCBI scb)
		{
			// Runs only when no city is owned. Tracked infantry try to retake the nearest needed
			// city, and the pass ends with onConquest as soon as cneed_ is empty.
			if(! isLost()) return;
			List<IslandInfantryInfo> inf = new List<IslandInfantryInfo>(infantry_.Values);
			foreach(IslandInfantryInfo ii in inf)
			{
				CUnit u = player_.getUnit(ii.inf_);
				if(u is null)
					removeInfantry(ii.inf_);
				else
				{
					if(u.ord_.ordType_ == "NO" || ! cneed_.ContainsKey(ii.tcid_))
					{
						CProducerUnit capt = getClosestCityTarget(u);
						if(capt == null) continue;
						ii.tcid_ = capt.gid_;
						player_.setAndExecuteUnitOrder(ii.inf_, new COrder("MI2", capt.getLoc()));
					}
					else
						player_.executeUnitOrder(u.gid_);
					if(isConquered())
					{
						onConquest(scb);
						return;
					}
				}
			}
		}
		
		/// <summary>
		/// Picks the owned staging city with the lowest score, where the score is the range plus 5
		/// for each infantry already inside, so infantry spread across stages. For example, a stage
		/// at range 3 holding 2 infantry scores 13 and loses to an empty stage at range 8. Returns
		/// null when no owned city has stage_ set.
		/// </summary>
		private CProducerUnit getClosestStageCity(CUnit inf)
		{
			IslandCityInfo closest = null;
			int closestRange = int.MaxValue;
			foreach(IslandCityInfo ici in cowned_.Values)
			{
				if(! ici.stage_)
					continue;
				int range = player_.mapUtil_.getLocRange(inf.getLoc(), ici.loc_);
				range += 5 * getStagedInfCount(ici.gid_);
				if(range < closestRange)
				{
					closestRange = range;
					closest = ici;
				}
			}
			if(closest == null) return null;
			return player_.getCity(closest.gid_);
		}
		
		/// <summary>
		/// Counts the units in the city's cunits_ whose type is IN, skipping ids that getUnit does
		/// not resolve.
		/// </summary>
		private int getStagedInfCount(uint cid)
		{
			int count = 0;
			CProducerUnit capt = player_.getCity(cid);
			for(int i = 0; i < capt.cunits_.Count; ++i)
			{
				CUnit u = player_.getUnit(capt.cunits_[i]);
				if(u != null && u.utype_ == "IN") count++;
			}
			return count;
		}
		
		/// <summary>
		/// Returns the nearest needed city by getLocRange, skipping cities that cheat_.getCity does
		/// not return; the result also comes from cheat_. Returns null when no city qualifies.
		/// </summary>
		private CProducerUnit getClosestCityTarget(CUnit inf)
		{
			IslandCityInfo closest = null;
			int closestRange = int.MaxValue;
			foreach(IslandCityInfo ici in cneed_.Values)
			{
				if(player_.cheat_.getCity(player_.position_, ici.gid_) == null)
					continue;
				int range = player_.mapUtil_.getLocRange(inf.getLoc(), ici.loc_);
				if(range < closestRange)
				{
					closestRange = range;
					closest = ici;
				}
			}
			if(closest == null) return null;
			return player_.cheat_.getCity(player_.position_, closest.gid_);
		}
		
		/// <summary>
		/// Ignores a gid that is already tracked, so repeated calls for one unit are harmless.
		/// </summary>
		public void addInfantry(uint gid)
		{
			if(infantry_.ContainsKey(gid)) return;
			player_.elogger_.info("Adding Infantry id : "+Convert.ToString(gid));
			IslandInfantryInfo ii = new IslandInfantryInfo(gid);
			infantry_.Add(ii.inf_, ii);
		}
		
		public void removeInfantry(uint gid)
		{
			if(infantry_.ContainsKey(gid))
				infantry_.Remove(gid);
		}		
		
		/// <summary>
		/// Moves citygid from cneed_ to cowned_ when add is true, or the reverse when it is false,
		/// but only if the gid is in the opposite set. When add is false the gid must end up in
		/// cneed_, or the lookup below throws KeyNotFoundException.
		/// </summary>
		public void cityChange(SingleIslandAccessCBI scb, uint citygid, bool add)
		{
			if(add && cneed_.ContainsKey(citygid))
			{
				IslandCityInfo ici = cneed_[citygid];
				cneed_.Remove(citygid);
				cowned_.Add(ici.gid_, ici);
			}
			else if( !add && cowned_.ContainsKey(citygid))
			{
				IslandCityInfo ici = cowned_[citygid];
				cowned_.Remove(citygid);
				cneed_.Add(ici.gid_, ici);
			}
			
			if( ! add)
			{
				// A lost city stops being a stage, and the admiral is told if it was one. If the
				// group had been conquered, the conquest setup is undone.
				IslandCityInfo ici = cneed_[citygid];
				bool s = ici.stage_;
				bool c = hasConquered_;
				hasConquered_ = false;
				ici.stage_ = false;
				if(s)
					player_.admiral_.lostStage(citygid);
				if(c) 
					onUnconquest();
				// A single-city group that loses its city withdraws from scb's singles list for
				// its sea mass and must make its production choice again later.
				if(isSingle())
				{
					singleAssigned_ = false;
					CLoc loc = getSingleLoc();
					int smid = player_.cheat_.getSeaMassId(player_.position_, loc);
					List<IslandGroup> singles = scb.fromSingles(smid);
					if(singles != null)
					{
						for(int i = 0; i < singles.Count; ++i)
						{
							if(singles[i].lockey_ == lockey_)
							{
								singles.RemoveAt(i);
								break;
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Returns a copy of the location of one city, preferring cneed_. For a single-city group
		/// this is that city. Returns null when the group has no cities.
		/// </summary>
		private CLoc getSingleLoc()
		{
			Dictionary<uint, IslandCityInfo> c;
			if(cneed_.Count > 0)
				c = cneed_;
			else if(cowned_.Count > 0)
				c = cowned_;
			else
				return null;
			foreach(IslandCityInfo ici in c.Values)
				return ici.loc_.copy();
			return null;
		}
		
		/// <summary>
		/// Undoes onConquest. Each owned staging city loses its stage flag, is reported to the
		/// admiral, and its infantry rejoin infantry_. Every tracked unit still alive is given
		/// order NO so the update loops assign it a new target, and non-stageable cities go back to
		/// producing IN.
		/// </summary>
		private void onUnconquest()
		{
			foreach(IslandCityInfo ici in cowned_.Values)
			{
				if(ici.stage_)
				{
					player_.admiral_.lostStage(ici.gid_);
					ici.stage_ = false;
					CProducerUnit capt = player_.getCity(ici.gid_);
					for(int i = 0; i < capt.cunits_.Count; ++i)
					{
						CUnit u = player_.getUnit(capt.cunits_[i]);
						if(u.utype_ == "IN")
							addInfantry(u.gid_);
					}
				}
			}
			List<uint> inf = new List<uint>(infantry_.Keys);
			foreach(uint gid in inf)
			{
				CUnit u = player_.getUnit(gid);
				if(u is null)
					infantry_.Remove(gid);
				else if(u.ord_.ordType_ != "NO")
					player_.setUnitOrder(gid, new COrder("NO"));
			}
			foreach(IslandCityInfo ici in notStageables_.Values)
				player_.setProduction(ici.gid_, "IN", 0);
		}
		
		/// <summary>
		/// Marks the group conquered and assigns production. Each stageable list cycles through
		/// four roles by position: a stage city building TR, then IN, then FI (or IN when unitQuery
		/// finds no FI), then DE. For example, five cities get stage/TR, IN, FI, DE, stage/TR,
		/// because the default branch resets count to 0 and the increment then makes it 1.
		/// </summary>
		private void onConquest(SingleIslandAccessCBI scb)
		{
			player_.elogger_.info("****We have conquered!****");
			hasConquered_ = true;
			if(isSingle())
				runSingle(scb);
			else
			{
				foreach(List<IslandCityInfo> stageList in stageables_.Values)
				{
					int count = 0;
					for(int i = 0; i < stageList.Count; ++i)
					{
						IslandCityInfo ici = stageList[i];
						string t = "TR";
						ici.stage_ = false;
						switch(count)
						{
							case 1:
								t = "IN";
								break;
							case 2:
								if(player_.query_.unitQuery("FI") != null)
									t = "FI";
								else
									t = "IN";
								break;
							case 3:
								t = "DE";
								break;
							default:
								count = 0;
								ici.stage_ = true;
								player_.elogger_.info("City set As A Stage: "+Convert.ToString(ici.gid_));
								break;
						}
						count++;
						player_.setProduction(ici.gid_, t, 0);
					}
				}
				int j = 0;
				// Non-stageable cities alternate between IN and FI, starting with IN; odd
				// positions fall back to IN when FI is unavailable.
				foreach(IslandCityInfo ici in notStageables_.Values)
				{
					string t = "IN";
					if(j % 2 != 0 && player_.query_.unitQuery("FI") != null)
						t = "FI";
					j++;
					player_.setProduction(ici.gid_, t, 0);
				}
				// Infantry already in a staging city or a transport are dropped by
				// checkIfInfAtStage. The rest have their orders reset to NO and executed so that
				// conqueredUpdate can send them to a stage.
				List<uint> inf = new List<uint>(infantry_.Keys);
				foreach(uint gid in inf)
				{
					checkIfInfAtStage(gid);
					CUnit u = player_.getUnit(gid);
					if(u is null)
						infantry_.Remove(gid);
					else if(infantry_.ContainsKey(gid))
						player_.setAndExecuteUnitOrder(u.gid_, new COrder("NO"));
				}
			}
		}
		
		
		/// <summary>
		/// A group with exactly one city in total, owned or needed, counts as a single.
		/// </summary>
		public bool isSingle()
		{
			return cneed_.Count + cowned_.Count == 1;
		}
		
		/// <summary>
		/// While its city is still needed, the group removes itself from scb's singles list for the
		/// city's sea mass. Once the city is owned, the group joins that list, creating it if
		/// absent, and picks production. The choice is TR unless the admiral has an active
		/// transport on that sea mass.
		/// </summary>
		private void runSingle(SingleIslandAccessCBI scb)
		{
			List<IslandCityInfo> l = new List<IslandCityInfo>(cneed_.Values);
			if(l.Count == 0)
				l = new List<IslandCityInfo>(cowned_.Values);
			if(l.Count == 0) 
				return;
			IslandCityInfo ici = l[0];
			CProducerUnit capt = player_.getCity(ici.gid_);
			int smid = player_.cheat_.getSeaMassId(player_.position_, capt.getLoc());
			if(cneed_.Count > 0)
			{
				List<IslandGroup> singles = scb.fromSingles(smid);
				if(singles != null)
				{
					for(int i = 0; i < singles.Count; ++i)
					{
						if(singles[i].lockey_ == lockey_)
						{
							singles.RemoveAt(i);
							break;
						}
					}
				}
			}
			else
			{
				List<IslandGroup> singles = scb.fromSingles(smid);
				if(singles == null)
				{
					singles = new List<IslandGroup>();
					scb.Add(capt.getLoc().getKey(), singles);
				}

				bool f = false;
				// The identity check keeps the group from being listed twice. Joining resets
				// singleAssigned_ so the one-time choice is made again.
				foreach(IslandGroup itg in singles)
				{
					if(itg == this)
					{
						f = true;
						break;
					}
				}
				if(! f)
				{
					singleAssigned_ = false;
					singles.Add(this);
				}
				string type = "TR";
				if(player_.admiral_.hasActiveTransport(smid))
				{
					if(singles.Count == 1)
						type = "IN";
					else
					{
						// infP and transP count the singles on this sea mass whose first owned
						// city is producing IN or TR.
						int infP = 0;
						int transP = 0;
						foreach(IslandGroup itg in singles)
						{
							if(itg.cowned_.Count == 0)
								continue;
							List<IslandCityInfo> myCs = new List<IslandCityInfo>(itg.cowned_.Values);
							CProducerUnit c = player_.getCity(myCs[0].gid_);
							if(c.producing_ == "TR")
								transP++;
							else if(c.producing_ == "IN")
								infP++;
						}
						// If no single builds IN, this one does. Otherwise it decides once: IN
						// when half of infP, rounded down, is below transP and it is not already
						// IN. For example, infP 3 and transP 2 give 1 < 2. Later calls keep the
						// current production.
						if(infP == 0)
						{
							type = "IN";
						}
						else if(! singleAssigned_)
						{
							singleAssigned_ = true;
							if(infP / 2 < transP && capt.producing_ != "IN")
								type = "IN";
						}
						else
							type = capt.producing_;
					}
				}
				if(capt.producing_ != type)
					player_.setProduction(ici.gid_, type, 0);
				// The city serves as a stage while it builds infantry or has infantry inside.
				ici.stage_ = capt.producing_ == "IN" || hasInvaders(capt);
			}
			
		}
		/// <summary>
		/// Returns true as soon as any unit in the city's cunits_ has type IN.
		/// </summary>
		private bool hasInvaders(CProducerUnit city)
		{
			foreach(uint u in city.cunits_)
			{
				CUnit un = player_.getUnit(u);
				if(un.utype_ == "IN")
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// Stops tracking an infantry unit when its host_ is nonzero and is either an owned city
		/// with stage_ set or a unit of type TR. A unit hosted by an owned non-stage city stays
		/// tracked.
		/// </summary>
		private void checkIfInfAtStage(uint id)
		{
			if(! infantry_.ContainsKey(id)) return;
			IslandInfantryInfo ii = infantry_[id];
			CUnit u = player_.getObjectById(ii.inf_);
			if(u != null && u.host_ != 0)
			{
				bool st = false;
				if(cowned_.ContainsKey(u.host_))
				{
					IslandCityInfo ici = cowned_[u.host_];
					st = ici.stage_;
				}
				else
				{
					CUnit ho = player_.getUnit(u.host_);
					st = ho != null && ho.utype_ == "TR";
				}
				if(st)
				{
					player_.elogger_.info("Removing Inf "+Convert.ToString(id));
					infantry_.Remove(id);
				}
			}
		}
		
		/// <summary>
		/// Returns the gids of cities with stage_ set in the stageable list for smid, or an empty
		/// list when the group has no stageable cities on that sea mass.
		/// </summary>
		public List<uint> getStagedCities(int smid)
		{
			List<uint> gids = new List<uint>();
			if(canStage(smid))
			{
				List<IslandCityInfo> cities = stageables_[smid];
				foreach(IslandCityInfo ici in cities)
				{
					if(ici.stage_)
						gids.Add(ici.gid_);
				}
			}
			return gids;
		}
		
		public bool canStage(int smid)
		{
			return stageables_.ContainsKey(smid);
		}
		
		/// <summary>
		/// Reads the sections in the order encode writes them. cowned_ and cneed_ must be read
		/// before stageables_ and notStageables_ so that decoded() can swap in their instances.
		/// </summary>
		public IslandGroup(ExpandPlayer player, CEncodedObjectInputBufferI bin)
		{
			player_ = player;
			bin.nextTag(TAG);
			Dictionary<string,string> atts = bin.getAttributes();
			lockey_ = atts[LOCKEY_ATTR];
			hasConquered_ = EncodeUtil.fromBoolString(atts[HASCONQ_ATTR]);
			singleAssigned_ = EncodeUtil.fromBoolString(atts[SINGLE_ASSIGNED_ATTR]);
			decodeCityInfoDict(COWNED_TAG, cowned_, bin);
			decodeCityInfoDict(CNEED_TAG, cneed_, bin);
			decodeInfInfoDict(INFANTRY_TAG, infantry_, bin);
			decodeCityInfoListDict(STAGEABLES_TAG, stageables_, bin);
			decodeCityInfoDict(NOT_STAGEABLES_TAG, notStageables_, bin);
			bin.endTag(TAG);
		}
		
		public void encode(CEncodedObjectOutputBufferI output)
		{
			output.openObject(TAG);
			output.addAttr(LOCKEY_ATTR, lockey_);
			output.addAttr(HASCONQ_ATTR, EncodeUtil.makeBoolString(hasConquered_));
			output.addAttr(SINGLE_ASSIGNED_ATTR, EncodeUtil.makeBoolString(singleAssigned_));
			encodeCityInfoDict(COWNED_TAG, cowned_, output);
			encodeCityInfoDict(CNEED_TAG, cneed_, output);
			encodeInfInfoDict(INFANTRY_TAG, infantry_, output);
			encodeCityInfoListDict(STAGEABLES_TAG, stageables_, output);
			encodeCityInfoDict(NOT_STAGEABLES_TAG, notStageables_, output);
			output.objectEnd();
		}
		
		/// <summary>
		/// Writes each list as a LIST element whose K attribute holds its int key, with the cities
		/// as child elements.
		/// </summary>
		private void encodeCityInfoListDict(string tag, Dictionary<int, List<IslandCityInfo>> dic, CEncodedObjectOutputBufferI output)
		{
			output.openObject(tag);
			foreach(KeyValuePair<int, List<IslandCityInfo>> kvp in dic)
			{
				output.openObject(LIST_TAG);
				output.addAttr(KEY_ATTR, Convert.ToString(kvp.Key));
				foreach(IslandCityInfo ici in kvp.Value)
				{
					ici.encode(output);
				}
				output.objectEnd();
			}
			output.objectEnd();
		}
		
		/// <summary>
		/// Rebuilds each LIST element into a list keyed by its K attribute; an element with no
		/// children yields an empty list. Duplicate keys throw on Add.
		/// </summary>
		private void decodeCityInfoListDict(string tag, Dictionary<int, List<IslandCityInfo>> dic, CEncodedObjectInputBufferI bin)
		{
			bin.nextTag(tag);
			if(bin.hasChildren())
			{
				bin.firstChild();
				while(!bin.reachedEndTag(tag))
				{
					bin.nextTag(LIST_TAG);
					Dictionary<string, string> atts = bin.getAttributes();
					int k = EncodeUtil.parseInt(atts[KEY_ATTR]);
					List<IslandCityInfo> list = new List<IslandCityInfo>();
					if(bin.hasChildren())
					{
						bin.firstChild();
						while(!bin.reachedEndTag(LIST_TAG))
						{
							IslandCityInfo n = new IslandCityInfo(bin);
							list.Add(decoded(n));
						}
					}
					bin.endTag(LIST_TAG);
					dic.Add(k, list);
				}
			}
			bin.endTag(tag);
		}
		
		private void encodeInfInfoDict(string tag, Dictionary<uint, IslandInfantryInfo> dic, CEncodedObjectOutputBufferI output)
		{
			output.openObject(tag);
			foreach(IslandInfantryInfo ici in dic.Values)
			{
				ici.encode(output);
			}
			output.objectEnd();
		}
		
		private void decodeInfInfoDict(string tag, Dictionary<uint, IslandInfantryInfo> dic, CEncodedObjectInputBufferI bin)
		{
			bin.nextTag(tag);
			if(bin.hasChildren())
			{
				bin.firstChild();
				while(!bin.reachedEndTag(tag))
				{
					IslandInfantryInfo n = new IslandInfantryInfo(bin);
					dic.Add(n.inf_, n);
				}
			}
			bin.endTag(tag);
		}
		

		private void encodeCityInfoDict(string tag, Dictionary<uint, IslandCityInfo> dic, CEncodedObjectOutputBufferI output)
		{
			output.openObject(tag);
			foreach(IslandCityInfo ici in dic.Values)
			{
				ici.encode(output);
			}
			output.objectEnd();
		}
		
		private void decodeCityInfoDict(string tag, Dictionary<uint, IslandCityInfo> dic, CEncodedObjectInputBufferI bin)
		{
			bin.nextTag(tag);
			if(bin.hasChildren())
			{
				bin.firstChild();
				while(!bin.reachedEndTag(tag))
				{
					IslandCityInfo n = new IslandCityInfo(bin);
					dic.Add(n.gid_, decoded(n));
				}
			}
			bin.endTag(tag);
		}
		
		/// <summary>
		/// A city's entry in stageables_ or notStageables_ is the same object as in cowned_ or cneed_,
		/// so a stage flag set through one is seen through the other.
		/// </summary>
		private IslandCityInfo decoded(IslandCityInfo n)
		{
			if(cowned_.ContainsKey(n.gid_))
				return cowned_[n.gid_];
			if(cneed_.ContainsKey(n.gid_))
				return cneed_[n.gid_];
			return n;
		}
	}
}
