/*
 * Tracks one transport gid with its destination city gid and its escorting destroyer gid, each 0
 * when unset. All three are written as attributes of a "TI" object that the second constructor
 * reads back.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.ai.expand.navy {
public class TransportInfo {
    public const string TAG = "TI";
    private const string TRID_ATTR = "TRID";
    private const string TCID_ATTR = "TCID";
    private const string ESC_ATTR = "ESC";

    public readonly uint tr_;
    /// <summary>
    /// Holds either a staging city or an attack target. Navy.update resets it to 0 on arrival, when
    /// the city lookup fails, or once the city is taken or the transport is empty.
    /// </summary>
    public uint tcid_ = 0;
    public uint escort_ = 0;
    public TransportInfo(uint tr) {
        tr_ = tr;
    }
    public void encode(CEncodedObjectOutputBufferI output) {
        output.openObject(TAG);
        output.addAttr(TRID_ATTR, Convert.ToString(tr_));
        output.addAttr(TCID_ATTR, Convert.ToString(tcid_));
        output.addAttr(ESC_ATTR, Convert.ToString(escort_));
        output.objectEnd();
    }
    public TransportInfo(CEncodedObjectInputBufferI bin) {
        bin.nextTag(TAG);
        Dictionary<string,string> attrs = bin.getAttributes();
        tr_ = EncodeUtil.parseUInt(attrs[TRID_ATTR]);
        tcid_ = EncodeUtil.parseUInt(attrs[TCID_ATTR]);
        escort_ = EncodeUtil.parseUInt(attrs[ESC_ATTR]);
        bin.endTag(TAG);
    }
}
}
