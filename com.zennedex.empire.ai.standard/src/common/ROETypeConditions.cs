/*
 * Holds the rules of engagement for one kind of target: a default action, priority overrides keyed
 * by unit type and an ordered list of condition checks. GetResult starts from a copy of the
 * default, applies the priority for the sighted unit's type if one is listed, and then takes the
 * action of the first check that passes. encode and the reading constructor write and read the
 * same nested layout, so the two must stay in the same order.
 */
using com.zennedex.empire.common.util.xml;
using System.Collections.Generic;
using com.zennedex.empire.ai.standard.unit;

namespace com.zennedex.empire.ai.standard.common
{
    public class ROETypeConditions
    {
        public readonly ROEAction def_result = new ROEAction();
        public readonly Dictionary<string, int> priorities = new Dictionary<string, int>();
        public readonly List<RoeConditionCheck> conditions = new List<RoeConditionCheck>();

        public ROETypeConditions()
        {
        }

        public ROEAction GetResult(SAIUnit us, SAISighting them, StandardAIPlayer player)
        {
            ROEAction ra = def_result.copy();
            // A unit type without an entry keeps the priority of the default action.
            if (priorities.ContainsKey(them.spot_.utype_))
                ra.priority = priorities[them.spot_.utype_];
            for (int i = 0; i < conditions.Count; i++)
            {
                RoeConditionCheck rcc = conditions[i];
                // Checks run in list order and the loop stops at the first pass, so earlier
                // entries take precedence; if none pass, the default action stands.
                if (rcc.check(us, them, player))
                {
                    ra.action = rcc.result;
                    break;
                }
            }
            return ra;
        }

        private const string TAG = "RTC";
        public void encode(CEncodedObjectOutputBufferI output)
        {
            output.openObject(TAG);
            def_result.encode(output);
            EncodeUtil.encodeDSI(PRIORITIES, priorities, output);
            output.openObject("RCCS");
            foreach (RoeConditionCheck rcc in conditions)
                rcc.encode(output);
            output.objectEnd();
            output.objectEnd();
        }

        private const string PRIORITIES = "P";
        public ROETypeConditions(StandardAIPlayer p, CEncodedObjectInputBufferI bin)
        {
            bin.nextTag(TAG);
            def_result = new ROEAction(p, bin);
            EncodeUtil.decodeDSI(PRIORITIES, priorities, bin);
            bin.nextTag("RCCS");
            // An empty RCCS element has no children, so firstChild is skipped and the list stays
            // empty.
            if (bin.hasChildren()) {
                bin.firstChild();
                while (!bin.reachedEndTag("RCCS")) {
                    conditions.Add(new RoeConditionCheck(bin));
                }
            }
            bin.endTag("RCCS");
            bin.endTag(TAG);
        }
    }
}
