/*
 * Holds one action code, a priority and an optional target sighting. It saves them as a ROEACT
 * element in which the target is stored by the sighting's gid and looked up again through the
 * player on load.
 */
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.common.util.xml;
using System;
using System.Collections.Generic;

namespace com.zennedex.empire.ai.standard.common {
    public class ROEAction {
        public const String TAG = "ROEACT";
        public const String ACT = "A";
        public const String PRI = "P";
        public const String TGT = "T";
        public int action = 0;
        public int priority = 0;
        public SAISighting tgt_ref = null;

        public ROEAction() { }

        /// <summary>
        /// Shallow copy: the new action refers to the same tgt_ref sighting object, not a copy of
        /// it.
        /// </summary>
        public ROEAction copy() {
            ROEAction copy = new ROEAction();
            copy.action = action;
            copy.priority = priority;
            copy.tgt_ref = tgt_ref;
            return copy;
        }

        public void encode(CEncodedObjectOutputBufferI output) {
            output.openObject(TAG);
            output.addAttr(ACT, Convert.ToString(action));
            output.addAttr(PRI, Convert.ToString(priority));
            // The target attribute is written only when there is a target.
            if (tgt_ref != null)
                output.addAttr(TGT, Convert.ToString(tgt_ref.spot_.gid_));
            output.objectEnd();
        }

        public ROEAction(StandardAIPlayer p, CEncodedObjectInputBufferI bin) {
            bin.nextTag(TAG);
            Dictionary<String, String> attr = bin.getAttributes();
            action = EncodeUtil.parseInt(attr[ACT]);
            priority = EncodeUtil.parseInt(attr[PRI]);
            // A missing target attribute leaves tgt_ref null, which matches the case encode
            // skipped. The action and priority attributes must always be present.
            if (attr.ContainsKey(TGT)) {
                tgt_ref = p.SAIGetAnySightingById(EncodeUtil.parseUInt(attr[TGT]));
            }
            bin.endTag(TAG);
        }
    }
}
