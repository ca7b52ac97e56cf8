/*
 * Names the categories the standard AI uses, covering exploration, neutral and enemy capture
 * roles, production, special units, carriers and submarines, and ending with SAI_UT_NONE.
 */
namespace com.zennedex.empire.ai.standard.defs
{
    public enum SAIAType
    {
        SAI_UT_AIR_EXPLORE,
        SAI_UT_LAND_EXPLORE,
        SAI_UT_SEA_EXPLORE,
        SAI_UT_GRND_EXPLORE,
        SAI_UT_NEUT_CAP_ATT,
        SAI_UT_NEUT_CAP_TR,
        SAI_UT_NEUT_CAP_ATT4TR,
        SAI_UT_ENEMY_CAP_ATT,
        SAI_UT_ENEMY_CAP_AIR_SUPPORT,
        SAI_UT_ENEMY_CAP_LAND_SUPPORT,
        SAI_UT_ENEMY_CAP_SEA_SUPPORT,
        SAI_UT_ENEMY_CAP_TR,
        SAI_UT_ENEMY_CAP_ATT4TR,
        SAI_UT_PROD_HALT,
        SAI_UT_UNIT_DISBAND,
        SAI_UT_EARLY_TR,
        SAI_UT_EARLY_CQ,
        SAI_UT_EARLY_EX,
        SAI_UT_SATELLITE,
        SAI_UT_ROCKET,
        SAI_UT_NUKE,
        SAI_UT_ENGINEER,
        SAI_UT_PORTS,
        SAI_UT_BASE,
        SAI_UT_FORT,
        SAI_UT_SUPPLY,
        SAI_UT_RES_FAC,
        SAI_UT_CARRIER,
        SAI_UT_CARRIER_GROUP,
        SAI_UT_CARRIER_ESCORTS,
        SAI_UT_SUBS,
        SAI_UT_SUB_SURFACE,
        SAI_UT_SUB_SUBMERGED,
        SAI_UT_SUB_DEEP,
        SAI_UT_SUB_TARGETS,
        SAI_UT_CITY_RETAKE,
        SAI_UT_SELECTION,
        SAI_UT_PLACEMENT,
        /// <summary>
        /// No member has an explicit number, so SAI_UT_NONE is 38, the count of the members before
        /// it. Inserting or reordering members shifts the integers of every later one.
        /// </summary>
        SAI_UT_NONE
    }
}
