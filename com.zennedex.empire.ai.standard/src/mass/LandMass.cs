using System;
using System.Collections.Generic;

using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.ai.standard.mass {
	
	/// <summary>
	/// A region of land or water, chosen by m_land_type. After merges it holds several ids, and the
	/// first id is its own. Map locations are stored by their string keys, and every value is true.
	/// </summary>
	public class LandMass {
     /// Id of next mass we create
		private static int next_id;

		public readonly bool m_land_type;

// Encoding Tags
		public const string TAG = "MASS";

		private const string M_EXPLORED = "EX";

		private const string M_LAND_TYPE = "LT";

		private const string IDS = "IDS";

		private const string ID = "ID_";

		private const string ID_COUNT = "IDC";

		private const string M_LAND = "ML";

		private const string M_LAND_EXP = "MLE";

		private const string M_CITIES = "MCIT";

		private const string LOSS_COUNT = "LC";

		private const string MISSION_COUNT = "MC";

		//----------------------------------------------------
		//                 ENCODING and DECODING ROUTINES

		public void encode(CEncodedObjectOutputBufferI output) {

			//-- opening tag
			output.openObject(TAG);

			//-- attributes
			output.addAttr(M_EXPLORED, EncodeUtil.makeBoolString(m_explored));
			// m_land_type is readonly, so the constructors are the only place it can be set.
			output.addAttr(M_LAND_TYPE, EncodeUtil.makeBoolString(m_land_type));
			output.addAttr(LOSS_COUNT, Convert.ToString(this.loss_count));
			output.addAttr(MISSION_COUNT, Convert.ToString(this.mission_count));

			//-- object group
			output.openObject(IDS);
			// IDC tells the decoder how many ID_n attributes follow. For example, ids [4, 9] are
			// written as IDC=2, ID_0=4, ID_1=9.
			output.addAttr(ID_COUNT, Convert.ToString(this.m_id.Count));

			//-- store each id value
			for (int i=0;i<this.m_id.Count;i++) output.addAttr(ID + Convert.ToString(i), Convert.ToString(this.m_id[i]));
			output.objectEnd();

			//-- encode the land and land_exp lists
			List<string> keys = new(m_land.Keys);
			// Only the keys are written. All values are true, so nothing else needs saving.
			EncodeUtil.encodeStringList(M_LAND, keys, output);

			keys = new (m_land_exp.Keys);
			EncodeUtil.encodeStringList(M_LAND_EXP, keys, output);

			keys = new (m_cities.Keys);
			EncodeUtil.encodeStringList(M_CITIES, keys, output);

			//-- last tag
			output.objectEnd();
		} /* encode */

		public bool m_explored = false;

		public readonly List<int> m_id = new();

		public readonly Dictionary<string, bool> m_land = new();

		public readonly Dictionary<string, bool> m_land_exp = new();

		public int loss_count = 0;

		public int mission_count = 0;

		/// Contains mass 'city' centers.
		/// These are just suggested spots for cities to inhabit.
		public readonly Dictionary<string,bool> m_cities = new();

		//----------
		public LandMass(CEncodedObjectInputBufferI bin) {
			//-- move input cursor
			bin.nextTag(TAG);

			//-- pull attributes from tag
			Dictionary<string,string> attrs = bin.getAttributes();
			this.m_explored = EncodeUtil.fromBoolString(attrs[M_EXPLORED]);
			this.m_land_type = EncodeUtil.fromBoolString(attrs[M_LAND_TYPE]);
			this.loss_count = EncodeUtil.parseInt(attrs[LOSS_COUNT]);
			this.mission_count = EncodeUtil.parseInt(attrs[MISSION_COUNT]);

			//-- move to next tag
			bin.nextTag(IDS);
			Dictionary<string,string> id_attrs = bin.getAttributes();
			// The decoder reads ID_0 through ID_(count-1). A missing index throws.
			int count = EncodeUtil.parseInt(id_attrs[ID_COUNT]);

			//-- get each id in sequential order
			for (int i=0;i<count;i++) this.m_id.Add(EncodeUtil.parseInt(id_attrs[ID+Convert.ToString(i)]));

			//-- end of any children
			bin.endTag(IDS);

			//-- get and decode the m_land list
			List<string> keys = new();
			EncodeUtil.decodeStringList(M_LAND, keys, bin);
			// A key that appears twice in the saved list makes Add throw.
			foreach (string s in keys) this.m_land.Add(s, true);

			//-- get and decode the m_land_exp list
			keys.Clear();
			EncodeUtil.decodeStringList(M_LAND_EXP, keys, bin);
			foreach (string s in keys) this.m_land_exp.Add(s, true);

			//-- get and decode m_cities
			keys.Clear();
			EncodeUtil.decodeStringList(M_CITIES, keys, bin);
			foreach (string s in keys) this.m_cities.Add(s, true);


			//-- reset bin end
			bin.endTag(TAG);

			// Without this step, masses created after a load could reuse ids that are already
			// saved.
			LandMass.restoreNextId(m_id);
		} /* decode */

		//---------------
		private static void restoreNextId(List<int> ids) {
			// This only ever raises next_id. For example, loaded ids 3 and 7 with next_id at 5
			// leave next_id at 8.
			foreach (int id in ids)
				if (id >= LandMass.next_id) LandMass.next_id = id+1;

		}
		
		/// <summary>
		/// Consumes a fresh id from the static counter, which all masses share.
		/// </summary>
		public LandMass(bool land_type) {
			m_explored = false;
			m_id.Add(LandMass.next_id++);
			m_land_type = land_type;
			loss_count = 0;
			mission_count = 0;
		}

		//----------
		public LandMass(List<int> ids, bool land_type) {
			// Unlike the bool constructor, this one never advances next_id. The ids are copied
			// exactly as given.
			this.m_land_type = land_type;
			m_explored = false;
			//-- copy each id in the list
			for (int i=0;i<ids.Count;i++) m_id.Add(ids[i]);
			this.loss_count = 0;
			this.mission_count = 0;

		} /*Constructor-LandMass*/

		//----------
		public bool HasLand(CLoc L) {
			return m_land.ContainsKey(L.getKey());
			
		} /*HasLand*/

				 /// Add a given location to the landmass if we don't currently have it someplace in us.
				 /// @param L	The location we are considering.
		//----------
		public void AddLand(CLoc L) {

			// The guard makes repeat calls harmless, unlike the plain Add calls in Merge and
			// MarkAsExplored.
			if (!this.HasLand(L)) m_land.Add(L.getKey(), true);

		}

		//----------
		public void AddCity(CLoc L) {
			if (!this.m_cities.ContainsKey(L.getKey())) this.m_cities.Add(L.getKey(), true);

		}//---------

		/// <summary>
		/// Uses Add, which throws on any key already present. The two masses must therefore share
		/// no land, explored or city keys. Ids from the source are appended after ours, so GetId
		/// still returns this mass's id.
		/// </summary>
		public void Merge(LandMass from) {
     /// Take the contents of the given landmass and put it in this landmass.
     /// @param from	The Landmass we are stealing from.
			foreach (string s in from.m_land.Keys) {
				m_land.Add(s, true);
			}

			foreach (string s in from.m_land_exp.Keys) {
				m_land_exp.Add(s, true);
			}

			//-- copy the id list from the section into our id list
			// - from now on a tile that reports this mass's id will be
			//   be considered to be a part of this mass
			for (int i = 0; i < from.m_id.Count; i++) m_id.Add(from.m_id[i]);

			foreach(string s in from.m_cities.Keys) m_cities.Add(s, true);
		}

		public void MarkAsExplored(List<CLoc> locs) {
			//-- step through the given location vector...
			foreach(CLoc L in locs) {
				// Throws if a location was already marked explored.
				m_land_exp.Add(L.getKey(), true);
			}

		}

		
		//---------
		public bool IsId(int id) {
			for (int i = 0 ; i < m_id.Count ; i++) {
				if (id == m_id[i]) return true;
			}
			return false;
		} /*IsId*/

		//----------
		public int GetId() {
			// The first id is the primary one, and merged ids follow it. At least one id must
			// exist.
			return m_id[0];

		} /*GetId*/

		//----------
		public bool IsExplored() {

			// A mass with no land keys counts as explored even while m_explored is false.
			if (m_explored) return true;

			if (m_land.Count > 0) return false;

			return true;

		} /*IsExplored*/

		//----------
		public bool LocIsExplored(CLoc L) {
			return (m_land_exp.ContainsKey(L.getKey()));

		} /*LocIsExplored*/

		//---------
		public void RemoveCity(CLoc L) {
			// Removing a location that is not listed does nothing.
			if (this.m_cities.ContainsKey(L.getKey())) this.m_cities.Remove(L.getKey());
		} /*RemoveCity*/

		//-------
		public int Size() {
			return m_land.Count;

		} /*Size*/

	}
}
