/*
 * Defines a fixed set of named mission types as static instances. Each instance gets a sequential
 * value_ and is registered under its desc_ string, so getType can find the instance again from a
 * saved name.
 */
using System;
using System.Collections.Generic;

namespace com.zennedex.empire.ai.standard.defs {
    public class SAIMTypes {
        /// <summary>
        /// Static field initializers run in textual order, so nextValue_ and types_ must stay
        /// declared above the instances. If they moved below, the constructor would find types_
        /// still null.
        /// </summary>
        private static int nextValue_ = 0;
        public readonly int value_;
        public readonly string desc_;
        private static readonly Dictionary<String, SAIMTypes> types_ = new Dictionary<string, SAIMTypes>();

        /// <summary>
        /// Takes the next number and registers the new instance. Dictionary.Add throws
        /// ArgumentException if desc is already registered, so two types can never share a name.
        /// </summary>
        public SAIMTypes(string desc) {
            desc_ = desc;
            value_ = nextValue_++;
            types_.Add(desc_, this);
        }

        /// <summary>
        /// Returns null for an unknown name. A null name makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public static SAIMTypes getType(String desc) {
            if (types_.ContainsKey(desc))
                return types_[desc];
            return null;
        }

        /// <summary>
        /// value_ follows declaration order: SAI_RED_PRIORITY is 0, SAI_ENEMY_CAP_ATT is 1, and so
        /// on. Inserting a line renumbers every type after it, but ProductionAssignment saves
        /// desc_, which does not change.
        /// </summary>
        public static readonly SAIMTypes SAI_RED_PRIORITY = new SAIMTypes("SAI_RED_PRIORITY");
        public static readonly SAIMTypes SAI_ENEMY_CAP_ATT = new SAIMTypes("SAI_ENEMY_CAP_ATT");
        public static readonly SAIMTypes SAI_NEUTRAL_CAP_ATT = new SAIMTypes("SAI_NEUTRAL_CAP_ATT");
        public static readonly SAIMTypes SAI_ENEMY_CAP_TR = new SAIMTypes("SAI_ENEMY_CAP_TR");
        public static readonly SAIMTypes SAI_ENEMY_CAP_ATT4TR = new SAIMTypes("SAI_ENEMY_CAP_ATT4TR");
        public static readonly SAIMTypes SAI_NEUTRAL_CAP_TR = new SAIMTypes("SAI_NEUTRAL_CAP_TR");
        public static readonly SAIMTypes SAI_NEUTRAL_CAP_ATT4TR = new SAIMTypes("SAI_NEUTRAL_CAP_ATT4TR");
        public static readonly SAIMTypes SAI_YELLOW_PRIORITY = new SAIMTypes("SAI_YELLOW_PRIORITY");
        public static readonly SAIMTypes SAI_ENEMY_CAP_AIR_SUPPORT = new SAIMTypes("SAI_ENEMY_CAP_AIR_SUPPORT");
        public static readonly SAIMTypes SAI_ENEMY_CAP_LAND_SUPPORT_4TR = new SAIMTypes("SAI_ENEMY_CAP_LAND_SUPPORT_4TR");
        public static readonly SAIMTypes SAI_ENEMY_CAP_LAND_SUPPORT = new SAIMTypes("SAI_ENEMY_CAP_LAND_SUPPORT");
        public static readonly SAIMTypes SAI_ENEMY_CAP_SEA_SUPPORT = new SAIMTypes("SAI_ENEMY_CAP_SEA_SUPPORT");
        public static readonly SAIMTypes SAI_EXPLORE_DEPRICATED = new SAIMTypes("SAI_EXPLORE_DEPRICATED");
        public static readonly SAIMTypes SAI_TRANSIT = new SAIMTypes("SAI_TRANSIT");
        public static readonly SAIMTypes SAI_GREEN_PRIORITY = new SAIMTypes("SAI_GREEN_PRIORITY");
        public static readonly SAIMTypes SAI_CARRIER_GROUP = new SAIMTypes("SAI_CARRIER_GROUP");
        public static readonly SAIMTypes SAI_LAND_EXPLORE = new SAIMTypes("SAI_LAND_EXPLORE");
        public static readonly SAIMTypes SAI_SATELLITE_WATCH = new SAIMTypes("SAI_SATELLITE_WATCH");
        public static readonly SAIMTypes SAI_SATELLITE_EXPLORE = new SAIMTypes("SAI_SATELLITE_EXPLORE");
        public static readonly SAIMTypes SAI_RES_FACILITY = new SAIMTypes("SAI_RES_FACILITY");
        public static readonly SAIMTypes SAI_SUPPLY_UNIT = new SAIMTypes("SAI_SUPPLY_UNIT");
        public static readonly SAIMTypes SAI_ENGINEER = new SAIMTypes("SAI_ENGINEER");
        public static readonly SAIMTypes SAI_CARRIER = new SAIMTypes("SAI_CARRIER");
        public static readonly SAIMTypes SAI_PORT = new SAIMTypes("SAI_PORT");
        public static readonly SAIMTypes SAI_BASE = new SAIMTypes("SAI_BASE");
        public static readonly SAIMTypes SAI_FORT = new SAIMTypes("SAI_FORT");
        public static readonly SAIMTypes SAI_MISSILE = new SAIMTypes("SAI_MISSILE");
        public static readonly SAIMTypes SAI_NUKE = new SAIMTypes("SAI_NUKE");
        public static readonly SAIMTypes SAI_SUB = new SAIMTypes("SAI_SUB");
        public static readonly SAIMTypes SAI_REGICIDE_UNIT = new SAIMTypes("SAI_REGICIDE_UNIT");
        public static readonly SAIMTypes SAI_CITY = new SAIMTypes("SAI_CITY");

        public static readonly SAIMTypes SAI_EX_LAND = new SAIMTypes("SAI_EX_LAND");
        public static readonly SAIMTypes SAI_EX_SEA = new SAIMTypes("SAI_EX_SEA");
        public static readonly SAIMTypes SAI_EX_AIR = new SAIMTypes("SAI_EX_AIR");

        public static readonly SAIMTypes SAI_EX_GROUND = new SAIMTypes("SAI_EX_GROUND");

        /// <summary>
        /// Declared last, after 35 other types, so its value_ is 35.
        /// </summary>
        public static readonly SAIMTypes SAI_NONE = new SAIMTypes("SAI_NONE");
    }
}
