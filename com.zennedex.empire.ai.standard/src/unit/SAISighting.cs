/*
 * Records a seen unit by its global id, together with m_lm_id, m_sm_id and a port flag, and saves
 * or restores these values as attributes of one tag. The CUnit reference itself is not saved.
 * After decoding, spot_ stays null until relink looks the unit up by gid_ through the player.
 */
namespace com.zennedex.empire.ai.standard.unit {

    using System;


    using com.zennedex.empire.common.game.unit;

    using com.zennedex.empire.common.util.xml;

    public class SAISighting {

        public readonly uint gid_;

        public int m_lm_id;

        public int m_sm_id;

        public CUnit spot_ = null;

        public bool m_port = false;

        public const string TAG = "SAI_S";

        public const string M_LM = "LM";

        public const string M_SM = "SM";

        public const string M_PORT = "P";

        public const string SU = "SU";

        public SAISighting(CUnit spot) {

            gid_ = spot.gid_;

            spot_ = spot;

            // Both ids start at -1 and are left for other code to set.
            m_lm_id = -1;

            m_sm_id = -1;

        }

        public void encode(CEncodedObjectOutputBufferI output) {

            output.openObject(TAG);

            output.addAttr(M_LM, Convert.ToString(m_lm_id));

            output.addAttr(M_SM, Convert.ToString(m_sm_id));

            output.addAttr(M_PORT, EncodeUtil.makeBoolString(m_port));

            output.addAttr(SU, Convert.ToString(gid_));

            output.objectEnd();

        }

        public SAISighting(CEncodedObjectInputBufferI bin) {

            bin.nextTag(TAG);

            System.Collections.Generic.Dictionary<string, string> attrs = bin.getAttributes();

            // Attributes are read by key, so a missing key throws KeyNotFoundException.
            m_lm_id = EncodeUtil.parseInt(attrs[M_LM]);
            m_sm_id = EncodeUtil.parseInt(attrs[M_SM]);
            m_port = EncodeUtil.fromBoolString(attrs[M_PORT]);
            gid_ = EncodeUtil.parseUInt(attrs[SU]);
            bin.endTag(TAG);

        }

        public void relink(StandardAIPlayer p) {
            // Must run after decoding before spot_ is used.
            spot_ = p.getObjectById(gid_);
        }
    }
}
