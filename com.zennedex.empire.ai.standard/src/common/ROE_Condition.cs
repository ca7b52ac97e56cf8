/*
 * Describes one rule-of-engagement test in three parts: what to check, how to compare, and the
 * value to compare against. The long names are used in memory and by RoeConditionSet.eval. encode
 * swaps each known check type and value for a short code, and the reading constructor swaps it
 * back. Strings outside the tables pass through unchanged in both directions, so numeric
 * thresholds and unit type names are saved as written.
 */
using com.zennedex.empire.common.util.xml;
using System.Collections.Generic;

namespace com.zennedex.empire.ai.standard.common
{
    public class ROE_Condition
    {
        /// <summary>
        /// Check-type names are held in memory and switched on in RoeConditionSet.eval; each has a
        /// short save code below.
        /// </summary>
        public const string CT_LEVEL = "CT_LEVEL";
        public const string CT_DIST = "CT_DIST";
        public const string CT_PLAYER = "CT_PLAYER";
        public const string CT_TYPE = "CT_TYPE";
        public const string CT_RANGE = "CT_RANGE";
        public const string CT_HOSTED = "CT_HOSTED";
        public const string CT_UNITS = "CT_UNITS";
        public const string CT_PEFF = "CT_PEFF";
        /// <summary>
        /// The constant is named CT_DMG, but its string is CT_HITS, so code should compare against
        /// the constant; saves use the code DM.
        /// </summary>
        public const string CT_DMG = "CT_HITS";

        /// <summary>
        /// RoeConditionSet uses this as a value of a CT_RANGE condition to pick our unit's range.
        /// Because it sits in the check-type table and not the value table, it is saved in full
        /// when used as a value.
        /// </summary>
        public const string CTR_FRANGE = "CTR_FRANGE";

        // check types, save names in the save game
        public const string CT_LEVEL_ATTR = "L";
        public const string CT_DIST_ATTR = "D";
        public const string CT_PLAYER_ATTR = "P";
        public const string CT_TYPE_ATTR = "T";
        public const string CT_RANGE_ATTR = "R";
        public const string CT_HOSTED_ATTR = "H";
        public const string CT_UNITS_ATTR = "U";
        public const string CT_PEFF_ATTR = "PE";
        public const string CT_DMG_ATTR = "DM";

        // range check types, also save the name.
        public const string CTR_FRANGE_ATTR = "RF";

        /// <summary>
        /// Operators compare the measured value against the condition's value, so OT_LT with value
        /// 3 passes for 2 and fails for 3. Checks on strings accept only OT_EQ and OT_NE.
        /// </summary>
        public const int OT_EQ = 1;
        public const int OT_NE = 2;
        public const int OT_LE = 3;
        public const int OT_LT = 4;
        public const int OT_GE = 5;
        public const int OT_GT = 6;

        /// <summary>
        /// Values for the CT_HOSTED and CT_UNITS checks.
        /// </summary>
        public const string TRUE = "TRUE";
        public const string FALSE = "FALSE";

        /// <summary>
        /// Values for CT_PLAYER; eval treats owner -1 as neutral and splits the other owners by
        /// isEvilHuman.
        /// </summary>
        public const string NEUTRAL_PLAYER_ID = "NEUTRAL_PLAYER_ID";
        public const string PLY_COMPUTER = "PLY_COMPUTER";
        public const string PLY_HUMAN_LOCAL = "PLY_HUMAN_LOCAL";

        /// <summary>
        /// Values for CT_LEVEL, matched in RoeConditionSet.CheckLevel against the target's level
        /// code and stack layer.
        /// </summary>
        public const string LEVEL_SUB = "LEVEL_SUB";
        public const string LEVEL_GROUND = "LEVEL_GROUND";
        public const string LEVEL_OVERFLIGHT = "LEVEL_OVERFLIGHT";
        public const string LEVEL_ORBITAL = "LEVEL_ORBITAL";
        public const string LEVEL_ORBITAL_REENTRY = "LEVEL_ORBITAL_REENTRY";

        // boolean saves in save game
        public const string TRUE_ATTR = "T";
        /// <summary>
        /// Value codes reuse letters from the check-type codes (T, R, H). This works because each
        /// attribute is decoded through its own table, but a code must stay unique within its own
        /// table.
        /// </summary>
        public const string FALSE_ATTR = "F";

        // player settings in save game
        public const string NEUTRAL_PLAYER_ID_ATTR = "N";
        public const string PLY_COMPUTER_ATTR = "C";
        public const string PLY_HUMAN_LOCAL_ATTR = "H";

        // level settings in save game
        public const string LEVEL_SUB_ATTR = "S";
        public const string LEVEL_GROUND_ATTR = "G";
        public const string LEVEL_OVERFLIGHT_ATTR = "O";
        public const string LEVEL_ORBITAL_ATTR = "B";
        public const string LEVEL_ORBITAL_REENTRY_ATTR = "R";

        /// <summary>
        /// After either constructor these hold long names; a saved string that is not in a table is
        /// kept exactly as read.
        /// </summary>
        public readonly string check_type;
        public readonly int operator_type;
        public readonly string value;

        /// <summary>
        /// Matches the container element that RoeConditionSet writes its conditions into.
        /// </summary>
        public const string TAGS = "ROECS";
        private const string TAG = "ROEC";
        private const string OTYPE = "OT";
        private const string CHECK_TYPE = "CT";
        private const string VALUE = "V";

        public ROE_Condition(string checkType, int operatorType, string value)
        {
            check_type = checkType;
            operator_type = operatorType;
            this.value = value;
        }

        public void encode(CEncodedObjectOutputBufferI output)
        {
            output.openObject(TAG);
            // The operator is written as a decimal string and read back with EncodeUtil.parseInt.
            output.addAttr(OTYPE, System.Convert.ToString(operator_type));
            output.addAttr(CHECK_TYPE, CheckTypeToSave(check_type));
            output.addAttr(VALUE, ValueToSave(value));
            output.objectEnd();
        }

        public ROE_Condition(CEncodedObjectInputBufferI bin)
        {
            bin.nextTag(TAG);
            // OT, CT and V must all be present, because the Dictionary indexer throws
            // KeyNotFoundException for a missing key.
            Dictionary<string, string> attributes = bin.getAttributes();
            operator_type = EncodeUtil.parseInt(attributes[OTYPE]);
            check_type = CheckTypeFromSave(attributes[CHECK_TYPE]);
            value = ValueFromSave(attributes[VALUE]);
            bin.endTag(TAG);
        }

        /// <summary>
        /// Maps a long check-type name to its save code; a name not in the table is returned as
        /// given.
        /// </summary>
        private static string CheckTypeToSave(string ct)
        {
            switch (ct)
            {
                case CT_LEVEL:
                    return CT_LEVEL_ATTR;
                case CT_DIST:
                    return CT_DIST_ATTR;
                case CT_PLAYER:
                    return CT_PLAYER_ATTR;
                case CT_PEFF:
                    return CT_PEFF_ATTR;
                case CT_TYPE:
                    return CT_TYPE_ATTR;
                case CT_RANGE:
                    return CT_RANGE_ATTR;
                case CT_HOSTED:
                    return CT_HOSTED_ATTR;
                case CT_UNITS:
                    return CT_UNITS_ATTR;
                case CT_DMG:
                    return CT_DMG_ATTR;
                case CTR_FRANGE:
                    return CTR_FRANGE_ATTR;
            }
            return ct;
        }

        private static string CheckTypeFromSave(string fs)
        {
            switch (fs)
            {
                case CT_LEVEL_ATTR:
                    return CT_LEVEL;
                case CT_DIST_ATTR:
                    return CT_DIST;
                case CT_PLAYER_ATTR:
                    return CT_PLAYER;
                case CT_PEFF_ATTR:
                    return CT_PEFF;
                case CT_TYPE_ATTR:
                    return CT_TYPE;
                case CT_RANGE_ATTR:
                    return CT_RANGE;
                case CT_HOSTED_ATTR:
                    return CT_HOSTED;
                case CT_UNITS_ATTR:
                    return CT_UNITS;
                case CT_DMG_ATTR:
                    return CT_DMG;
                case CTR_FRANGE_ATTR:
                    return CTR_FRANGE;
            }
            return fs;
        }

        /// <summary>
        /// A raw value equal to a short code, such as "T", would be read back as its long name
        /// (TRUE), so raw values must not coincide with these codes.
        /// </summary>
        private static string ValueToSave(string v)
        {
            switch (v)
            {
                case TRUE:
                    return TRUE_ATTR;
                case FALSE:
                    return FALSE_ATTR;
                case NEUTRAL_PLAYER_ID:
                    return NEUTRAL_PLAYER_ID_ATTR;
                case PLY_COMPUTER:
                    return PLY_COMPUTER_ATTR;
                case PLY_HUMAN_LOCAL:
                    return PLY_HUMAN_LOCAL_ATTR;
                case LEVEL_SUB:
                    return LEVEL_SUB_ATTR;
                case LEVEL_GROUND:
                    return LEVEL_GROUND_ATTR;
                case LEVEL_OVERFLIGHT:
                    return LEVEL_OVERFLIGHT_ATTR;
                case LEVEL_ORBITAL:
                    return LEVEL_ORBITAL_ATTR;
                case LEVEL_ORBITAL_REENTRY:
                    return LEVEL_ORBITAL_REENTRY_ATTR;
            }
            return v;
        }

        /// <summary>
        /// Reverses ValueToSave; within this class it is called only by the reading constructor.
        /// </summary>
        private static string ValueFromSave(string vs)
        {
            switch (vs)
            {
                case TRUE_ATTR:
                    return TRUE;
                case FALSE_ATTR:
                    return FALSE;
                case NEUTRAL_PLAYER_ID_ATTR:
                    return NEUTRAL_PLAYER_ID;
                case PLY_COMPUTER_ATTR:
                    return PLY_COMPUTER;
                case PLY_HUMAN_LOCAL_ATTR:
                    return PLY_HUMAN_LOCAL;
                case LEVEL_SUB_ATTR:
                    return LEVEL_SUB;
                case LEVEL_GROUND_ATTR:
                    return LEVEL_GROUND;
                case LEVEL_OVERFLIGHT_ATTR:
                    return LEVEL_OVERFLIGHT;
                case LEVEL_ORBITAL_ATTR:
                    return LEVEL_ORBITAL;
                case LEVEL_ORBITAL_REENTRY_ATTR:
                    return LEVEL_ORBITAL_REENTRY;
            }
            return vs;
        }
    }
}
