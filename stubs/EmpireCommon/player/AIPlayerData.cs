// Stand-in for the game's SDK: the framework both players extend. It keeps the player's view of the
// game from the game's events and is the player's one way to the game.
using System;
using System.Collections.Generic;
using System.IO;
using com.zennedex.empire.ai.common.cevent;
using com.zennedex.empire.ai.common.proc;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.util.log;
using com.zennedex.empire.common.util.random;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.ai.common.player {
   public abstract class AIPlayerData : AIPlayer {
      public const string GENERAL_NAME = "GENERAL_NAME";
      public const string GENERAL_FILE_NAME = "GENERAL_FILE_NAME";
      public const string IMMUNE = "IMMUNE";

      private const string TURN_ATTR = "APDTURN";
      private const string NAME_ATTR = "APDNAME";
      private const string SPOTS_TAG = "APDSPOTS";
      private const string SPOT_TAG = "APDSPOT";

      public int position_;
      public int curturn_;
      public AICheatI cheat_;
      public AIQueryI query_;
      public CMapUtil mapUtil_;
      public List<CPlayerInfo> players_ = new List<CPlayerInfo>();
      /// <summary>Own units, cities not included.</summary>
      public List<CUnit> units_ = new List<CUnit>();
      public List<CProducerUnit> cities_ = new List<CProducerUnit>();
      /// <summary>Foreign units the player knows of.</summary>
      public List<CUnit> spots_ = new List<CUnit>();
      public Dictionary<uint, CUnit> spotMap_ = new Dictionary<uint, CUnit>();

      protected string pname_;
      protected bool aiLogging_;
      protected CRealLog realLog_;
      protected CGameMap map_;
      protected CMTRandom random_ = new CMTRandom();
      protected CGameRules gameRules_ = new CGameRules();
      protected int unitsBeforeDrain_;

      private readonly AIEventInterfaceI event_;
      private readonly AICommandInterfaceI command_;
      private readonly CSubLog logger_;
      private List<CUnit> savedSpots_ = new List<CUnit>();

      protected AIPlayerData(int position, string logpath, string logname, AIEventInterfaceI aiEvent,
                             AICommandInterfaceI command, AIQueryI query, AICheatI cheat, int logLevel) {
         position_ = position;
         event_ = aiEvent;
         command_ = command;
         query_ = query;
         cheat_ = cheat;
         realLog_ = new CRealLog(logpath, logname);
         logger_ = new CSubLog("AIPlayerData:" + Convert.ToString(position), realLog_);
      }

      /// <summary>The reload form: caMap holds the attributes of the player's start tag, and bin
      /// stands on it.</summary>
      protected AIPlayerData(int position, string logpath, string logname, Dictionary<string, string> caMap,
                             CEncodedObjectInputBufferI bin, AIEventInterfaceI aiEvent, AICommandInterfaceI command,
                             AIQueryI query, AICheatI cheat, int logLevel)
         : this(position, logpath, logname, aiEvent, command, query, cheat, logLevel) {
         curturn_ = EncodeUtil.parseInt(caMap[TURN_ATTR]);
         if (caMap.ContainsKey(NAME_ATTR)) pname_ = caMap[NAME_ATTR];
         bin.nextTag(SPOTS_TAG);
         if (bin.hasChildren()) {
            bin.firstChild();
            while (!bin.reachedEndTag(SPOTS_TAG)) {
               bin.nextTag(SPOT_TAG);
               savedSpots_.Add(decodeSpot(bin.getAttributes()));
               bin.endTag(SPOT_TAG);
            }
         }
         bin.endTag(SPOTS_TAG);
      }

      protected abstract void runTurn();

      public override void playTurn() {
         runTurn();
      }

      /// <summary>Called once the game's state ("GSE") is in the view.</summary>
      protected virtual void gameStateReceived() {
      }

      // ---- the view ----

      public virtual void processEvent(CGameEvent ge, CSubLog logger) {
         switch (ge.type_) {
            case "GSE": {
                  CStateEvent cse = (CStateEvent)ge;
                  takeState(cse);
                  gameStateReceived();
                  // Own objects and sightings come in as new units, so the player sees each once.
                  foreach (CUnit u in cse.units_) processEvent(newUnitEvent(u), logger);
                  foreach (CUnit u in cse.spots_) processEvent(newUnitEvent(u), logger);
                  break;
               }
            case "STE": {
                  CStartTurn ste = (CStartTurn)ge;
                  curturn_ = ste.turn_;
                  unitsBeforeDrain_ = ste.unitsBeforeDrain_;
                  if (ste.unitAdds_ != null) {
                     foreach (CUnit u in ste.unitAdds_) {
                        if (getObjectById(u.gid_) == null) addOwn(u);
                     }
                  }
                  break;
               }
            case "NUE": {
                  CUnit u = ge.unit_;
                  if (u.owner_ == position_) {
                     if (getObjectById(u.gid_) == null) addOwn(u);
                  } else if (spotMap_.ContainsKey(u.gid_)) {
                     refreshSpot(spotMap_[u.gid_], u);
                  } else {
                     addSpot(u);
                  }
                  break;
               }
            case "DOE": {
                  CUnit u = getObjectById(ge.gid_);
                  if (u == null) break;
                  if (spotMap_.ContainsKey(ge.gid_)) removeSpot(u);
                  else if (u is CProducerUnit) removeCity((CProducerUnit)u);
                  else removeUnit(u);
                  break;
               }
            case "UUE": {
                  CUnit u = getObjectById(ge.cUpdate_.gid_);
                  if (u != null && ge.cUpdate_.updates_.ContainsKey("OW"))
                     u.owner_ = EncodeUtil.parseInt(ge.cUpdate_.updates_["OW"]);
                  break;
               }
            case "MLE":
               map_.update(ge.locInfo_);
               break;
            default:
               logger_.info("Unknown event " + ge.type_);
               break;
         }
      }

      private static CGameEvent newUnitEvent(CUnit u) {
         CGameEvent ge = new CGameEvent("NUE");
         ge.gid_ = u.gid_;
         ge.unit_ = u;
         return ge;
      }

      private void takeState(CStateEvent cse) {
         mapUtil_ = new CMapUtil(cse.w_, cse.h_, cse.hwrap_, cse.vwrap_);
         map_ = cse.map_;
         players_ = cse.players_;
         gameRules_ = cse.rules_;
         units_.Clear();
         cities_.Clear();
         spots_.Clear();
         spotMap_.Clear();
      }

      private void addOwn(CUnit u) {
         if (u is CProducerUnit) addCity((CProducerUnit)u);
         else addUnit(u);
      }

      private static void refreshSpot(CUnit known, CUnit seen) {
         known.owner_ = seen.owner_;
         known.utype_ = seen.utype_;
         known.entry_ = seen.entry_;
         known.loc_ = seen.loc_;
         known.host_ = seen.host_;
         known.cunits_ = seen.cunits_;
         known.dmg_ = seen.dmg_;
         known.level_ = seen.level_;
         known.stackLayer_ = seen.stackLayer_;
         known.turn_ = seen.turn_;
         known.inReentry_ = seen.inReentry_;
      }

      public virtual void addUnit(CUnit u) {
         units_.Add(u);
      }

      public virtual void removeUnit(CUnit u) {
         units_.RemoveAll(x => x.gid_ == u.gid_);
      }

      public virtual void addCity(CProducerUnit c) {
         cities_.Add(c);
      }

      public virtual void removeCity(CProducerUnit c) {
         cities_.RemoveAll(x => x.gid_ == c.gid_);
      }

      public virtual void addSpot(CUnit u) {
         spots_.Add(u);
         spotMap_[u.gid_] = u;
      }

      public virtual void removeSpot(CUnit u) {
         spots_.RemoveAll(x => x.gid_ == u.gid_);
         spotMap_.Remove(u.gid_);
      }

      /// <summary>Rebuilds the view after a reload: the game's state, then the sightings saved.</summary>
      public override void aiRestored(CStateEvent cse) {
         takeState(cse);
         curturn_ = cse.turn_;
         foreach (CUnit u in cse.units_) addOwn(u);
         foreach (CUnit u in savedSpots_) addSpot(u);
         savedSpots_.Clear();
      }

      // ---- the game's events and holds ----

      private void processQueuedEvents() {
         CGameEvent ge;
         while ((ge = event_.nextEvent(position_)) != null) processEvent(ge, logger_);
      }

      /// <summary>Processes every queued event; true when the game asks the player to hold.</summary>
      protected bool pollAllEvents() {
         processQueuedEvents();
         return event_.holdRequested(position_);
      }

      protected void ackHold() {
         event_.acknowledgeHold(position_);
      }

      protected void setProgress(uint progress) {
         event_.setProgress(position_, progress);
      }

      // ---- commands ----

      public string setUnitOrder(uint gid, COrder order) {
         return command_.setUnitOrder(position_, gid, order);
      }

      /// <summary>Carries out the standing order; the events it caused are in the view on return.</summary>
      public string executeUnitOrder(uint gid) {
         string result = command_.executeUnitOrder(position_, gid);
         processQueuedEvents();
         return result;
      }

      public string setAndExecuteUnitOrder(uint gid, COrder order) {
         string result = setUnitOrder(gid, order);
         if (result != "SS") return result;
         return executeUnitOrder(gid);
      }

      public void setProduction(uint gid, string utype, int option) {
         command_.setProduction(position_, gid, utype, option);
      }

      protected void disbandUnit(uint gid) {
         command_.disbandUnit(position_, gid);
      }

      protected void placeBPUnit(string utype, CLoc loc) {
         command_.placeBPUnit(position_, utype, loc);
      }

      // ---- look-ups ----

      public CUnit getUnit(uint gid) {
         return units_.Find(u => u.gid_ == gid);
      }

      public CProducerUnit getCity(uint gid) {
         return cities_.Find(c => c.gid_ == gid);
      }

      public CUnit getSpot(uint gid) {
         return spotMap_.ContainsKey(gid) ? spotMap_[gid] : null;
      }

      /// <summary>Any object the player knows: own unit, own city or sighting.</summary>
      public CUnit getObjectById(uint gid) {
         return getUnit(gid) ?? getCity(gid) ?? getSpot(gid);
      }

      private IEnumerable<CUnit> known() {
         foreach (CUnit u in cities_) yield return u;
         foreach (CUnit u in units_) yield return u;
         foreach (CUnit u in spots_) yield return u;
      }

      /// <summary>The uncarried unit at a square, on a level and layer.</summary>
      public CUnit getHostAtLoc(CLoc loc, string level, int index) {
         foreach (CUnit u in known()) {
            if (u.host_ == 0 && u.level_ == level && u.stackLayer_ == index && loc.areEqual(u.getLoc())) return u;
         }
         return null;
      }

      /// <summary>The hosts of a square: [0] submerged, [1] ground, [2] overflight, [3] orbit.</summary>
      protected CUnit[] getHostsAtLoc(CLoc loc) {
         return new CUnit[] { getHostAtLoc(loc, "U", 0), getHostAtLoc(loc, "L", 0), getHostAtLoc(loc, "L", 1),
                              getHostAtLoc(loc, "O", 0) };
      }

      public int getUnitLoad(CUnit unit) {
         return unit.cunits_.Count;
      }

      // ---- saving ----

      protected void encodeAttr(CEncodedObjectOutputBufferI output) {
         output.addAttr(TURN_ATTR, Convert.ToString(curturn_));
         if (pname_ != null) output.addAttr(NAME_ATTR, pname_);
      }

      protected void encodeChildren(CEncodedObjectOutputBufferI output) {
         output.openObject(SPOTS_TAG);
         foreach (CUnit s in spots_) {
            output.openObject(SPOT_TAG);
            output.addAttr("ID", Convert.ToString(s.gid_));
            output.addAttr("OW", Convert.ToString(s.owner_));
            output.addAttr("UT", s.utype_);
            output.addAttr("LOC", s.getLoc().getKey());
            output.addAttr("LV", s.level_);
            output.addAttr("SL", Convert.ToString(s.stackLayer_));
            output.addAttr("HO", Convert.ToString(s.host_));
            output.addAttr("DM", Convert.ToString(s.dmg_));
            output.addAttr("TN", Convert.ToString(s.turn_));
            output.addAttr("RE", EncodeUtil.makeBoolString(s.inReentry_));
            output.addAttr("CI", EncodeUtil.makeBoolString(s is CProducerUnit));
            output.objectEnd();
         }
         output.objectEnd();
      }

      private CUnit decodeSpot(Dictionary<string, string> a) {
         CUnit s = EncodeUtil.fromBoolString(a["CI"]) ? new CProducerUnit() : new CUnit();
         s.gid_ = EncodeUtil.parseUInt(a["ID"]);
         s.owner_ = EncodeUtil.parseInt(a["OW"]);
         s.utype_ = a["UT"];
         s.entry_ = query_.unitQuery(s.utype_);
         s.loc_ = CLoc.fromKey(a["LOC"]);
         s.level_ = a["LV"];
         s.stackLayer_ = EncodeUtil.parseUInt(a["SL"]);
         s.host_ = EncodeUtil.parseUInt(a["HO"]);
         s.dmg_ = EncodeUtil.parseInt(a["DM"]);
         s.turn_ = EncodeUtil.parseInt(a["TN"]);
         s.inReentry_ = EncodeUtil.fromBoolString(a["RE"]);
         return s;
      }

      // ---- statics ----

      public static CDLLHintInfo getGeneralNameHint() {
         return new CDLLHintInfo(GENERAL_NAME, "General Name", "Name of the player's commander", "NULL");
      }

      public static CDLLHintInfo getImuuneDrainHint() {
         return new CDLLHintInfo(IMMUNE, "Immune To Drain", "The player's units never drain", "FALSE");
      }

      public static CDLLHintInfo getGeneralFileNameHint() {
         return new CDLLFileValueHintInfo(GENERAL_FILE_NAME, "General Name File",
                                          "File of commander names, one a line", "NULL");
      }

      /// <summary>A random non-empty line of the file; null when there is no such file.</summary>
      public static string getRandomNameFromFile(string fileName) {
         if (string.IsNullOrEmpty(fileName) || fileName == "NULL" || !File.Exists(fileName)) return null;
         List<string> names = new List<string>();
         foreach (string line in File.ReadAllLines(fileName)) {
            if (line.Trim().Length > 0) names.Add(line.Trim());
         }
         if (names.Count == 0) return null;
         return names[new Random().Next(names.Count)];
      }
   }
}
