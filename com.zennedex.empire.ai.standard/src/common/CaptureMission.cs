/*
 * Holds the state of one capture mission: the objective sighting with its location, uid and owner,
 * ten lists of assigned units grouped by role, four optional staging and landing locations, and a
 * nested CaptureTarget. encode writes this state as one CM element, saving units by unit gid and
 * locations by key. The loading constructor reads the same sequence back and resolves the gids
 * through the StandardAIPlayer. The other constructor starts a fresh mission from a sighting, and
 * the Num methods add up list counts for callers.
 */
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.util.xml;
using System;
using System.Collections.Generic;
using System.Text;

namespace com.zennedex.empire.ai.standard.common {
    public class CaptureMission {
        public const int NCM_LT_ANY = 1;
        public const int NCM_LT_SEA_ONLY = 2;
        private const String TAG = "CM";
        private const String OBJ = "OB";
        private const String ORG_LM = "OL";
        private const String OBJ_UID = "OU";
        private const string OBJ_OWNER = "OO";
        /// <summary>
        /// Can be null. The objective_loc, objective_uid and objective_owner fields are taken from
        /// it once in the constructor and, being readonly, never follow later changes.
        /// </summary>
        public readonly SAISighting objective;
        public readonly int org_lm_id;
        public readonly CLoc objective_loc;
        public readonly UInt32 objective_uid;
        /// <summary>
        /// Is -1 when the mission was created without a sighting.
        /// </summary>
        public readonly int objective_owner;

        private const String M_LANDING_TYPE = "LT";
        private const String M_LOSSES = "LS";
        private const String OBJ_LOC = "OLC";

        private const String ATTACKERS = "AT";
        private const String ATTFOR_TR = "AT4T";
        private const String LAND_SUPP_FOR_TR = "LST";
        private const String ATT4STG = "4STG";
        private const String LAND_SUPP_FOR_STG = "SSTG";
        private const String STG_TR = "STR";
        private const String ATT_TR = "ATR";
        private const String AIR_SUPP = "ASP";
        private const String LAND_SUPP = "LSP";
        private const String SEA_SUPP = "SSP";
        private const String STG_LOC = "SLC";
        private const String STG_LOC_TR = "SLCTR";
        private const String LND_ZN = "LZ";
        private const String LND_ZN_TR = "LZT";
        /// <summary>
        /// Each unit list is saved as a list of unit gids. On load it is refilled by looking those
        /// gids up again, so the list order survives a save and reload.
        /// </summary>
        public readonly List<SAIUnit> attackers = new List<SAIUnit>();
        public readonly List<SAIUnit> att_for_tr = new List<SAIUnit>();

        public readonly List<SAIUnit> land_supp_for_tr = new List<SAIUnit>();

        public readonly List<SAIUnit> att_for_stg = new List<SAIUnit>();

        public readonly List<SAIUnit> land_supp_for_stg = new List<SAIUnit>();

        public readonly List<SAIUnit> stg_transports = new List<SAIUnit>();

        public readonly List<SAIUnit> att_transports = new List<SAIUnit>();

        public readonly List<SAIUnit> air_supp = new List<SAIUnit>();

        public readonly List<SAIUnit> land_supp = new List<SAIUnit>();

        public readonly List<SAIUnit> sea_supp = new List<SAIUnit>();
        public CLoc m_staging_loc = null;
        public CLoc m_staging_loc_tr = null;
        public CLoc m_landing_zone = null;
        public CLoc m_landing_zone_tr = null;
        public int m_landing_type = 0;
        /// <summary>
        /// The loading constructor replaces this instance with one read from the saved data.
        /// </summary>
        public CaptureTarget ct = new CaptureTarget();
        public int m_losses = 0;
        /// <summary>
        /// encode does not write this flag, so every loaded mission starts with it false.
        /// </summary>
        public bool m_processed = false;

        /// <summary>
        /// Writes the attributes first, then the OLC text object, then the optional locations, the
        /// ten lists and ct. The loading constructor reads in exactly this sequence, so a field
        /// that is added or moved must change in both places.
        /// </summary>
        public void encode(CEncodedObjectOutputBufferI output) {
            output.openObject(TAG);
            // Only the sighting's gid_ is written, 0 with no sighting. The loader resolves it back
            // to an object through the player.
            output.addAttr(OBJ, Convert.ToString(objective != null ? objective.spot_.gid_ : 0));
            output.addAttr(ORG_LM, Convert.ToString(org_lm_id));
            output.addAttr(OBJ_UID, Convert.ToString(objective_uid));
            output.addAttr(OBJ_OWNER, Convert.ToString(objective_owner));
            output.addAttr(M_LANDING_TYPE, Convert.ToString(m_landing_type));
            output.addAttr(M_LOSSES, Convert.ToString(m_losses));
            // With no sighting the objective location is written empty.
            output.addTextObject(OBJ_LOC, objective_loc != null ? objective_loc.getKey() : "");
            // Each of the four locations is left out when null. The reader detects each one by
            // peeking at the next tag, so they must keep this order on both sides.
            if (m_staging_loc != null)
                output.addTextObject(STG_LOC, m_staging_loc.getKey());
            if (m_staging_loc_tr != null)
                output.addTextObject(STG_LOC_TR, m_staging_loc_tr.getKey());
            if (m_landing_zone != null)
                output.addTextObject(LND_ZN, m_landing_zone.getKey());
            if (m_landing_zone_tr != null)
                output.addTextObject(LND_ZN_TR, m_landing_zone_tr.getKey());
            encodeList(ATTACKERS, attackers, output);
            encodeList(ATTFOR_TR, att_for_tr, output);
            encodeList(LAND_SUPP_FOR_TR, land_supp_for_tr, output);
            encodeList(ATT4STG, att_for_stg, output);
            encodeList(LAND_SUPP_FOR_STG, land_supp_for_stg, output);
            encodeList(STG_TR, stg_transports, output);
            encodeList(ATT_TR, att_transports, output);
            encodeList(AIR_SUPP, air_supp, output);
            encodeList(LAND_SUPP, land_supp, output);
            encodeList(SEA_SUPP, sea_supp, output);
            this.ct.encode(output);
            output.objectEnd();
        }

        /// <summary>
        /// Rebuilds a mission written by encode. Attributes are read with the dictionary indexer,
        /// so a missing attribute throws KeyNotFoundException instead of defaulting. objective_uid
        /// and objective_owner come from their own attributes, not from the resolved sighting.
        /// </summary>
        public CaptureMission(StandardAIPlayer p, CEncodedObjectInputBufferI bin) {
            bin.nextTag(TAG);
            Dictionary<String, String> attr = bin.getAttributes();
            objective = p.SAIGetAnySightingById(EncodeUtil.parseUInt(attr[OBJ]));
            org_lm_id = EncodeUtil.parseInt(attr[ORG_LM]);
            objective_uid = EncodeUtil.parseUInt(attr[OBJ_UID]);
            objective_owner = EncodeUtil.parseInt(attr[OBJ_OWNER]);
            m_landing_type = EncodeUtil.parseInt(attr[M_LANDING_TYPE]);
            m_losses = EncodeUtil.parseInt(attr[M_LOSSES]);
            String obj_loc = bin.getObjectText(OBJ_LOC);
            // An empty OLC text, which encode writes when there is no location, loads as null
            // without being parsed.
            objective_loc = obj_loc.Length > 0 ? CLoc.fromKey(obj_loc) : null;
            // thisTag() looks at the next element without consuming it. A location is read only
            // when its tag comes next, so an absent one leaves its field null.
            if (bin.thisTag() == STG_LOC)
                m_staging_loc = CLoc.fromKey(bin.getObjectText(STG_LOC));
            if (bin.thisTag() == STG_LOC_TR)
                m_staging_loc_tr = CLoc.fromKey(bin.getObjectText(STG_LOC_TR));
            if (bin.thisTag() == LND_ZN)
                m_landing_zone = CLoc.fromKey(bin.getObjectText(LND_ZN));
            if (bin.thisTag() == LND_ZN_TR)
                m_landing_zone_tr = CLoc.fromKey(bin.getObjectText(LND_ZN_TR));
            // Read in the same order encode wrote them. decodeList appends to the empty lists
            // created by the field initializers.
            decodeList(ATTACKERS, attackers, p, bin);
            decodeList(ATTFOR_TR, att_for_tr, p, bin);
            decodeList(LAND_SUPP_FOR_TR, land_supp_for_tr, p, bin);
            decodeList(ATT4STG, att_for_stg, p, bin);
            decodeList(LAND_SUPP_FOR_STG, land_supp_for_stg, p, bin);
            decodeList(STG_TR, stg_transports, p, bin);
            decodeList(ATT_TR, att_transports, p, bin);
            decodeList(AIR_SUPP, air_supp, p, bin);
            decodeList(LAND_SUPP, land_supp, p, bin);
            decodeList(SEA_SUPP, sea_supp, p, bin);
            // The CTGT element follows the unit lists, matching where encode writes it.
            this.ct = new CaptureTarget(bin);
            bin.endTag(TAG);
        }

        /// <summary>
        /// Turns each unit into its unit_.gid_ as a decimal string. An empty list is still passed
        /// to encodeStringList under its tag.
        /// </summary>
        private void encodeList(String tag, List<SAIUnit> list, CEncodedObjectOutputBufferI output) {
            List<String> ids = new List<string>();
            foreach (SAIUnit u in list)
                ids.Add(Convert.ToString(u.unit_.gid_));
            EncodeUtil.encodeStringList(tag, ids, output);
        }
        /// <summary>
        /// Parses each saved id as uint and appends whatever SAIGetAnyUnitById returns for it,
        /// keeping the saved order.
        /// </summary>
        private void decodeList(String tag, List<SAIUnit> list, StandardAIPlayer p, CEncodedObjectInputBufferI bin) {
            List<string> ids = new List<String>();
            EncodeUtil.decodeStringList(tag, ids, bin);
            
            foreach (String s in ids) {
                list.Add(p.SAIGetAnyUnitById(EncodeUtil.parseUInt(s)));
            }
        }

        /// <summary>
        /// Debug summary showing the objective and the counts of the attacker and transport lists.
        /// The air, land and sea support counts are not included, and each location is shown only
        /// when set.
        /// </summary>
        public override String ToString() {
            StringBuilder sb = new StringBuilder("CM=> ");
            sb.Append(" Obj: ").Append(objective != null ? "" + objective.spot_ : "null");
            sb.Append(" attackers: ").Append(attackers.Count);
            sb.Append(" att_for_tr: ").Append(att_for_tr.Count);
            sb.Append(" land_supp_for_tr: ").Append(land_supp_for_tr.Count);
            sb.Append(" att_for_stg: ").Append(att_for_stg.Count);
            sb.Append(" land_supp_for_stg: ").Append(land_supp_for_stg.Count);
            sb.Append(" stg_transports: ").Append(stg_transports.Count);
            sb.Append(" att_transports: ").Append(att_transports.Count);
            if (m_staging_loc != null)
                sb.Append(" m_staging_loc: ").Append(m_staging_loc);
            if (m_staging_loc_tr != null)
                sb.Append(" m_staging_loc_tr: ").Append(m_staging_loc_tr);
            if (m_landing_zone != null)
                sb.Append(" m_landing_zone: ").Append(m_landing_zone);
            if (m_landing_zone_tr != null)
                sb.Append(" m_landing_zone_tr: ").Append(m_landing_zone_tr);

            return sb.ToString();
        }

        /// <summary>
        /// Creates a fresh mission for lmid. With a sighting, the location, uid and owner are read
        /// from its spot_. With null, they become null, 0 and -1, and encode then writes OB as 0
        /// and OLC as empty text.
        /// </summary>
        public CaptureMission(SAISighting obj, int lmid) {
            org_lm_id = lmid;
            this.objective = obj;
            if (objective != null) {
                objective_loc = obj.spot_.getLoc();
                objective_uid = obj.spot_.gid_;
                objective_owner = obj.spot_.owner_;
            } else {
                objective_loc = null; 
                objective_uid = 0; 
                objective_owner = -1;
            }
            
        }

        /// <summary>
        /// Covers all ten role lists through the three helper sums. For example, 2 air, 3 land
        /// support, 1 sea, 2 transports and 4 attackers give 12. A unit that sits in two lists is
        /// counted twice.
        /// </summary>
        public int NumUnits() {
            return air_supp.Count + NumLandSupport() + sea_supp.Count +
                NumTransports() + NumAttackers();
        }

        /// <summary>
        /// Counts both staging and attack transports, sea or not.
        /// </summary>
        public int NumTransports() {
            return stg_transports.Count + att_transports.Count;
        }

        /// <summary>
        /// Adds attackers, att_for_tr and att_for_stg, for example 3 + 1 + 0 = 4.
        /// </summary>
        public int NumAttackers() {
            return attackers.Count + att_for_tr.Count + att_for_stg.Count;
        }

        public int NumLandSupport() {
            return land_supp.Count + land_supp_for_stg.Count + land_supp_for_tr.Count;
        }

        /// <summary>
        /// Counts the units in both transport lists whose entry_ reports isSea() and skips the
        /// rest. For example, 3 attack transports of which 2 are sea, plus 1 sea staging transport,
        /// give 3.
        /// </summary>
        public int NumSeaTR() {
            int num = 0;
            for (int i =0; i < att_transports.Count; i++) {
                SAIUnit u = att_transports[i];
                if (u.unit_.entry_.isSea())
                    num++;
            }
            for (int i = 0; i < stg_transports.Count; i++) {
                SAIUnit u = stg_transports[i];
                if (u.unit_.entry_.isSea())
                    num++;
            }

            return num;
        }
    }
}
