// Stand-in for the game's SDK: helpers for the save streams.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace com.zennedex.empire.common.util.xml {
   public static class EncodeUtil {
      private const string ITEM_TAG = "I";
      private const string KEY_ATTR = "K";
      private const string VALUE_ATTR = "V";

      public static int parseInt(string s) {
         return int.Parse(s.Trim(), CultureInfo.InvariantCulture);
      }

      public static uint parseUInt(string s) {
         return uint.Parse(s.Trim(), CultureInfo.InvariantCulture);
      }

      public static string makeBoolString(bool b) {
         return b ? "TRUE" : "FALSE";
      }

      public static bool fromBoolString(string s) {
         return string.Equals(s, "TRUE", StringComparison.OrdinalIgnoreCase);
      }

      public static void encodeStringList(string tag, List<string> list, CEncodedObjectOutputBufferI output) {
         output.openObject(tag);
         foreach (string s in list) output.addTextObject(ITEM_TAG, s);
         output.objectEnd();
      }

      public static void decodeStringList(string tag, List<string> list, CEncodedObjectInputBufferI bin) {
         bin.nextTag(tag);
         if (bin.hasChildren()) {
            bin.firstChild();
            while (!bin.reachedEndTag(tag)) list.Add(bin.getObjectText(ITEM_TAG));
         }
         bin.endTag(tag);
      }

      public static void encodeDSI(string tag, Dictionary<string, int> map, CEncodedObjectOutputBufferI output) {
         output.openObject(tag);
         foreach (KeyValuePair<string, int> e in map) {
            output.openObject(ITEM_TAG);
            output.addAttr(KEY_ATTR, e.Key);
            output.addAttr(VALUE_ATTR, Convert.ToString(e.Value, CultureInfo.InvariantCulture));
            output.objectEnd();
         }
         output.objectEnd();
      }

      public static void decodeDSI(string tag, Dictionary<string, int> map, CEncodedObjectInputBufferI bin) {
         bin.nextTag(tag);
         if (bin.hasChildren()) {
            bin.firstChild();
            while (!bin.reachedEndTag(tag)) {
               bin.nextTag(ITEM_TAG);
               Dictionary<string, string> a = bin.getAttributes();
               map[a[KEY_ATTR]] = parseInt(a[VALUE_ATTR]);
               bin.endTag(ITEM_TAG);
            }
         }
         bin.endTag(tag);
      }
   }
}
