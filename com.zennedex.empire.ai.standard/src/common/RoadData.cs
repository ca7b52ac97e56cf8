/*
 * Stores a path of map locations between two end locations A and B. It saves them as one RWK
 * element: A and B as location keys, then the path as a list of keys. The reading constructor
 * reads them back in that order and rebuilds each CLoc with fromKey.
 */
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.util.xml;
using System;
using System.Collections.Generic;

namespace com.zennedex.empire.ai.standard.common {
    public class RoadData {
        public readonly CLoc A;
        public readonly CLoc B;
        public readonly List<CLoc> the_path;
        public const string TAGS = "RWKS";
        private const string TAG = "RWK";
        private const string LOC_A = "LA";
        private const string LOC_B = "LB";
        private const string THE_PATH = "TP";
        public RoadData(CLoc a, CLoc b, List<CLoc> thePath) {
            A = a;
            B = b;
            // Makes a new List, so later changes to the caller's list do not change the_path. The
            // CLoc objects inside are shared, not copied.
            the_path = new List<CLoc>(thePath);
        }
        public void encode(CEncodedObjectOutputBufferI output) {
            output.openObject(TAG);
            output.addTextObject(LOC_A, A.getKey());
            output.addTextObject(LOC_B, B.getKey());
            List<String> path = new List<string>();
            foreach (CLoc loc in the_path)
                path.Add(loc.getKey());
            EncodeUtil.encodeStringList(THE_PATH, path, output);
            output.objectEnd();
        }

        public RoadData(CEncodedObjectInputBufferI bin) {
            bin.nextTag(TAG);
            A = CLoc.fromKey(bin.getObjectText(LOC_A));
            B = CLoc.fromKey(bin.getObjectText(LOC_B));
            List<string> path = new List<string>();
            EncodeUtil.decodeStringList(THE_PATH, path, bin);
            the_path = new List<CLoc>();
            // The path keeps the order in which it was saved.
            foreach (String s in path)
                the_path.Add(CLoc.fromKey(s));
            bin.endTag(TAG);
        }
    }
}
