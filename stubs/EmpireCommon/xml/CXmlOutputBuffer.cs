// Stand-in for the game's SDK: writes a save as XML.
using System.IO;
using System.Text;
using System.Xml;

namespace com.zennedex.empire.common.util.xml {
   /// <summary>Names that XML does not allow (such as ones starting with a digit) are escaped with
   /// XmlConvert.EncodeLocalName; CXmlInputBuffer reads them back.</summary>
   public class CXmlOutputBuffer : CEncodedObjectOutputBufferI {
      private readonly StringBuilder text_ = new StringBuilder();
      private readonly XmlWriter writer_;

      public CXmlOutputBuffer() {
         XmlWriterSettings s = new XmlWriterSettings();
         s.Indent = true;
         s.OmitXmlDeclaration = true;
         writer_ = XmlWriter.Create(text_, s);
      }

      public void openObject(string tag) {
         writer_.WriteStartElement(XmlConvert.EncodeLocalName(tag));
      }

      public void addAttr(string name, string value) {
         writer_.WriteAttributeString(XmlConvert.EncodeLocalName(name), value);
      }

      public void addTextObject(string tag, string text) {
         writer_.WriteElementString(XmlConvert.EncodeLocalName(tag), text);
      }

      public void objectEnd() {
         writer_.WriteEndElement();
      }

      public override string ToString() {
         writer_.Flush();
         return text_.ToString();
      }

      public void save(string path) {
         File.WriteAllText(path, ToString());
      }
   }
}
