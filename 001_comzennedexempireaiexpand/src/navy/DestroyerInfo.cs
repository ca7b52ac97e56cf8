using System;
using System.Collections.Generic;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.ai.expand.navy {
   /// <summary>
   /// Saved record of one destroyer, by id.
   /// </summary>
   public class DestroyerInfo {
      public const string TAG = "DDI";

      private const string DD_ATTR = "DD";
      public readonly uint dd_;
      /// <summary>
      /// toEscort_ is not written by encode, so it is 0 again after a reload.
      /// </summary>
      public uint toEscort_ = 0;

      public DestroyerInfo(uint dd) {
         dd_ = dd;
      }

      public void encode(CEncodedObjectOutputBufferI output) {
         output.openObject(TAG);
         output.addAttr(DD_ATTR,Convert.ToString(dd_));
         output.objectEnd();
      }

      public DestroyerInfo(CEncodedObjectInputBufferI bin) {
         // Expects the DDI tag next in the stream.
         bin.nextTag(TAG);
         Dictionary<string, string> caMap = bin.getAttributes();
         dd_ = EncodeUtil.parseUInt(caMap[DD_ATTR]);
         bin.endTag(TAG);
      }
   }
}
