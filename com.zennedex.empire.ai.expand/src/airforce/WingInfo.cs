/*
 * Holds one wing unit id and writes or reads it as a WI element with a WID attribute, nested
 * inside a WingGroup's WG element.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.ai.expand.airforce {
  public class WingInfo {
    public readonly uint wid_;

    public const string TAG = "WI";
    private const string WID_ATTR = "WID";

    public WingInfo(uint wid) {
      wid_ = wid;
    }

    public void encode(CEncodedObjectOutputBufferI output) {
      output.openObject(TAG);
      output.addAttr(WID_ATTR, Convert.ToString(wid_));
      output.objectEnd();
    }

    public WingInfo(CEncodedObjectInputBufferI bin) {
      bin.nextTag(TAG);
      Dictionary<string, string> atts = bin.getAttributes();
      // Throws if the WID attribute is absent.
      wid_ = EncodeUtil.parseUInt(atts[WID_ATTR]);
      bin.endTag(TAG);
    }
  }
}
