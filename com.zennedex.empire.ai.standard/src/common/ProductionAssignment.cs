/*
 * Ties the id puid_ to the mission type it is assigned and saves both as attributes of one PRA
 * element.
 */
using com.zennedex.empire.ai.standard.defs;
using com.zennedex.empire.common.util.xml;
using System;
using System.Collections.Generic;

namespace com.zennedex.empire.ai.standard.common {
    public class ProductionAssignment {
        public readonly uint puid_;
        private const string TAG = "PRA";
        private const string PUID = "U";
        private const string MISSION = "M";
        public SAIMTypes mission_ = SAIMTypes.SAI_NONE;

        public ProductionAssignment(uint puid, SAIMTypes mission) {
            puid_ = puid;
            mission_ = mission;
        }

        public void encode(CEncodedObjectOutputBufferI output) {
            output.openObject(TAG);
            output.addAttr(PUID, Convert.ToString(puid_));
            // The mission is saved by its desc_ name, not by its value_ number. Reordering the
            // SAIMTypes declarations therefore does not change what is saved here.
            output.addAttr(MISSION, mission_.desc_);
            output.objectEnd();
        }

        public ProductionAssignment(CEncodedObjectInputBufferI bin) {
            bin.nextTag(TAG);
            Dictionary<String, String> attr = bin.getAttributes();
            puid_ = EncodeUtil.parseUInt(attr[PUID]);
            // getType returns null for a name it does not know, which leaves mission_ null after
            // loading.
            mission_ = SAIMTypes.getType(attr[MISSION]);
            bin.endTag(TAG);
        }
    }
}
