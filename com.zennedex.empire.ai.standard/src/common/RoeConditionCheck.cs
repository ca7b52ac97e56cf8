/*
 * Pairs an integer result with an optional condition set. check passes when there is no condition,
 * or when the set evaluates true for the given unit, sighting and player. The pair saves as an RCC
 * element that holds the result attribute and a nested condition set.
 */
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.common.util.xml;
using System;
using System.Collections.Generic;

namespace com.zennedex.empire.ai.standard.common {
    public class RoeConditionCheck {
        public readonly int result;
        public readonly RoeConditionSet condition;
        public const string TAGS = "RCCS";
        private const string TAG = "RCC";
        private const string RESULT = "R";
        public RoeConditionCheck(RoeConditionSet c, int res) {
            condition = c;
            result = res;
        }
        /// <summary>
        /// Returns true for a null condition without evaluating anything.
        /// </summary>
        public bool check(SAIUnit us, SAISighting them, StandardAIPlayer player) {
            if (condition == null)
                return true;
            return condition.eval(us, them, player);
        }

        public void encode(CEncodedObjectOutputBufferI output) {
            output.openObject(TAG);
            output.addAttr(RESULT, Convert.ToString(result));
            // A check with no condition is saved with an empty set, which also always passes.
            (condition ?? new RoeConditionSet(true)).encode(output);
            output.objectEnd();
        }

        public RoeConditionCheck(CEncodedObjectInputBufferI bin) {
            bin.nextTag(TAG);
            Dictionary<String, String> attr = bin.getAttributes();
            result = EncodeUtil.parseInt(attr[RESULT]);
            // Always builds a condition set, so a loaded check never has a null condition, even
            // when the saved check had none.
            condition = new RoeConditionSet(bin);
            bin.endTag(TAG);
        }
    }
}
