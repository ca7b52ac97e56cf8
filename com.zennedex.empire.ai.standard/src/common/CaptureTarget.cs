/*
 * Holds six numeric values for a capture mission and saves them as attributes of one CTGT element.
 * encode always writes all six fields. The reading constructor parses each one back through the
 * dictionary indexer, so every attribute must be present or loading throws. The no-argument
 * constructor keeps the field defaults, which are 0 except for sref_lm_id.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.common.util.xml;
using com.zennedex.empire.ai.standard.defs;

namespace com.zennedex.empire.ai.standard.common {
    public class CaptureTarget {
        private const String TAG = "CTGT";
        private const String DIST_TO_FR_CITY = "FC";
        private const String FR_ID = "FI";
        private const String DIST_TO_FR_CT_CITY = "FCC";
        private const String FR_CT_ID = "FCI";
        private const String SREF = "R";
        private const String SREF_LM_ID = "RL";
        public int dist_to_fr_city = 0;
        public uint fr_id = 0;
        public int dist_to_fr_ct_city = 0;
        public uint fr_ct_id = 0;
        public uint sref = 0;
        /// <summary>
        /// Defaults to NO_LM (65535), unlike the other fields, which start at 0.
        /// </summary>
        public int sref_lm_id = SAIConstants.NO_LM;

        public CaptureTarget() { }

        /// <summary>
        /// Reads an element written by encode. Attributes are found by key, so their order inside
        /// the element does not matter, only their presence.
        /// </summary>
        public CaptureTarget(CEncodedObjectInputBufferI bin) {
            bin.nextTag(TAG);
            Dictionary<String, String> attr = bin.getAttributes();
            dist_to_fr_city = EncodeUtil.parseInt(attr[DIST_TO_FR_CITY]);
            fr_id = EncodeUtil.parseUInt(attr[FR_ID]);
            dist_to_fr_ct_city = EncodeUtil.parseInt(attr[DIST_TO_FR_CT_CITY]);
            fr_ct_id = EncodeUtil.parseUInt(attr[FR_CT_ID]);
            sref = EncodeUtil.parseUInt(attr[SREF]);
            sref_lm_id = EncodeUtil.parseInt(attr[SREF_LM_ID]);
            bin.endTag(TAG);
        }

        public void encode(CEncodedObjectOutputBufferI output) {
            output.openObject(TAG);
            output.addAttr(DIST_TO_FR_CITY, Convert.ToString(dist_to_fr_city));
            output.addAttr(FR_ID, Convert.ToString(fr_id));
            output.addAttr(DIST_TO_FR_CT_CITY, Convert.ToString(dist_to_fr_ct_city));
            output.addAttr(FR_CT_ID, Convert.ToString(fr_ct_id));
            output.addAttr(SREF, Convert.ToString(sref));
            output.addAttr(SREF_LM_ID, Convert.ToString(sref_lm_id));
            output.objectEnd();
        }
    }
}
