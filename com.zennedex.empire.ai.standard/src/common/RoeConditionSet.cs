/*
 * Combines a list of rule-of-engagement conditions with AND or OR and evaluates them for one of
 * our units against one sighted target. eval turns each condition into true or false through a
 * switch on its check type. The checks use map distance, our unit's host, carried units, damage
 * and range, and the target's level, owner, type or production efficiency, with CheckLevel and
 * Check doing the comparisons. The set is saved as an RCS element with an A attribute for the mode
 * and an ROECS container of conditions, which is read back in the same order.
 */
using com.zennedex.empire.common.util.xml;
using System.Collections.Generic;
using com.zennedex.empire.ai.standard.unit;

namespace com.zennedex.empire.ai.standard.common
{
    public class RoeConditionSet
    {
        public readonly bool use_and;
        public readonly List<ROE_Condition> conditions = new List<ROE_Condition>();
        private const string TAG = "RCS";
        private const string USE_AND = "A";
        public RoeConditionSet(bool useAnd)
        {
            use_and = useAnd;
        }

        public void encode(CEncodedObjectOutputBufferI output)
        {
            output.openObject(TAG);
            output.addAttr(USE_AND, EncodeUtil.makeBoolString(use_and));
            output.openObject("ROECS");
            foreach (ROE_Condition rc in conditions)
                rc.encode(output);
            output.objectEnd();
            output.objectEnd();
        }

        public RoeConditionSet(CEncodedObjectInputBufferI bin)
        {
            bin.nextTag(TAG);
            Dictionary<string, string> attributes = bin.getAttributes();
            use_and = EncodeUtil.fromBoolString(attributes[USE_AND]);
            bin.nextTag("ROECS");
            if (bin.hasChildren())
            {
                bin.firstChild();
                while (!bin.reachedEndTag("ROECS"))
                {
                    conditions.Add(new ROE_Condition(bin));
                }
            }
            bin.endTag("ROECS");
            bin.endTag(TAG);
        }

        public void AddCondition(ROE_Condition rc)
        {
            conditions.Add(rc);
        }

        public bool eval(SAIUnit us, SAISighting them, StandardAIPlayer player)
        {
            // ret is the answer when the loop runs to the end: in AND mode that means every
            // condition passed (true), and in OR mode that none did (false).
            bool ret = use_and;
            // An empty set passes in both modes, where an empty OR would otherwise fall through to
            // false.
            if (conditions.Count == 0)
                return true;
            for (int i = 0; i < conditions.Count; i++)
            {
                ROE_Condition ce = conditions[i];
                // e starts false, so an unknown check type, or a PEFF target that is neither a
                // city nor a producer, counts as a failed condition.
                bool e = false;
                switch (ce.check_type)
                {
                    case ROE_Condition.CT_HOSTED:
                        // This tests our own unit, not the target: TRUE passes when host_ is
                        // non-zero and FALSE when it is zero. The operator is ignored, and any
                        // other value fails.
                        if (ce.value == ROE_Condition.TRUE && us.unit_.host_ != 0)
                            e = true;
                        else if (ce.value == ROE_Condition.FALSE && us.unit_.host_ == 0)
                            e = true;
                        else
                            e = false;
                        break;
                    case ROE_Condition.CT_UNITS:
                        // This follows the same pattern as CT_HOSTED, applied to how many entries
                        // our unit's cunits_ holds.
                        if (ce.value == ROE_Condition.TRUE && us.unit_.cunits_.Count > 0)
                            e = true;
                        else if (ce.value == ROE_Condition.FALSE && us.unit_.cunits_.Count == 0)
                            e = true;
                        else
                            e = false;
                        break;
                    case ROE_Condition.CT_PEFF:
                        // The cast below needs the target to be a city or a producer; any other
                        // target fails this condition.
                        if (!them.spot_.entry_.isCity() && !them.spot_.entry_.isProducer())
                            break;
                        com.zennedex.empire.common.game.unit.CProducerUnit cpu = (com.zennedex.empire.common.game.unit.CProducerUnit)them.spot_;
                        e = Check(cpu.efficiency_, EncodeUtil.parseInt(ce.value), ce.operator_type);
                        break;
                    case ROE_Condition.CT_LEVEL:
                        e = CheckLevel(ce.value, them.spot_.level_, them.spot_.stackLayer_, ce.operator_type);
                        break;
                    case ROE_Condition.CT_DMG:
                        // Compares our unit's dmg_ with the number in value; for example, dmg_ 5
                        // with value "3" and OT_GE gives 5 >= 3, which is true.
                        e = Check(us.unit_.dmg_, EncodeUtil.parseInt(ce.value), ce.operator_type);
                        break;
                    case ROE_Condition.CT_RANGE:
                        bool found_it = true;
                        int range_B = 0;
                        // range_A is the map distance from us to the target, and range_B comes
                        // from the named range type, so CTR_FRANGE tests that distance against our
                        // unit's rfRange(). Any other value fails.
                        int range_A = player.mapUtil_.getLocRange(us.unit_.getLoc(), them.spot_.getLoc());
                        switch (ce.value)
                        {
                            case ROE_Condition.CTR_FRANGE:
                                range_B = us.unit_.entry_.rfRange();
                                break;
                            default:
                                found_it = false;
                                break;
                        }
                        if (found_it)
                            e = Check(range_A, range_B, ce.operator_type);
                        else
                            e = false;
                        break;
                    case ROE_Condition.CT_DIST:
                        e = Check(player.mapUtil_.getLocRange(us.unit_.getLoc(), them.spot_.getLoc()), EncodeUtil.parseInt(ce.value), ce.operator_type);
                        break;
                    case ROE_Condition.CT_TYPE:
                        // Unit types are matched as whole strings, so ordering operators such as
                        // OT_LT always fail here.
                        if (ce.operator_type == ROE_Condition.OT_EQ)
                            e = ce.value == them.spot_.utype_;
                        else if (ce.operator_type == ROE_Condition.OT_NE)
                            e = ce.value != them.spot_.utype_;
                        else
                            e = false;
                        break;
                    case ROE_Condition.CT_PLAYER:
                        if (ce.operator_type != ROE_Condition.OT_EQ && ce.operator_type != ROE_Condition.OT_NE)
                            e = false;
                        else
                        {
                            switch (ce.value)
                            {
                                case ROE_Condition.NEUTRAL_PLAYER_ID:
                                    // An owner_ of -1 marks a neutral target; the two branches
                                    // below test for -1 first, so players_ is never indexed with
                                    // it.
                                    e = them.spot_.owner_ == -1;
                                    break;
                                case ROE_Condition.PLY_COMPUTER:
                                    e = them.spot_.owner_ != -1 ? !player.players_[them.spot_.owner_].isEvilHuman() : false;
                                    break;
                                case ROE_Condition.PLY_HUMAN_LOCAL:
                                    e = them.spot_.owner_ != -1 ? player.players_[them.spot_.owner_].isEvilHuman() : false;
                                    break;
                            }
                            // The inversion also applies when value matched none of the cases, so
                            // an unrecognised player value with OT_NE passes.
                            if (ce.operator_type == ROE_Condition.OT_NE)
                                e = !e;
                        }
                        break;
                }
                // AND mode returns on the first failure and OR mode on the first success;
                // conditions after that point are not evaluated.
                if (use_and) {
                    if (!e)
                        return false;
                    continue;
                }
                if (e)
                    return true;
            }
            return ret;
        }

        /// <summary>
        /// Maps the target's level code to ROE level names: O matches orbital or orbital re-entry,
        /// U matches sub, and L matches ground on stack layer 0 or overflight on layer 1; any other
        /// code matches nothing. For example, level L on layer 1 against LEVEL_GROUND gives false
        /// with OT_EQ and true with OT_NE.
        /// </summary>
        private bool CheckLevel(string roelvl, string ulvl, uint layer, int OT)
        {
            bool e = false;
            switch (ulvl)
            {
                case "O":
                    e = roelvl == ROE_Condition.LEVEL_ORBITAL || roelvl == ROE_Condition.LEVEL_ORBITAL_REENTRY;
                    break;
                case "U":
                    e = roelvl == ROE_Condition.LEVEL_SUB;
                    break;
                case "L":
                    e = (roelvl == ROE_Condition.LEVEL_GROUND && layer == 0) || (roelvl == ROE_Condition.LEVEL_OVERFLIGHT && layer == 1);
                    break;
            }
            if (OT == ROE_Condition.OT_EQ)
                return e;
            else if (OT == ROE_Condition.OT_NE)
                return !e;
            else
                return false;
        }

        /// <summary>
        /// A is the measured value and B the threshold, so OT_LE reads A &lt;= B; an unknown
        /// operator code fails.
        /// </summary>
        private bool Check(int A, int B, int OT)
        {
            bool ret;
            switch (OT)
            {
                case ROE_Condition.OT_EQ:
                    ret = A == B;
                    break;
                case ROE_Condition.OT_NE:
                    ret = A != B;
                    break;
                case ROE_Condition.OT_LE:
                    ret = A <= B;
                    break;
                case ROE_Condition.OT_LT:
                    ret = A < B;
                    break;
                case ROE_Condition.OT_GE:
                    ret = A >= B;
                    break;
                case ROE_Condition.OT_GT:
                    ret = A > B;
                    break;
                default:
                    ret = false;
                    break;
            }
            return ret;
        }
    }
}
