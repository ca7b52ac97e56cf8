/*
 * Pairs a destroyer gid with the gid of the transport it escorts, where a toEscort_ of 0 means
 * none. Both are written as attributes of a "DI" object, which the second constructor reads back
 * in the same layout.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.common.util.xml;

/**
 * Destroyer Info, stores transport/destroyers relation.
 */
namespace com.zennedex.empire.ai.expand.navy {
public class DestroyerInfo {
    public const string TAG = "DI";
    private const string DDID_ATTR = "DDID";
    private const string TOESCORT_ATTR = "TOES";

    public readonly uint dd_;
    /// <summary>
    /// Navy.update sets this field and clears it once it sees that the escorted unit no longer
    /// exists.
    /// </summary>
    public uint toEscort_ = 0;
    public DestroyerInfo(uint dd) {
        dd_ = dd;
    }
    public void encode(CEncodedObjectOutputBufferI output) {
        output.openObject(TAG);
        output.addAttr(DDID_ATTR, Convert.ToString(dd_));
        output.addAttr(TOESCORT_ATTR, Convert.ToString(toEscort_));
        output.objectEnd();
    }
    public DestroyerInfo(CEncodedObjectInputBufferI bin) {
        bin.nextTag(TAG);
        Dictionary<string,string> attrs = bin.getAttributes();
        dd_ = EncodeUtil.parseUInt(attrs[DDID_ATTR]);
        toEscort_ = EncodeUtil.parseUInt(attrs[TOESCORT_ATTR]);
        bin.endTag(TAG);
    }
}
}
