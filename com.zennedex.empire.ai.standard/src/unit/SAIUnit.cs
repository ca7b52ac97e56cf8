/*
 * Wraps a game CUnit with the standard AI's per-unit state: m_lm_id and m_sm_id, mission type and
 * reference id, a port flag, t_loc and r_loc, a reference count, the lv location list, a
 * construct_ string and reactions keyed by uint id. encode writes this state under one tag, adding
 * optional child text objects only when they are set. The decoding constructor reads the same
 * items back in the same order. unit_ is not saved, so relink must rebuild it from gid_ after
 * decoding.
 */
namespace com.zennedex.empire.ai.standard.unit {
    
	using System;
	using System.Collections.Generic;

	using com.zennedex.empire.ai.standard.common;
	using com.zennedex.empire.ai.standard.defs;

	using com.zennedex.empire.common.game.map;
	using com.zennedex.empire.common.game.unit;

	using com.zennedex.empire.common.util.xml;


	public class SAIUnit {
		public const int ROE_NO_ACTION = 0;
		public const int ROE_MOVE_ENGAGE = 1;
		public const int ROE_MOVE_ENGAGE_DR = 2; //doctrinal retreat
		public const int ROE_FIRE_ENGAGE = 3;
		public const int ROE_EVADE = 4;
		public const int ROE_DIG_IN = 5;


		/// <summary>
		/// Maps ROE constants to their names; any value outside 0 to 5 gives "ROE_UNKNOWN".
		/// </summary>
		public static string desc(int value)
		{
			if (value == ROE_NO_ACTION) return("ROE_NO_ACTION");
			if (value == ROE_MOVE_ENGAGE) return("ROE_MOVE_ENGAGE");
			if (value == ROE_MOVE_ENGAGE_DR) return("ROE_MOVE_ENGAGE_DR");
			if (value == ROE_FIRE_ENGAGE) return("ROE_FIRE_ENGAGE");
			if (value == ROE_EVADE) return("ROE_EVADE");
			if (value == ROE_DIG_IN) return("ROE_DIG_IN");

			return("ROE_UNKNOWN");
		}

		public readonly uint gid_;

		public CUnit unit_ = null;

		public int m_lm_id = -1;

		public uint m_mission_ref_id = 0;

		public SAIMTypes m_mission_type;

		public int m_sm_id = -1;
		internal bool m_port = false;

		public CLoc t_loc;
		public CLoc r_loc;

		public int ref_count;

		public readonly Dictionary<uint, ROEAction> reactions = new Dictionary<uint, ROEAction>();


		public readonly List<CLoc> lv = new List<CLoc>();
		
		
		public string construct_ = null;

		private const string TAG = "SAI_U";

		private const string U_ID = "U_ID";

		private const string LM_ID = "LM_ID";

		private const string M_TYPE = "M_TYPE";

		private const string M_REF = "MREF";

		private const string SM_ID = "SM_ID";

		private const string M_PORT = "M_PORT";

		private const string REF_COUNT = "RCNT";

		private const string ROES = "ROES";

		private const string ROE = "ROE";

		private const string ROE_REF = "R";

		private const string LV = "LV";

		private const string T_LOC = "TLOC";

		private const string R_LOC = "RLOC";

		private const string CONSTRUCT = "CSTCT";

		public SAIUnit(CUnit unit) {

			unit_ = unit;

			gid_ = unit_.gid_;

			m_lm_id = -1;

			m_sm_id = -1;

			m_mission_type = SAIMTypes.SAI_NONE;

			t_loc = null;

			r_loc = null;

			ref_count = 0;

		}
		
		public bool IsAnAttackUnit() {
			// True only for the four capture-attack mission types, neutral or enemy, with or
			// without 4TR. Every other mission, SAI_NONE included, gives false.
			return (m_mission_type == SAIMTypes.SAI_NEUTRAL_CAP_ATT4TR) || (m_mission_type == SAIMTypes.SAI_NEUTRAL_CAP_ATT) || (m_mission_type == SAIMTypes.SAI_ENEMY_CAP_ATT4TR) || (m_mission_type == SAIMTypes.SAI_ENEMY_CAP_ATT);
		}

		public bool moved() {

			// Compares remaining moves rmvs_ with the full allowance from mvs(). Any difference
			// counts as moved, for example 2 of 3 moves left.
			return !(unit_.rmvs_ == unit_.entry_.mvs());

		}

		public override string ToString() {

			// The port flag is shown only for city units.
			return unit_ + " MT: " + m_mission_type.desc_ + (unit_.entry_.isCity() ? " pt: " + m_port.ToString() : "");

		}

		public void encode(CEncodedObjectOutputBufferI output) {

			output.openObject(TAG);

			output.addAttr(U_ID, Convert.ToString(gid_));

			output.addAttr(LM_ID, Convert.ToString(m_lm_id));
			// The mission type is saved as its desc_ text and restored through SAIMTypes.getType,
			// so that text must identify the type when loading.
			output.addAttr(M_TYPE, m_mission_type.desc_);

			output.addAttr(M_REF, Convert.ToString(m_mission_ref_id));

			output.addAttr(SM_ID, Convert.ToString(m_sm_id));
			output.addAttr(M_PORT, EncodeUtil.makeBoolString(m_port));
			output.addAttr(REF_COUNT, Convert.ToString(ref_count));

			// Optional children are written in the fixed order T_LOC, R_LOC, CONSTRUCT. The
			// decoder tests for them in the same order, so both sides must change together.
			if (t_loc != null) output.addTextObject(T_LOC, t_loc.getKey());

			if (r_loc != null) output.addTextObject(R_LOC, r_loc.getKey());

			if (construct_ != null) output.addTextObject(CONSTRUCT, construct_);

			List<string> keys = new();

			foreach(CLoc loc in lv)
				keys.Add(loc.getKey());

			EncodeUtil.encodeStringList(LV, keys, output);

			output.openObject(ROES);
			// Each reaction gets its own ROE tag, with the dictionary key in the R attribute and
			// the ROEAction's own encoding inside.
			foreach (KeyValuePair<uint, ROEAction> kvp in this.reactions) {
				output.openObject(ROE);
				output.addAttr(ROE_REF, Convert.ToString(kvp.Key));
				kvp.Value.encode(output);
				output.objectEnd();
			}
			output.objectEnd();

			output.objectEnd();

		}

		public SAIUnit(StandardAIPlayer p, CEncodedObjectInputBufferI bin) {
			bin.nextTag(TAG);
			Dictionary<string, string> attrs = bin.getAttributes();
			gid_ = EncodeUtil.parseUInt(attrs[U_ID]);
			m_lm_id = EncodeUtil.parseInt(attrs[LM_ID]);
			m_mission_type = SAIMTypes.getType(attrs[M_TYPE]);
			m_mission_ref_id = EncodeUtil.parseUInt(attrs[M_REF]);
			m_sm_id = EncodeUtil.parseInt(attrs[SM_ID]);
			m_port = EncodeUtil.fromBoolString(attrs[M_PORT]);
			ref_count = EncodeUtil.parseInt(attrs[REF_COUNT]);
			// The cursor moves to the first child so the optional tags can be checked one after
			// another.
			bin.firstChild();
			// An optional child that is absent leaves its field null.
			if (bin.thisTag() == T_LOC) t_loc = CLoc.fromKey(bin.getObjectText(T_LOC)); else t_loc = null;
			if (bin.thisTag() == R_LOC) r_loc = CLoc.fromKey(bin.getObjectText(R_LOC)); else r_loc = null;
			if (bin.thisTag() == CONSTRUCT) construct_ = bin.getObjectText(CONSTRUCT); else construct_ = null;
			var keys = new List<string>();
			EncodeUtil.decodeStringList(LV, keys, bin);
			foreach (string key in keys)
				lv.Add(CLoc.fromKey(key));
			bin.nextTag(ROES);
			// An empty ROES group is skipped, so no reactions are added.
			if (bin.hasChildren()) {
				bin.firstChild();
				while (!bin.reachedEndTag(ROES)) {
					bin.nextTag(ROE);
					Dictionary<string, string> roe_attrs = bin.getAttributes();
					uint roe_gid = EncodeUtil.parseUInt(roe_attrs[ROE_REF]);
					ROEAction roe = new ROEAction(p, bin);
					// Dictionary.Add throws if two ROE entries share a key.
					reactions.Add(roe_gid, roe);
					bin.endTag(ROE);
				}
			}
			bin.endTag(ROES);
			bin.endTag(TAG);
		}

		public void relink(StandardAIPlayer p) {
			// Until this runs, unit_ stays null on a decoded unit.
			unit_ = p.getObjectById(gid_);
		}
	}

}
