// Stand-in for the game's SDK: the save streams. A save is XML: one element an object, attributes its
// values, text elements its text objects.
using System.Collections.Generic;

namespace com.zennedex.empire.common.util.xml {
   public interface CEncodedObjectOutputBufferI {
      void openObject(string tag);
      void addAttr(string name, string value);
      void addTextObject(string tag, string text);
      void objectEnd();
   }

   /// <summary>
   /// A cursor over the start and end tokens of a save.
   /// </summary>
   public interface CEncodedObjectInputBufferI {
      /// <summary>Moves forward to the next start of tag, staying put when already on it.</summary>
      void nextTag(string tag);
      /// <summary>Moves past the end of the tag the cursor is on or in.</summary>
      void endTag(string tag);
      bool hasChildren();
      /// <summary>Steps to the token after the current start.</summary>
      void firstChild();
      bool reachedEndTag(string tag);
      /// <summary>The current start's name, null on an end.</summary>
      string thisTag();
      Dictionary<string, string> getAttributes();
      /// <summary>Reads a text object and moves past it.</summary>
      string getObjectText(string tag);
   }
}
