// Stand-in for the game's SDK: reads a save written by CXmlOutputBuffer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace com.zennedex.empire.common.util.xml {
   public class CXmlInputBuffer : CEncodedObjectInputBufferI {
      private class Token {
         public XElement element_;
         public string name_;
         public bool start_;
         public int match_;
      }

      private readonly List<Token> tokens_ = new List<Token>();
      private int cursor_ = 0;

      public CXmlInputBuffer(string xml) {
         add(XElement.Parse(xml));
      }

      private void add(XElement e) {
         string name = XmlConvert.DecodeName(e.Name.LocalName);
         Token start = new Token { element_ = e, name_ = name, start_ = true };
         int at = tokens_.Count;
         tokens_.Add(start);
         foreach (XElement c in e.Elements()) add(c);
         start.match_ = tokens_.Count;
         tokens_.Add(new Token { element_ = e, name_ = name, start_ = false, match_ = at });
      }

      private Token current() {
         if (cursor_ >= tokens_.Count) throw new InvalidOperationException("read past the end of the save");
         return tokens_[cursor_];
      }

      public void nextTag(string tag) {
         while (!(current().start_ && current().name_ == tag)) cursor_++;
      }

      public void endTag(string tag) {
         Token t = current();
         if (t.start_ && t.name_ == tag) {
            cursor_ = t.match_ + 1;
            return;
         }
         int i = cursor_;
         while (tokens_[i].start_ || tokens_[i].name_ != tag || tokens_[i].match_ > cursor_) i++;
         cursor_ = i + 1;
      }

      public bool hasChildren() {
         return current().element_.HasElements;
      }

      public void firstChild() {
         cursor_++;
      }

      public bool reachedEndTag(string tag) {
         Token t = current();
         return !t.start_ && t.name_ == tag;
      }

      public string thisTag() {
         Token t = current();
         return t.start_ ? t.name_ : null;
      }

      public Dictionary<string, string> getAttributes() {
         return current().element_.Attributes().ToDictionary(a => XmlConvert.DecodeName(a.Name.LocalName), a => a.Value);
      }

      public string getObjectText(string tag) {
         nextTag(tag);
         string text = current().element_.Value;
         cursor_ = current().match_ + 1;
         return text;
      }
   }
}
