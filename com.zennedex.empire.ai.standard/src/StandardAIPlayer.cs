using System;
using System.Collections.Generic;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.ai.common.proc;
using com.zennedex.empire.ai.standard.common;
using com.zennedex.empire.ai.standard.mass;
using com.zennedex.empire.ai.standard.unit;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.util.log;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.ai.standard
{
    /// <summary>
    /// The implementation of AIPlayer
    /// <p>
    /// Description: Stub Player Logic, mimics original AI minus research, diplomacy, etc.
    /// </summary>
    public partial class StandardAIPlayer : AIPlayerData
    {
        /// <summary>
        /// Readonly, so it is assigned once in the constructor and never replaced.
        /// </summary>
        public readonly CSubLog elogger_ = null; // SAI Diagnostic Logger

        private readonly Dictionary<uint, ProductionAssignment> m_prod_map = new Dictionary<uint, ProductionAssignment>();

        private readonly Dictionary<uint, SAIUnit> saiUnits_ = new Dictionary<uint, SAIUnit>();

        private readonly Dictionary<uint, SAISighting> saiSightings_ = new Dictionary<uint, SAISighting>();

        private bool m_early_start = false; //							Are we starting out early...
        private bool post_early_start = false; //                              We CAN'T IF WE STARTED OUT EARLY
        private bool m_primary_exp_done = false; //                             All primary land explorers complete exploring
        private bool m_first_tr_done = false; //                                Have we built our 1st transport yet?

        private readonly Dictionary<uint, SAIUnit>
            m_explorers = new Dictionary<uint, SAIUnit>(); //                   Our exploring units

        private int m_blank_count = -1; //                                     How many blanks are there...
        private int m_exp_air = 0; //                                       Number of air units exploring
        private int m_exp_land = 0; //                                       Number of land units exploring
        private int m_exp_ground = 0; //                                     Number of land units exploring grnd
        private int m_exp_sea = 0; //                                        Number of sea units exploring
        private int m_pri_exp_city_criteria = 1; //                             How many cities we want for primary expansion
        private int m_pri_exp_land_criteria = 1; //                             How many land mass squares for primary exp

        private readonly List<SAIUnit> m_cities = new List<SAIUnit>(); //                     Our current cities
        private readonly List<LandMass> m_land_masses = new List<LandMass>(); //                    Our known land masses
        private readonly List<LandMass> m_sea_masses = new List<LandMass>(); //                     Our known sea masses

        private readonly
            Dictionary<string, ROETypeConditions>
            m_condition_map = new Dictionary<string, ROETypeConditions>(); //   Property for each exp class
        private readonly Dictionary<string, int> m_evade_dist = new Dictionary<string, int>(); //           Property for each exp class
        private readonly Dictionary<string, int> m_needs_repair = new Dictionary<string, int>(); //          Property for each exp class
        private readonly Dictionary<string, int> m_preserve_prod = new Dictionary<string, int>(); //         Property for each exp class
        private readonly Dictionary<uint, List<CaptureMission>> m_neutral_caps = new Dictionary<uint, List<CaptureMission>>();
        private readonly Dictionary<uint, List<CaptureMission>> m_enemy_caps = new Dictionary<uint, List<CaptureMission>>();

        // PROPERTIES
        private int m_carrier_portage = 1; //										Amount transport can repair and resupply air units
        private int m_dir_assault_per = 1; //                                  +/-x% above which we will attack a unit we can't kill
        private int m_drain_limit = 1; //                                      Drain limit for units
        private int m_enemy_transports_max = 1; //                              Max # of transport op groups to each cap mission
        private int m_enemy_transports_reg = 1; //                              Regulat # of transport op groups to each cap mission
        private int m_neut_transports_reg = 1; //                               Regulat # of transport op groups to each cap mission
        private int m_num_enemy_cap_attackers = 1; //                           Min attackers for a seriously enemy capital.
        private int m_num_naval_supp_max = 1; //                                Maximum naval support groups for assaults
        private int m_num_naval_supp_reg = 1; //                                Regular naval supp groups for assaults
        private int m_num_neutral_attackers = 2; //                             Min attackers for a neutral city.
        private int m_num_offshore_supp_max = 1; //                             Maximum naval support groups for assaults
        private int m_num_offshore_supp_reg = 1; //                             Regular naval supp groups for assaults
        private int m_sub_evade_count = 1; //                                  Total how many times a sub will skip its turn
        private int m_sub_lurk_range = 1; //                                   How far from things that submarines can lurk
        private int m_sub_stalk_count = 1; //                                  Number of turns a submarine will skip for stalking
        private int m_sub_surface_range = 1; //            				     Range at which a submerged sub will surface
        private int m_submerge_tolerance = 1; //                               Range at which submerged subs wil engage

        // Goal-oriented gamestate
        private bool regicide_victory = false;

        private readonly List<string> m_ut_air_explore = new List<string>();

        private readonly List<string> m_ut_unit_disband = new List<string>();

        // UNIT TYPE CLASSIFICATIONS
        private readonly List<string> m_ut_supply = new List<string>(); //                    Units that have paradrop range
        private readonly List<string> m_ut_base = new List<string>(); //                      Base building units
        private readonly List<string> m_ut_carrier = new List<string>(); //                    Carrier units
        private readonly List<string> m_ut_carrier_escorts = new List<string>(); //            Any type that may escort a carrier
        private readonly List<string> m_ut_carrier_groups = new List<string>(); //             Possible home groups for carried units
        private readonly List<string> m_ut_city_retake = new List<string>(); //                These units are the types to pair up in 2s for retake.
        private readonly List<string> m_ut_early_cq = new List<string>(); //                  Somewhat offensive types for early CQ
        private readonly List<string> m_ut_early_ex = new List<string>(); //                  Units that expore but can't be productive early
        private readonly List<string> m_ut_early_tr = new List<string>(); //                  Units that may be converted easily to transports early
        private readonly List<string> m_ut_enemy_cap_air_support = new List<string>(); //      Possible air units for highest level supports
        private readonly List<string> m_ut_enemy_cap_att = new List<string>(); //              Units that will work for enemy capture
        private readonly List<string> m_ut_enemy_cap_att4tr = new List<string>(); //           Units for enemy captures
        private readonly List<string> m_ut_enemy_cap_land_support = new List<string>(); //     Possible land units for highest level supports
        private readonly List<string> m_ut_enemy_cap_sea_support = new List<string>();
        private readonly List<string> m_ut_enemy_cap_tr = new List<string>(); //               Transports for enemy capture
        private readonly List<string> m_ut_engineer = new List<string>(); //                  Engineering-ers
        private readonly List<string> m_ut_fort = new List<string>(); //                      Fort type
        private readonly List<string> m_ut_grnd_explore = new List<string>(); //              Ground units that may explore
        private readonly List<string> m_ut_land_explore = new List<string>(); //              Land units that may explore
        private readonly List<string> m_ut_neut_cap_att = new List<string>(); //              Units that will work for neutral capture
        private readonly List<string> m_ut_neut_cap_att4tr = new List<string>(); //           Units for neutral captures
        private readonly List<string> m_ut_neut_cap_tr = new List<string>(); //               Transports for neutral capture
        private readonly List<string> m_ut_nuke = new List<string>(); //                      Nuke launcher
        private readonly List<string> m_ut_placement = new List<string>(); //                 Surface units that should be kept in place
        private readonly List<string> m_ut_ports = new List<string>(); //                     Port building units
        private readonly List<string> m_ut_prod_halt = new List<string>(); //                 Units to stop production
        private readonly List<string> m_ut_res_fac = new List<string>(); //                   Resource facility building units
        private readonly List<string> m_ut_rocket = new List<string>(); //                    Rocket launcher
        private readonly List<string> m_ut_satellite = new List<string>(); //                 Satellite units
        private readonly List<string> m_ut_sea_explore = new List<string>(); //               Sea units that may explore
        private readonly List<string> m_ut_selection = new List<string>(); //                 Units that may escort capital reserves
        private readonly List<string> m_ut_sub_deep = new List<string>(); //                  Submarine that submerges deeply
        private readonly List<string> m_ut_sub_submerged = new List<string>(); //             Current submerged subs
        private readonly List<string> m_ut_sub_surface = new List<string>(); //               Submarine that is surface only
        private readonly List<string> m_ut_sub_targets = new List<string>(); //               Acceptable stalking targets
        private readonly List<string> m_ut_subs = new List<string>(); //                      Submarine type

        /* Landmasses */
        /* Dynamically alocated - Map Specific */
        private ushort[] m_lm_opt = null; //                                   Optimum large landmass for a given type
        private ushort[] m_sm_opt = null; //                                   Optimum small landmass for a given type
        private bool eval_missions = false; //                                  Whether Threats Evaluated this turn
        private int eval_count = 0; //                                         Counter for eval missions

        /* Default Values for Properties */
        private int m_threat_tolerance = 1; //                                    Amount of 'evil' into decisions (0-6 bad)
        private int m_eval_start = 1; //                                             Eval air strength starting turn

        private int m_losses_range = 1; //                                           How far away before we abandon loss reparing
        private int m_exp_num_sea_sq_per_exp = 1; //                                 Maximum number of sea explorers per sea square
        private int m_exp_num_add_cities = 1; //                                     Number of additional cities for secondary exploration
        private int m_exp_num_land_units_exp = 1; //                                 Additional number of land units beyond cities
        private int m_exp_num_land_units_exp_size = 1; //                            Additional multiplier size
        private int m_max_range_base = 1; //                                         Max range to build a base
        private int m_min_range_base = 1; //                                         Min range to build a base
        private int m_pm_prod_tolerance = 1; //                                      Disband production type 1 if more than this
        private int m_pm_idle_tolerance = 1; //                                      Disband idled land production after this number
        private int m_pm_extra_prod_tolerance = 1; //                                Disband idled land production after this number
        private int m_threat_eval_distance = 1; //                                   Turn range of enemies for detail analysis
        private int m_threat_age = 1; //                                             Age out blinded intel older than
        /// <summary>
        /// Set to 3 both here and in the constructor.
        /// </summary>
        private int m_fudge_factor = 3; //                                           we take 300 seconds (3) to do nothing on a turn - better fudge
        private bool m_lm_init = false; //                                           Have we initialized land masses?
        private bool m_process_flip = false;
        private readonly Dictionary<uint, SAIUnit>
            m_reactors = new Dictionary<uint, SAIUnit>(); //                         The presorted structure of reacting AIUnits
        private bool reactorsChanged_ = false;

        private readonly Dictionary<uint, SAIUnit>
            m_engineers = new Dictionary<uint, SAIUnit>(); //                        Complete list of engineers
        private readonly Dictionary<string, bool>
            mines_to_remove = new Dictionary<string, bool>(); //        Hashmap key is il those to remove, may be multiple mines
        private readonly Dictionary<string, bool>
            mines_i_own = new Dictionary<string, bool>(); //            Includes all mines not just removable ones
        private readonly List<RoadData> m_road_work = new List<RoadData>(); //                         Inner map, longdist map    Roads I want to build this turn.
        private readonly Dictionary<uint, SAIUnit>
            m_oil_facilities = new Dictionary<uint, SAIUnit>(); //                   Oil Facilities
        private readonly Dictionary<uint, SAIUnit>
            m_bases = new Dictionary<uint, SAIUnit>(); //                            Air bases

        private readonly Dictionary<uint, SAIUnit>
            m_ports = new Dictionary<uint, SAIUnit>(); //                            Naval ports

        private readonly Dictionary<uint, SAIUnit>
            m_missiles = new Dictionary<uint, SAIUnit>(); //                         Missile launchers
        private readonly Dictionary<uint, SAIUnit>
            m_nukes = new Dictionary<uint, SAIUnit>(); //                            Nuclear Launchers

        private readonly Dictionary<uint, SAIUnit>
            m_forts = new Dictionary<uint, SAIUnit>(); //                            Forts

        private readonly Dictionary<uint, SAIUnit>
            m_carriers = new Dictionary<uint, SAIUnit>(); //                         Carriers

        private readonly Dictionary<uint, SAIUnit>
            m_subs = new Dictionary<uint, SAIUnit>(); //                             Submarine lists

        private readonly Dictionary<uint, SAIUnit>
            m_regicide_units = new Dictionary<uint, SAIUnit>(); //                   Regicide units

        private readonly List<string> m_cap_types = new List<string>(); //                             Sequenced list of productionTypes to unassigned

        private readonly List<string> m_imp_types = new List<string>();

        private readonly List<string> m_bpts_types = new List<string>();

        private readonly List<string> m_spare_types = new List<string>();

        private readonly Dictionary<uint, SAIUnit> m_satellites = new Dictionary<uint, SAIUnit>();

        private CLoc m_capital_loc = null; //                                  The capital's location

        private bool capitalKill_ = false;

        private bool importantCities_ = false;

        private readonly List<CLoc> m_action_dq = new List<CLoc>();

        /// <summary>
        /// ====================================================================
        /// P U B L I C  C O N S T R U C T O R
        /// </summary>
        public StandardAIPlayer(int position, string pname, string logpath, string logname, CDLLHints hints,
            AIEventInterfaceI aiEvent, AICommandInterfaceI command,
            AIQueryI query, AICheatI cheat, int logLevel)
            : base(position, logpath, logname, aiEvent, command, query, cheat, logLevel)
        {
            // The sub-logger wraps realLog_, which is available only after the base constructor
            // call. The position goes into its name; for example, position 2 logs as "SAI
            // Player:2".
            elogger_ = new CSubLog("SAI Player:" + Convert.ToString(position), realLog_);
            elogger_.info("D Logger Log Open: " + logpath + " " + logname);
            elogger_.info(pname + " waking up");
            aiLogging_ = true;
            // The IMMUNE check below reads hints_, the result of copy() cast back to CDLLHints,
            // not the hints argument.
            hints_ = (CDLLHints)hints.copy();
            pname_ = pname;
            // Set our defaults
            m_blank_count = -1;
            // These reset exploration counters and progress flags to their starting values. Each
            // matches its field initializer, so the constructor alone decides the state the first
            // turn begins with.
            m_exp_land = 0;
            m_exp_ground = 0;
            m_exp_air = 0;
            m_exp_sea = 0;
            m_fudge_factor = 3;
            m_lm_init = false;
            m_process_flip = false;
            m_primary_exp_done = false;
            m_first_tr_done = false;
            m_early_start = false;
            post_early_start = false;
            m_capital_loc = null;
            m_lm_opt = null;
            m_sm_opt = null;

            // Set first time default properties
            eval_missions = true;
            // eval_missions starts true and eval_count starts at 1 here. These replace the false
            // and 0 given by their field initializers.
            eval_count = 1;
            // Every tuning property starts at 1 here and keeps that value until the properties
            // script is loaded. This includes m_num_neutral_attackers, whose field initializer of
            // 2 is replaced by this assignment.
            m_carrier_portage = 1;
            m_dir_assault_per = 1;
            m_drain_limit = 1;
            m_enemy_transports_max = 1;
            m_enemy_transports_reg = 1;
            m_neut_transports_reg = 1;
            m_num_enemy_cap_attackers = 1;
            m_num_naval_supp_max = 1;
            m_num_naval_supp_reg = 1;
            m_num_neutral_attackers = 1;
            m_num_offshore_supp_max = 1;
            m_num_offshore_supp_reg = 1;
            m_sub_evade_count = 1;
            m_sub_lurk_range = 1;
            m_sub_stalk_count = 1;
            m_sub_surface_range = 1;
            m_submerge_tolerance = 1;
            m_pri_exp_city_criteria = 1;
            m_pri_exp_land_criteria = 1;

            // The hint is read as a boolean string through EncodeUtil. Only when it is true does
            // the player ask the cheat interface for drain immunity at its position and set
            // iAmImmune_. Field initializers run before the constructor body, so the false
            // initializer of iAmImmune_ does not undo this.
            if (EncodeUtil.fromBoolString(hints_.hints_[AIPlayerData.IMMUNE].getValue()))
            {
                cheat_.immuneToDrain(position_);
                iAmImmune_ = true;
            }
        }

        /// <summary>
        /// Whether the properties script has been loaded
        /// </summary>
        private bool fileLoaded_ = false;

        /// <summary>
        /// Whether the ai does not participate in capturing important cities
        /// as part of a strategic objective. it does its own thing
        /// </summary>
        private bool iAmImmune_ = false;

        /// <summary>
        /// Critical to NOT reload twice.
        /// </summary>
        private readonly bool reloader_ = false;

        /// <summary>
        /// Allows lexical blocks to disable aicommands
        /// </summary>
        private bool aiRestoreLock_ = false;

        // -------------------------------------------------------------------------
        /// <summary>
        /// M A I N  G A M E  T U R N
        ///     PROCESS ORDER: Q=Query C=Command
        ///     ExploreUpdate(0)
        ///         1. Explore LM
        ///         2. Explore SM
        ///     CURRENT UNIT EVALUATION(1)
        ///         1. Process Reactions
        ///     ACTION UNIT EVALUATION(2)
        ///         1. Process Missions
        ///     PROCESS UNASSIGNED
        ///             1. Process Satellites
        ///             2. Process Explore
        ///             3. Process Captures
        ///             4. Process Action Queue
        ///             5. Process Unassigned
        /// </summary>
        protected override void runTurn()
        {
            try
            {
                elogger_.info("Running Turn");
                // FIRST TIME THROUGH

                if (!fileLoaded_)
                {
                    // The properties script is loaded on the first turn, not in the constructor.
                    // Until then, every property field holds the constructor's defaults. Loading
                    // comes before the first interrupt check, so an interrupted first turn still
                    // has the script loaded.
                    elogger_.info("Loading File");
                    LoadPropertiesScript(hints_.getValue(SCRIPT_FILE_NAME));
                    // The flag is set only after LoadPropertiesScript returns. If loading throws,
                    // fileLoaded_ stays false and the next runTurn tries to load the script again.
                    fileLoaded_ = true;
                }

                // Interrupt
                if (pollAllEvents())
                {
                    // On a pending event the turn stops here. ackHold is called and no later step
                    // runs in this call. Every interrupt check below works the same way, so all
                    // steps after the check that fires are skipped for this call.
                    ackHold();
                    return;
                }

                // 0. Land Mass Exploration
                setProgress(500);
                // Count is read again on every pass. Any mass appended to the list during
                // ExploreUpdate is therefore visited in this same loop. Land masses pass true
                // here; sea masses pass false below.
                for (var i = 0; i < m_land_masses.Count; i++)
                    ExploreUpdate(m_land_masses[i], true);

                // Sea Masses
                setProgress(700);
                for (var i = 0; i < m_sea_masses.Count; i++)
                    ExploreUpdate(m_sea_masses[i], false);

                // Progress values rise from 500 to 9500 in step order. A step added between two
                // others needs a value between theirs to keep the progress increasing.
                setProgress(900);
                // EarlyExploreCheck runs here and again as the last step of the turn. Squares
                // uncovered by the steps in between are picked up before the turn ends.
                EarlyExploreCheck();

                // Interrupt
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                // 1. UPDATE CURRENT UNIT EVALUATION
                setProgress(1000);
                // Each repeat loop below has ResetLoopCounter in front of it, so the count that
                // LoopCheck works on starts fresh for each step. Without the reset, one step's
                // passes would count against the next step.
                ResetLoopCounter();

                // Interrupt 
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                setProgress(1200);
                // This loop uses the counter reset before the interrupt check above, since no
                // reset sits between them. It ends when ProcessNoCites returns true or LoopCheck
                // returns false.
                while (!ProcessNoCites() && LoopCheck("ProcessNoCites"))
                {
                }

                setProgress(1400);
                // ROECheck runs twice per turn: here, before support and threat defence, and again
                // after production. That way it also covers whatever the later steps changed.
                ROECheck();

                // Interrupt
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                // Support for enemy captures
                setProgress(1800);
                // Only m_enemy_caps is given support missions in this method; m_neutral_caps is
                // never passed. Support runs twice: here, before threat defence, and again just
                // before ProcessEnemyCaptures.
                RunSupportMissions(m_enemy_caps);

                // 3. HANDLE DEFENSE TO THREATS - both general and against capture missions
                setProgress(2000);
                ResetLoopCounter();

                // Interrupt
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                // The first reaction pass takes 0, and the pass near the end of the turn takes
                // MAX_UINT_ID. Each argument should stay with its position in the turn.
                while (!EngageReactions(0) && LoopCheck("EngageReactions"))
                {
                }

                // Interrupt
                setProgress(2200);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                // 4.2 Set the game for updates
                PrepareForTurn();

                // Interrupt
                setProgress(2400);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                // 4.3 Handle Satellites
                ResetLoopCounter();
                while (!ProcessSatellites() && LoopCheck("ProcessSatellites"))
                {
                }

                // Interrupt
                setProgress(2500);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                // 4.5 Handle Exploration
                ResetLoopCounter();
                while (!ProcessExploration() && LoopCheck("ProcessExploration"))
                {
                }

                // Interrupt
                setProgress(3000);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                // 4.8 Handle Submarines Specifically
                ResetLoopCounter();
                while (!ProcessSubs() && LoopCheck("ProcessSubs"))
                {
                }

                // Interrupt
                setProgress(3100);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                // 4.9 Handle Regicide Specifically
                ResetLoopCounter();
                while (!ProcessRegicide() && LoopCheck("ProcessRegicide"))
                {
                }

                // Interrupt
                setProgress(3150);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                // Support for enemy captures
                RunSupportMissions(m_enemy_caps);

                // 4.95 Handle Enemy Capture Missions
                setProgress(3400);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                ResetLoopCounter();
                while (!ProcessEnemyCaptures() && LoopCheck("ProcessEnemyCaptures"))
                {
                }

                // Interrupt
                setProgress(4000);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                // 4.96 Handle Neutral Capture Missions
                ResetLoopCounter();
                while (!ProcessNeutralCaptures() && LoopCheck("ProcessNeutralCaptures"))
                {
                }

                setProgress(5000);
                // No interrupt check comes before ActionEvaluation. Once neutral captures finish,
                // it always runs.
                ActionEvaluation();

                // 5.1 Process all unassigned units
                setProgress(6000);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                ResetLoopCounter();
                // Unassigned units are handled only after every mission step above, from
                // satellites through neutral captures, has run.
                while (!ProcessUnassigned() && LoopCheck("ProcessUnassigned"))
                {
                }

                // 7.1 Carriers
                setProgress(7000);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                ResetLoopCounter();
                while (!ProcessCarriers() && LoopCheck("ProcessCarriers"))
                {
                }

                // 7.3 Process Engineers
                setProgress(7200);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                ResetLoopCounter();
                while (!ProcessEngineering() && LoopCheck("ProcessEngineering"))
                {
                }

                // 7.5 Process Missiles
                setProgress(7500);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                ResetLoopCounter();
                while (!ProcessMissiles() && LoopCheck("ProcessMissiles"))
                {
                }

                // 7.9 Production
                setProgress(7800);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                ResetLoopCounter();
                // Production is the last processing loop. It comes after every unit step,
                // carriers, engineering and missiles included.
                while (!ProcessProduction() && LoopCheck("ProcessProduction"))
                {
                }

                // Interrupt
                setProgress(8500);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                // 12 Go through processed units, effect ROE
                ROECheck();

                // 14 Handle Defense to new bases and other improvements
                setProgress(9000);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                ResetLoopCounter();
                // This second reaction pass comes after production and the second ROECheck. It
                // therefore sees the state those steps leave behind.
                while (!EngageReactions(MAX_UINT_ID) && LoopCheck("EngageReactions"))
                {
                }

                // Interrupt
                setProgress(9500);
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                // 18 Explore Update - in case we missed any new squares above
                EarlyExploreCheck();
                // This line is reached only if no interrupt check fired and no step threw.
                elogger_.info("Ending Turn");
            }
            catch (Exception e)
            {
                // Any exception from a step is logged to the diagnostic logger and then rethrown
                // with "throw;". The caller still gets it with its original stack trace, and the
                // rest of the turn is skipped.
                elogger_.info(e);
                throw;
            }
        }
    }
}
