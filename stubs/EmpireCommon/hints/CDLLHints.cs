// Stand-in for the game's SDK: a plug-in's description and its settings ("hints").
using System.Collections.Generic;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.common.game.hints {
   public class CDLLInfo {
      public readonly string name_;
      public readonly string title_;
      public readonly string description_;
      public readonly string version_;

      public CDLLInfo(string name, string title, string description, string version) {
         name_ = name;
         title_ = title;
         description_ = description;
         version_ = version;
      }
   }

   /// <summary>One setting: key, title, description, default and value.</summary>
   public class CDLLHintInfo {
      public readonly string key_;
      public readonly string title_;
      public readonly string description_;
      public readonly string default_;
      protected string value_;

      public CDLLHintInfo(string key, string title, string description, string defaultValue) {
         key_ = key;
         title_ = title;
         description_ = description;
         default_ = defaultValue;
         value_ = defaultValue;
      }

      public string getValue() {
         return value_;
      }

      public void setValue(string value) {
         value_ = value;
      }

      public CDLLHintInfo copy() {
         return (CDLLHintInfo)MemberwiseClone();
      }
   }

   /// <summary>A setting whose value names a file.</summary>
   public class CDLLFileValueHintInfo : CDLLHintInfo {
      public CDLLFileValueHintInfo(string key, string title, string description, string defaultValue)
         : base(key, title, description, defaultValue) {
      }
   }

   public class CDLLHints {
      public const string TAG = "HINTS";
      private const string HINT_TAG = "HINT";
      private const string FILE_HINT_TAG = "FHINT";

      public readonly CDLLInfo info_;
      public readonly Dictionary<string, CDLLHintInfo> hints_ = new Dictionary<string, CDLLHintInfo>();

      public CDLLHints(CDLLInfo info) {
         info_ = info;
      }

      public void addInfo(CDLLHintInfo info) {
         hints_[info.key_] = info;
      }

      /// <summary>The value of a setting, null when there is no such setting.</summary>
      public string getValue(string key) {
         return hints_.ContainsKey(key) ? hints_[key].getValue() : null;
      }

      public CDLLHints copy() {
         CDLLHints c = new CDLLHints(info_);
         foreach (CDLLHintInfo h in hints_.Values) c.addInfo(h.copy());
         return c;
      }

      public void encode(CEncodedObjectOutputBufferI output) {
         output.openObject(TAG);
         output.addAttr("N", info_.name_);
         output.addAttr("T", info_.title_);
         output.addAttr("D", info_.description_);
         output.addAttr("V", info_.version_);
         foreach (CDLLHintInfo h in hints_.Values) {
            output.openObject(h is CDLLFileValueHintInfo ? FILE_HINT_TAG : HINT_TAG);
            output.addAttr("K", h.key_);
            output.addAttr("T", h.title_);
            output.addAttr("D", h.description_);
            output.addAttr("DV", h.default_);
            output.addAttr("V", h.getValue());
            output.objectEnd();
         }
         output.objectEnd();
      }

      public CDLLHints(CEncodedObjectInputBufferI bin) {
         bin.nextTag(TAG);
         Dictionary<string, string> a = bin.getAttributes();
         info_ = new CDLLInfo(a["N"], a["T"], a["D"], a["V"]);
         if (bin.hasChildren()) {
            bin.firstChild();
            while (!bin.reachedEndTag(TAG)) {
               bool file = bin.thisTag() == FILE_HINT_TAG;
               Dictionary<string, string> h = bin.getAttributes();
               CDLLHintInfo info = file ? new CDLLFileValueHintInfo(h["K"], h["T"], h["D"], h["DV"])
                                        : new CDLLHintInfo(h["K"], h["T"], h["D"], h["DV"]);
               info.setValue(h["V"]);
               addInfo(info);
               bin.endTag(file ? FILE_HINT_TAG : HINT_TAG);
            }
         }
         bin.endTag(TAG);
      }
   }
}
