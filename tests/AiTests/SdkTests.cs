using System.Collections.Generic;
using System.IO;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.util.xml;
using Xunit;

namespace AiTests {
   /// <summary>The SDK stand-in's rules that the plug-ins' jobs rest on.</summary>
   public class SdkTests {
      [Fact]
      public void NestedStructureRoundTripsThroughTheXmlBuffers() {
         CXmlOutputBuffer output = new CXmlOutputBuffer();
         output.openObject("TOP");
         output.addAttr("A", "1");
         output.addTextObject("TXT", "some text");
         EncodeUtil.encodeStringList("SL", new List<string> { "x", "", "y z" }, output);
         EncodeUtil.encodeDSI("DSI", new Dictionary<string, int> { { "IN", 3 }, { "TR", -2 } }, output);
         output.openObject("GROUP");
         output.openObject("ITEM");
         output.addAttr("K", "first");
         output.openObject("DEEP");
         output.objectEnd();
         output.objectEnd();
         output.openObject("ITEM");
         output.addAttr("K", "second");
         output.objectEnd();
         output.objectEnd();
         output.openObject("EMPTY");
         output.objectEnd();
         output.addTextObject("LAST", "end");
         output.objectEnd();

         CXmlInputBuffer bin = new CXmlInputBuffer(output.ToString());
         bin.nextTag("TOP");
         Assert.Equal("1", bin.getAttributes()["A"]);
         Assert.Equal("some text", bin.getObjectText("TXT"));
         List<string> list = new List<string>();
         EncodeUtil.decodeStringList("SL", list, bin);
         Assert.Equal(new List<string> { "x", "", "y z" }, list);
         Dictionary<string, int> dsi = new Dictionary<string, int>();
         EncodeUtil.decodeDSI("DSI", dsi, bin);
         Assert.Equal(3, dsi["IN"]);
         Assert.Equal(-2, dsi["TR"]);

         bin.nextTag("GROUP");
         Assert.True(bin.hasChildren());
         bin.firstChild();
         List<string> keys = new List<string>();
         while (!bin.reachedEndTag("GROUP")) {
            Assert.Equal("ITEM", bin.thisTag());
            keys.Add(bin.getAttributes()["K"]);
            // endTag skips whatever the item holds.
            bin.endTag("ITEM");
         }
         bin.endTag("GROUP");
         Assert.Equal(new List<string> { "first", "second" }, keys);

         bin.nextTag("EMPTY");
         Assert.False(bin.hasChildren());
         bin.endTag("EMPTY");
         Assert.Equal("LAST", bin.thisTag());
         Assert.Equal("end", bin.getObjectText("LAST"));
         Assert.True(bin.reachedEndTag("TOP"));
         Assert.Null(bin.thisTag());
      }

      [Fact]
      public void MapEdgesStopOrWrap() {
         CMapUtil flat = new CMapUtil(10, 8, false, false);
         CMapUtil round = new CMapUtil(10, 8, true, false);
         CLoc corner = new CLoc(0, 0);

         Assert.Null(flat.getLocationFromDir(corner, 6, 1));
         Assert.True(new CLoc(9, 0).areEqual(round.getLocationFromDir(corner, 6, 1)));
         Assert.Null(round.getLocationFromDir(corner, 0, 1));
         Assert.True(new CLoc(1, 1).areEqual(flat.getLocationFromDir(0, 0, 3, 1)));
         Assert.True(new CLoc(2, 0).areEqual(flat.getLocationFromDir(corner, 2, 2)));
         Assert.Null(flat.getLocationFromAdjustment(corner, 0, 8));

         Assert.Equal(9, flat.getLocRange(corner, new CLoc(9, 3)));
         Assert.Equal(3, round.getLocRange(corner, new CLoc(9, 3)));
         Assert.Equal(1, round.getLocRange(corner, new CLoc(9, 0)));
      }

      [Fact]
      public void HintsCopyAndSurviveASave() {
         CDLLHints hints = new CDLLHints(new CDLLInfo("N", "Title", "Desc", "1.0"));
         hints.addInfo(AIPlayerData.getGeneralNameHint());
         hints.addInfo(AIPlayerData.getGeneralFileNameHint());
         hints.hints_[AIPlayerData.GENERAL_NAME].setValue("Nelson");

         CDLLHints copy = hints.copy();
         hints.hints_[AIPlayerData.GENERAL_NAME].setValue("Changed");
         Assert.Equal("Nelson", copy.getValue(AIPlayerData.GENERAL_NAME));
         Assert.Null(copy.getValue("NO_SUCH_KEY"));

         CXmlOutputBuffer output = new CXmlOutputBuffer();
         copy.encode(output);
         CDLLHints back = new CDLLHints(new CXmlInputBuffer(output.ToString()));
         Assert.Equal("Nelson", back.getValue(AIPlayerData.GENERAL_NAME));
         Assert.Equal("NULL", back.getValue(AIPlayerData.GENERAL_FILE_NAME));
         Assert.IsType<CDLLFileValueHintInfo>(back.hints_[AIPlayerData.GENERAL_FILE_NAME]);
         Assert.Equal("Title", back.info_.title_);
      }

      [Fact]
      public void RandomNameComesFromTheFileOnly() {
         string file = Path.GetTempFileName();
         File.WriteAllLines(file, new[] { "", "Hornblower", "  " });
         Assert.Equal("Hornblower", AIPlayerData.getRandomNameFromFile(file));
         File.Delete(file);
         Assert.Null(AIPlayerData.getRandomNameFromFile(file));
         Assert.Null(AIPlayerData.getRandomNameFromFile("NULL"));
      }
   }
}
