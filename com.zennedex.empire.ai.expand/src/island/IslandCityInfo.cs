/*
 * Records one city by gid and location together with a stage flag, and writes and reads it as an
 * "ICI" object whose gid and flag are attributes and whose location is an "L" text child. The
 * reading constructor must consume the same layout that encode writes.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.ai.expand.island {
public class IslandCityInfo {
    public readonly uint gid_;
    public readonly CLoc loc_;
    public bool stage_ = false;
    public const string TAG = "ICI";
    private const string GID_ATTR = "G";
    private const string STAGE_ATTR = "S";
    private const string LOC_TAG = "L";
    public IslandCityInfo(uint gid,CLoc loc) {
        gid_ = gid;
        loc_ = loc.copy();
    }
    public void encode(CEncodedObjectOutputBufferI output) {
        output.openObject(TAG);
        output.addAttr(GID_ATTR, Convert.ToString(gid_));
        output.addAttr(STAGE_ATTR, EncodeUtil.makeBoolString(stage_));
        output.addTextObject(LOC_TAG, loc_.getKey());
        output.objectEnd();
    }
    public IslandCityInfo(CEncodedObjectInputBufferI bin) {
        bin.nextTag(TAG);
        Dictionary<string,string> attrs = bin.getAttributes();
        // Indexing attrs throws KeyNotFoundException when an attribute is missing from the input.
        gid_ = EncodeUtil.parseUInt(attrs[GID_ATTR]);
        stage_ = EncodeUtil.fromBoolString(attrs[STAGE_ATTR]);
        loc_ = CLoc.fromKey(bin.getObjectText(LOC_TAG));
        bin.endTag(TAG);
    }
}
}
