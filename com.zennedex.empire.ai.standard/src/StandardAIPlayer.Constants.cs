/*
 * Holds the constants and per-player fields that the other parts of StandardAIPlayer share, on top
 * of the AIPlayerData base, which saves its own turn and name as "APDTURN" and "APDNAME" on the
 * same player element. Every save key here starts with "S_", and all of their values differ from
 * each other and from the base's names, so each key can be matched whole without clashing. The
 * built-in script at the end is plain text: each line is a bracketed key followed by bracketed
 * values. Those values are type codes, one number, pairs such as (TR)(3), or, for SAI_ROE, a
 * parenthesised condition chain between a type and an outcome code. SAI_ROE, SAI_ROE_DEF and
 * SAI_ROE_PRI recur once per type or rule, and SAI_ROE appears twice for SU, so a key alone does
 * not identify a script line.
 */
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.ai.standard.defs;
using com.zennedex.empire.common.game.hints;

namespace com.zennedex.empire.ai.standard
{
    /// <summary>
    /// Constants and fields of the player that the other parts use: the save-format keys, the
    /// loop guard, the hint key of the AI script and the built-in AI script.
    /// </summary>
    public partial class StandardAIPlayer : AIPlayerData
    {
        /// <summary>
        /// Hint key of the AI script file. The hint value "NULL", an empty value or a name that is
        /// no file selects DEFAULT_SCRIPT.
        /// </summary>
        public const string SCRIPT_FILE_NAME = "AI_SCRIPT";

        /// <summary>
        /// Bound on the passes of one turn step (LoopCheck). A normal turn never gets near it.
        /// </summary>
        private const int LOOP_MAX = 10000;

        /// <summary>
        /// An id no unit has: passed to EngageReactions it allows no SUICIDE reaction.
        /// </summary>
        private const uint MAX_UINT_ID = uint.MaxValue;

        /// <summary>
        /// max_range of the UM_ requests: no distance limit, the same as must_follow gives.
        /// </summary>
        private const int basicRange = SAIConstants.UNLIMITED;

        private int LoopCounter;

        private bool LoopReported;

        /// <summary>
        /// The player's hints; assigned by both constructors and saved with the player.
        /// </summary>
        private CDLLHints hints_;

        // Save-format keys. Attributes of the player element
        private const string M_EARLY_START = "S_ES";
        /// <summary>
        /// Each key's string must stay the same as in existing saves, or that item can no longer be
        /// found when a save is loaded. A new key must not reuse any value here or in the base
        /// class. The strings cannot be derived from the constant names: M_EXP_SEA_ATTR is "S_XS"
        /// and M_EARLY_START is "S_ES". Always refer to a key by its constant rather than by typing
        /// the string.
        /// </summary>
        private const string POST_EARLY_START = "S_PES";
        private const string M_PRIMARY_EXP_DONE = "S_PXD";
        private const string M_FIRST_TR_DONE = "S_FTD";
        private const string M_BLANK_COUNT_ATTR = "S_BC";
        private const string M_EXP_AIR = "S_XA";
        private const string M_EXP_LAND = "S_XL";
        private const string M_EXP_GROUND = "S_XG";
        private const string M_EXP_SEA_ATTR = "S_XS";
        private const string M_PRI_EXP_CITY_CRITERIA = "S_PXC";
        private const string M_PRI_EXP_LAND_CRITERIA = "S_PXL";
        private const string M_CARRIER_PORTAGE = "S_CP";
        private const string M_DIR_ASSAULT_PER = "S_DAP";
        private const string M_DRAIN_LIMIT = "S_DL";
        private const string M_ENEMY_TRANSPORTS_MAX = "S_ETM";
        private const string M_ENEMY_TRANSPORTS_REG = "S_ETR";
        private const string M_NEUT_TRANSPORTS_REG = "S_NTR";
        private const string M_NUM_ENEMY_CAP_ATTA = "S_NECA";
        /// <summary>
        /// "S_NNSM", "S_NNSR" and "S_NNA" share the prefix "S_NN", and "S_NECA" differs from them
        /// by one letter. The keys are matched whole, so these shared prefixes do not make them
        /// collide.
        /// </summary>
        private const string M_NUM_NAVAL_SUPP_MAX = "S_NNSM";
        private const string M_NUM_NAVAL_SUPP_REG = "S_NNSR";
        private const string M_NUM_NEUTRAL_ATTA = "S_NNA";
        private const string M_NUM_OFFSHORE_SUPP_MAX = "S_NOSM";
        private const string M_NUM_OFFSHORE_SUPP_REG = "S_NOSR";
        private const string M_SUB_EVADE_COUNT = "S_SEC";
        private const string M_SUB_LURK_RANGE = "S_SLR";
        private const string M_SUB_STALK_COUNT = "S_SSC";
        private const string M_SUB_SURFACE_RANGE = "S_SSR";
        private const string M_SUBMERGE_TOLERANCE = "S_SMT";
        private const string REGIC_VIC = "S_RV";
        private const string EVAL_MISSIONS = "S_EM";
        private const string EVAL_COUNT = "S_EC";
        private const string M_THREAT_TOLERANCE = "S_TT";
        private const string M_EVAL_START = "S_EVS";
        private const string M_LOSSES_RANGE = "S_LR";
        /// <summary>
        /// "S_XSSQ" begins with "S_XS", the key of M_EXP_SEA_ATTR. Likewise "S_XLU" and "S_XLUS"
        /// begin with "S_XL", the key of M_EXP_LAND. Each is a separate key only because keys are
        /// compared in full, never by prefix.
        /// </summary>
        private const string M_EXP_NUM_SEA_SQ_PER_EXP = "S_XSSQ";
        private const string M_EXP_NUM_ADD_CITIES = "S_XAC";
        private const string M_EXP_NUM_LAND_UNITS_EXP = "S_XLU";
        private const string M_EXP_NUM_LAND_UNITS_EXP_SIZE = "S_XLUS";
        private const string M_MAX_RANGE_BASE = "S_MXRB";
        private const string M_MIN_RANGE_BASE = "S_MNRB";
        private const string M_PM_PROD_TOLERANCE = "S_PMPT";
        private const string M_PM_IDLE_TOLERANCE = "S_PMIT";
        private const string M_PM_EXTRA_PROD_TOLERANCE = "S_PMET";
        private const string M_THREAT_EVAL_DIST = "S_TED";
        private const string M_THREAT_AGE = "S_TA";
        private const string M_FUDGE_FAC = "S_FF";
        private const string M_LM_INIT = "S_LMI";
        private const string CAPKILL = "S_CK";
        private const string IMPCIT = "S_IC";
        private const string FILE_LOADED = "S_FL";

        // Unit-type lists
        private const string M_UT_AIR_EXPLORE = "S_UAX";
        /// <summary>
        /// All the unit-type list keys begin with "S_U" followed by an abbreviation, for example
        /// "S_UUD" for unit disband and "S_USP" for supply.
        /// </summary>
        private const string M_UT_UNIT_DISBAND = "S_UUD";
        private const string M_UT_SUPPLY = "S_USP";
        private const string M_UT_BASE = "S_UBA";
        private const string M_UT_CARRIER = "S_UCV";
        private const string M_UT_CARRIER_ESCORTS = "S_UCE";
        private const string M_UT_CARRIER_GROUPS = "S_UCG";
        private const string M_UT_CITY_RETAKE = "S_UCR";
        private const string M_UT_EARLY_CQ = "S_UECQ";
        private const string M_UT_EARLY_EX = "S_UEEX";
        private const string M_UT_EARLY_TR = "S_UETR";
        private const string M_UT_ENEMY_CAP_AIR_SUPPORT = "S_UECAS";
        private const string M_UT_ENEMY_CAP_ATT = "S_UECA";
        /// <summary>
        /// "S_UECA4" extends "S_UECA", as "S_UECAS" also does, and "S_UNCA4" extends "S_UNCA". Each
        /// of these is its own key, so a reader must not treat one as a variant of the shorter
        /// string.
        /// </summary>
        private const string M_UT_ENEMY_CAP_ATT4TR = "S_UECA4";
        private const string M_UT_ENEMY_CAP_LAND_SUPPORT = "S_UECLS";
        private const string M_UT_ENEMY_CAP_SEA_SUPPORT = "S_UECSS";
        private const string M_UT_ENEMY_CAP_TR = "S_UECT";
        private const string M_UT_ENGINEER = "S_UEN";
        private const string M_UT_FORT = "S_UFT";
        private const string M_UT_GROUND_EXPLORE = "S_UGX";
        private const string M_UT_LAND_EXPLORE = "S_ULX";
        private const string M_UT_NEUT_CAP_ATT = "S_UNCA";
        private const string M_UT_NEUT_CAP_ATT4TR = "S_UNCA4";
        private const string M_UT_NEUT_CAP_TR = "S_UNCT";
        private const string M_UT_NUKE = "S_UNU";
        private const string M_UT_PLACEMENT = "S_UPL";
        private const string M_UT_PORTS = "S_UPT";
        private const string M_UT_PROD_HALT = "S_UPH";
        private const string M_UT_RES_FAC = "S_URF";
        private const string M_UT_ROCKET = "S_URK";
        private const string M_UT_SATELLITE = "S_USA";
        private const string M_UT_SEA_EXPLORE = "S_USX";
        private const string M_UT_SELECTION = "S_USL";
        /// <summary>
        /// "S_USD", "S_USS" and "S_USU" differ only in their last letter. "S_USS" also differs by
        /// one letter from "S_SSC" (M_SUB_STALK_COUNT), so mixing them up would read the wrong item
        /// without any error in the key itself.
        /// </summary>
        private const string M_UT_SUB_DEEP = "S_USD";
        private const string M_UT_SUB_SUBMERGED = "S_USS";
        private const string M_UT_SUB_SURFACE = "S_USU";
        private const string M_UT_SUB_TARGETS = "S_UST";
        private const string M_UT_SUBS = "S_USB";

        // Production lists and per-type values
        private const string M_CAP_TYPES = "S_CAPT";
        private const string M_IMP_TYPES = "S_IMPT";
        private const string M_BPTS_TYPES = "S_BPT";
        private const string M_SPARE_TYPES = "S_SPT";
        /// <summary>
        /// "S_EVD" is one letter away from "S_EVS", which is M_EVAL_START in the player-element
        /// group.
        /// </summary>
        private const string M_EVADE_DIST = "S_EVD";
        private const string M_NEEDS_REPAIR = "S_NR";
        private const string M_PRESERVED_PROD = "S_PP";

        // Masses, sightings, units, missions and maps
        private const string M_LAND_MASSES = "S_LMS";
        private const string M_SEA_MASSES = "S_SMS";
        private const string M_OPTS = "S_OPT";
        private const string M_SIGHTINGS = "S_SIG";
        /// <summary>
        /// "S_UNS" begins with "S_U", like the unit-type list keys, and so does "S_UT" (UTYPE). The
        /// "S_U" prefix alone therefore does not mark a key as a unit-type list.
        /// </summary>
        private const string M_UNITS = "S_UNS";
        private const string M_NEUTRAL_CAPS = "S_NCAP";
        private const string M_ENEMY_CAPS = "S_ECAP";
        /// <summary>
        /// "S_CAP" is also the start of "S_CAPT" (M_CAP_TYPES) and "S_CAPL" (M_CAPITAL_LOC). These
        /// three are distinct keys only when compared in full.
        /// </summary>
        private const string M_CAP = "S_CAP";
        private const string CAP_REF_ID = "S_CRID";
        private const string M_PROD_MAP = "S_PRM";
        private const string M_COND_MAP = "S_CNM";
        private const string UTYPE = "S_UT";

        // Gid lists, mines, capital and action queue
        private const string M_CITIES = "S_CIT";
        /// <summary>
        /// The explorers list uses "S_EXP", while the M_EXP_ settings use "S_X..." strings. The
        /// shared "M_EXP" in the constant names is not carried into the key values, so the two
        /// families do not overlap.
        /// </summary>
        private const string M_EXPLORERS = "S_EXP";
        private const string M_REACTORS = "S_REA";
        private const string M_ENGINEERS = "S_ENG";
        private const string M_OIL_FACS = "S_OFS";
        private const string M_BASES = "S_BAS";
        private const string M_PORTS = "S_PTS";
        private const string M_MISSILES = "S_MIS";
        private const string M_NUKES = "S_NUK";
        private const string M_FORTS = "S_FTS";
        private const string M_CARRIERS = "S_CVS";
        private const string M_SUBS = "S_SBS";
        private const string M_REGICIDE_UNITS = "S_RGU";
        private const string M_SATELLITES = "S_SAT";
        private const string MINES_I_OWN = "S_MIO";
        private const string MINES_TO_REMOVE = "S_MTR";
        private const string M_CAPITAL_LOC = "S_CAPL";
        private const string M_ACTION_DQ = "S_ADQ";

        /// <summary>
        /// The built-in AI script, read by LoadPropertiesScript when the script hint names no
        /// file. Each line must start with '[' at its first character.
        /// </summary>
        private const string DEFAULT_SCRIPT =
@"[SAI_UT_AIR_EXPLORE][FI]
[SAI_UT_LAND_EXPLORE][IN]
[SAI_UT_GRND_EXPLORE][IN]
[SAI_UT_SEA_EXPLORE][PB][DE]
[SAI_UT_NEUT_CAP_ATT][IN]
[SAI_UT_NEUT_CAP_ATT4TR][IN]
[SAI_UT_NEUT_CAP_TR][TR]
[SAI_UT_ENEMY_CAP_ATT][IN]
[SAI_UT_ENEMY_CAP_ATT4TR][IN]
[SAI_UT_ENEMY_CAP_TR][TR]
[SAI_UT_ENEMY_CAP_AIR_SUPPORT][FI]
[SAI_UT_ENEMY_CAP_LAND_SUPPORT][IN]
[SAI_UT_ENEMY_CAP_SEA_SUPPORT][DE][BB]
[SAI_UT_EARLY_EX][IN]
[SAI_UT_EARLY_CQ][IN]
[SAI_UT_EARLY_TR][TR]
[SAI_UT_CITY_RETAKE][IN]
[SAI_UT_PROD_HALT][BB][CV][SA][MI][NU]
[SAI_UT_UNIT_DISBAND][PB]
[SAI_UT_SATELLITE][SA]
[SAI_UT_ROCKET][MI]
[SAI_UT_NUKE][NU]
[SAI_UT_ENGINEER][EN]
[SAI_UT_RES_FAC][OF]
[SAI_UT_PORTS][PT]
[SAI_UT_BASE][AB]
[SAI_UT_FORT][FT]
[SAI_UT_CARRIER][CV]
[SAI_UT_CARRIER_GROUP][FI]
[SAI_UT_CARRIER_ESCORTS][DE]
[SAI_UT_SUBS][SU][SS][SD]
[SAI_UT_SUB_SURFACE][SU]
[SAI_UT_SUB_SUBMERGED][SS]
[SAI_UT_SUB_DEEP][SD]
[SAI_UT_SUB_TARGETS][TR][CV][BB]
[SAI_NEXT_CAP_PROD][IN][IN][FI][TR][DE]
[SAI_NEXT_IMP_PROD][IN][FI][DE]
[SAI_BUYPOINT_TYPES][IN][FI][DE]
[SAI_SPARE_TYPES][IN][FI][IN][DE][TR][SU][EN]
[SAI_DRAIN_LIMIT][6]
[SAI_NUM_NEUTRAL_ATTACKERS][2]
[SAI_NUM_ENEMY_CAP_ATTACKERS][3]
[SAI_NEUT_TRANSPORTS_REG][1]
[SAI_ENEMY_TRANSPORTS_REG][1]
[SAI_ENEMY_TRANSPORTS_MAX][2]
[SAI_NUM_OFFSHORE_SUPP_REG][1]
[SAI_NUM_OFFSHORE_SUPP_MAX][2]
[SAI_NUM_NAVAL_SUPP_REG][1]
[SAI_NUM_NAVAL_SUPP_MAX][2]
[SAI_DIR_ASSAULT_PER][75]
[SAI_CARRIER_PORTAGE][2]
[SAI_SUBMERGE_TOLERANCE][1]
[SAI_SUB_LURK_RANGE][2]
[SAI_SUB_STALK_COUNT][4]
[SAI_SUB_EVADE_COUNT][2]
[SAI_SUB_SURFACE_RANGE][2]
[SAI_PRI_EXP_CITY_CRITERIA][3]
[SAI_PRI_EXP_LAND_CRITERIA][100]
[SAI_NUM_ADD_CITIES][2]
[SAI_NUM_LAND_UNITS_EXP][1]
[SAI_NUM_LAND_UNITS_EXP_SIZE][50]
[SAI_NUM_SEA_SQ_PER_EXP][100]
[SAI_THREAT_TOLERANCE][3]
[SAI_THREAT_EVAL_DISTANCE][2]
[SAI_THREAT_AGE][2]
[SAI_LOSSES_RANGE][2]
[SAI_EVAL_START][3]
[SAI_MISSION_REVIEW_FUDGE][3]
[SAI_MIN_BASE_RANGE][3]
[SAI_MAX_BASE_RANGE][6]
[SAI_PM_PROD_TOLERANCE][1]
[SAI_PM_IDLE_TOLERANCE][0]
[SAI_PM_EXTRA_PROD_TOLERANCE][2]
[SAI_EVADE_DIST][(TR)(3)][(CV)(3)][(SU)(3)][(SS)(3)][(SD)(3)][(GE)(2)]
[SAI_ROE_DEF][IN][ME]
[SAI_ROE][IN][(O)(LVL)(NE)(GR)(TYPE)(EQ)(TR)(TYPE)(EQ)(DE)(TYPE)(EQ)(PB)(TYPE)(EQ)(BB)(TYPE)(EQ)(CV)(TYPE)(EQ)(SU)][NA]
[SAI_ROE_PRI][IN][CI][5]
[SAI_ROE_PRI][IN][GE][9]
[SAI_ROE_DEF][FI][ME]
[SAI_ROE][FI][(O)(TYPE)(EQ)(CI)(LVL)(EQ)(SB)(LVL)(EQ)(OB)][NA]
[SAI_ROE_DEF][DE][NA]
[SAI_ROE][DE][(O)(TYPE)(EQ)(TR)(TYPE)(EQ)(DE)(TYPE)(EQ)(PB)(TYPE)(EQ)(CV)(TYPE)(EQ)(SU)(TYPE)(EQ)(SS)(TYPE)(EQ)(SD)][ME]
[SAI_ROE_PRI][DE][TR][5]
[SAI_ROE_DEF][PB][NA]
[SAI_ROE][PB][(O)(TYPE)(EQ)(TR)(TYPE)(EQ)(PB)(TYPE)(EQ)(SU)(TYPE)(EQ)(SS)(TYPE)(EQ)(SD)][ME]
[SAI_ROE_DEF][BB][NA]
[SAI_ROE][BB][(A)(RNG)(LE)(FRNG)(TYPE)(NE)(CI)][FE]
[SAI_ROE_DEF][MI][NA]
[SAI_ROE][MI][(A)(LVL)(EQ)(OB)(RNG)(LE)(FRNG)][FE]
[SAI_ROE_DEF][SU][NA]
[SAI_ROE][SU][(O)(TYPE)(EQ)(DE)(TYPE)(EQ)(PB)][EV]
[SAI_ROE][SU][(O)(TYPE)(EQ)(TR)(TYPE)(EQ)(CV)][ME]
[SAI_ROE_PRI][SU][DE][5]
[SAI_ROE_PRI][SU][PB][5]
[SAI_ROE_DEF][SS][NA]
[SAI_ROE][SS][(O)(TYPE)(EQ)(TR)(TYPE)(EQ)(CV)(TYPE)(EQ)(BB)][ME]
[SAI_ROE_DEF][SD][NA]
[SAI_ROE][SD][(O)(TYPE)(EQ)(TR)(TYPE)(EQ)(CV)(TYPE)(EQ)(BB)][ME]
[SAI_ROE_DEF][TR][NA]
[SAI_ROE][TR][(O)(TYPE)(EQ)(DE)(TYPE)(EQ)(PB)(TYPE)(EQ)(BB)(TYPE)(EQ)(SU)(TYPE)(EQ)(FI)][EV]
[SAI_ROE_PRI][TR][DE][5]
[SAI_ROE_PRI][TR][PB][5]
[SAI_ROE_PRI][TR][BB][5]
[SAI_ROE_PRI][TR][SU][5]
[SAI_ROE_PRI][TR][FI][5]
[SAI_ROE_DEF][CV][NA]
[SAI_ROE][CV][(O)(TYPE)(EQ)(DE)(TYPE)(EQ)(PB)(TYPE)(EQ)(BB)(TYPE)(EQ)(SU)][EV]
[SAI_ROE_PRI][CV][DE][5]
[SAI_ROE_PRI][CV][PB][5]
[SAI_ROE_PRI][CV][BB][5]
[SAI_ROE_PRI][CV][SU][5]
[SAI_ROE_DEF][GE][NA]
[SAI_ROE][GE][(O)(TYPE)(EQ)(IN)(TYPE)(EQ)(FI)][EV]
[SAI_ROE_PRI][GE][IN][5]
[SAI_ROE_PRI][GE][FI][5]
";
    }
}
