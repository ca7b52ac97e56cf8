/*
 * Runs one Expand AI seat through the Tactical, GroupManager, Admiral and WingCmdr helpers. It
 * reacts to game events and drives each turn through those helpers in a fixed order, reporting
 * progress as it goes. If any player starts with buy points, turn one only spends this player's
 * buy points and sets city production to IN with 0. Group setup and unit registration then wait
 * until turn two. State is saved by encodeInternal and rebuilt by the buffer constructor, which
 * must read the parts back in the order they were written.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.util.xml;

using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.ai.common.proc;
using com.zennedex.empire.ai.common.cevent;
using com.zennedex.empire.common.util.log;
using com.zennedex.empire.ai.expand.airforce;
using com.zennedex.empire.ai.expand.group;
using com.zennedex.empire.common.util.loops;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.ai.common.player;

namespace com.zennedex.empire.ai.expand.player {
   public class ExpandPlayer : AIPlayerData {
      private readonly CDLLHints hints_;
      internal readonly GroupManager groups_;
      internal readonly Admiral admiral_;
      private readonly WingCmdr wingCmdr_;
      private readonly Tactical tactical_;

      public readonly LoopCheck loopCheck_;

      public readonly CSubLog elogger_ = null;


      public ExpandPlayer(int position, string pname, string logpath, string logname, CDLLHints hints, 
                              AIEventInterfaceI aiEvent,
                              AICommandInterfaceI command, AIQueryI query, AICheatI cheat, int logLevel)
         : base(position,logpath, logname, aiEvent, command,query, cheat, logLevel) {
         
         elogger_ = new CSubLog("Expand Player:"+Convert.ToString(position),realLog_);

         elogger_.info("D Logger Log Open: "+logpath+" "+logname);
         elogger_.info(pname+" waking up");
         aiLogging_ = true;
         hints_ = hints.copy();
         pname_ = pname;

         tactical_ = new Tactical(this);
         groups_ = new GroupManager(this);
         admiral_ = new Admiral(this);
         wingCmdr_ = new WingCmdr(this);
         loopCheck_ = new LoopCheck(1,elogger_);

         // The IMMUNE hint is read as a boolean string; when true, the cheat interface makes this
         // position immune to drain.
         if (EncodeUtil.fromBoolString(hints_.hints_[AIPlayerData.IMMUNE].getValue())) {
            cheat_.immuneToDrain(position_);
         }
         elogger_.info("Expand Player Awake!");
      }

      private const String NOT_READY_STRAT_ATTR = "NRS";
      /// <summary>
      /// Set by gameStateReceived when any player has buy points at the start; while true,
      /// preGameAddUnit ignores every unit. It is cleared on turn two and saved under the NRS
      /// attribute.
      /// </summary>
      public bool notReadyForStrategy_ = false;

      // The Main Entry Point for doing a turn.
      protected override void runTurn() {
         // Exceptions are logged and rethrown with a bare throw, so the caller still gets the
         // original stack trace.
         try {
            elogger_.info("Prepare for Running Turn");
            //Prep the turn.  if not prepare turn, skip
            if (pollAllEvents()) {
               // When pollAllEvents returns true, the turn is held with ackHold and no other step
               // runs.
               ackHold();
               return;
            }

            elogger_.info("Running Turn "+Convert.ToString(curturn_));

            if (curturn_ == 1 && !notReadyForStrategy_) {
               groups_.turnOne();
            } else if (curturn_ == 2 && notReadyForStrategy_) {
               // The flag must be cleared before the loop, because preGameAddUnit returns at once
               // while it is set; otherwise none of the units_ would be registered.
               notReadyForStrategy_ = false;
               groups_.turnOne();
               foreach (CUnit unit in units_) {
                  preGameAddUnit(unit);
               }
            }

            // Progress climbs from 500 to 9500 as each stage of the turn finishes.
            setProgress(500);

            doBuypoints(); // Do this after groupmanagerturnone

            setProgress(1000);

            // In the buy-point turn, every city owned here is set to IN with 0 and the whole
            // update pipeline is skipped. Otherwise the wing commander calibrates, then tactical,
            // groups, admiral and wings update in that order.
            if (curturn_ == 1 && notReadyForStrategy_) {
               // Shutdown Production for a turn
               foreach (CProducerUnit pu in cities_) {
                  if (pu.owner_ == position_) {
                     setProduction(pu.gid_, "IN", 0);
                  }
               }
            } else {
               wingCmdr_.calibrate();
               setProgress(2000);


               tactical_.update();

               setProgress(3500);

               groups_.update();

               setProgress(5000);

               admiral_.update();

               setProgress(7500);

               wingCmdr_.update();

               setProgress(9500);
            }
         } catch (Exception e) {
            elogger_.info(e);
            throw;
         }
      }

      public override void processEvent(CGameEvent ge, CSubLog logger) {
         elogger_.info("Got Event:"+ge.type_);
         switch (ge.type_) {

            case "STE":
               base.processEvent(ge, logger);
               CStartTurn ste = (CStartTurn)ge;
               elogger_.info("Cur Turn : "+Convert.ToString(ste.turn_));
               // Units sent with the start-of-turn event are registered here, but preGameAddUnit
               // drops them while notReadyForStrategy_ is set.
               if (ste.unitAdds_ != null) {
                  foreach (CUnit unit in ste.unitAdds_) {
                     preGameAddUnit(unit);
                  }
               }
               break;
            case "NUE":
               base.processEvent(ge, logger);
               CUnit nunit = ge.unit_;
               // Only new CI units owned by this position reach the group manager, reported with
               // status true.
               bool isCity = nunit.owner_ == position_ && nunit.utype_ == "CI";
               if (isCity) {
                  groups_.cityStatus(nunit.gid_, nunit.getLoc(), true);
               }
               break;
            case "DOE": {
                  // The unit is looked up and the managers notified before the base handler sees
                  // the event. An owned CI is reported with status false, and an owned FI is
                  // removed from the wing commander.
                  CUnit unit = getObjectById(ge.gid_);
                  bool city = unit.utype_ == "CI" && unit.owner_ == position_;
                  bool wing = unit.utype_ == "FI" && unit.owner_ == position_;
                  if (city) {
                     groups_.cityStatus(ge.gid_, unit.getLoc(), false);
                  }
                  if (wing) {
                     wingCmdr_.removeWing(ge.gid_);
                  }
                  base.processEvent(ge, logger);
                  break;
               }
            default:
               base.processEvent(ge, logger);
               break;
         }
      }

      // East Players will have some free buy points
      // This will set the mode for the first turn
      protected override void gameStateReceived() {
         // Positive buy points for any player, not only this one, switch on buy-point mode; the
         // scan stops at the first match.
         for (int i = 0; i < players_.Count; i++) {
            if (players_[i].buypoints_ > 0) {
               notReadyForStrategy_ = true;

               return;
            }
         }
      }

      // Some units we get before prepare turn (game start)
      private void preGameAddUnit(CUnit unit) {
         if (notReadyForStrategy_) return;
         CLoc loc = unit.getLoc();
         // IN joins the group for its land mass id, TR and DE join the admiral's navy for their
         // sea mass id, and FI becomes a wing; other types are ignored.
         switch (unit.utype_) {
            case "IN": {
                  int landId = cheat_.getLandMassId(position_, loc);
                  elogger_.info("Adding Inf "+Convert.ToString(unit.gid_)+" to group "+Convert.ToString(landId));
                  groups_.addUnit(landId, unit);
                  break;
               }

            case "TR": {
                  int seaId = cheat_.getSeaMassId(position_, loc);
                  elogger_.info("Adding TR "+Convert.ToString(unit.gid_)+" to navy "+Convert.ToString(seaId));
                  admiral_.addUnit(seaId, unit);
                  break;
               }

            case "DE": {
                  int seaId = cheat_.getSeaMassId(position_, loc);
                  elogger_.info("Adding DD "+Convert.ToString(unit.gid_)+" to navy "+Convert.ToString(seaId));
                  admiral_.addUnit(seaId, unit);
                  break;
               }

            case "FI":
               wingCmdr_.addWing(unit.gid_);
               break;

            default:
               break;
         }
      }

      
      public override void encodeInternal(CEncodedObjectOutputBufferI output) {
         encodeAttr(output);
         // The write order here is attributes, the NRS flag, children, hints, tactical, groups,
         // admiral, then wings. The restore constructor reads in the same order, so both must
         // change together.
         output.addAttr(NOT_READY_STRAT_ATTR, EncodeUtil.makeBoolString(notReadyForStrategy_));
         encodeChildren(output);
         hints_.encode(output);
         tactical_.encode(output);
         groups_.encode(output);
         admiral_.encode(output);
         wingCmdr_.encode(output);
      }


      public ExpandPlayer(int position, Dictionary<string, string> caMap,
                  CEncodedObjectInputBufferI bin, string logpath, string logname, 
                  AIEventInterfaceI aiEvent, AICommandInterfaceI command,
                  AIQueryI query, AICheatI cheat, int logLevel)
         : base(position, logpath, logname, caMap, bin, aiEvent, command, query, cheat, logLevel) {

            elogger_ = new CSubLog("ExpandPlayer:"+Convert.ToString(position),realLog_);
            elogger_.info("D Logger Log Open: "+logpath+" "+logname);
            elogger_.info("Position "+Convert.ToString(position)+" waking up.");

            // A save without the NRS attribute leaves the flag false.
            if (caMap.ContainsKey(NOT_READY_STRAT_ATTR)) notReadyForStrategy_ = EncodeUtil.fromBoolString(caMap[NOT_READY_STRAT_ATTR]);
         aiLogging_ = true;

         hints_ = new CDLLHints(bin);
         tactical_ = new Tactical(this, bin);
         groups_ = new GroupManager(this, bin);
         admiral_ = new Admiral(this, bin);
         wingCmdr_ = new WingCmdr(this, bin);
         loopCheck_ = new LoopCheck(1, elogger_);
         if (EncodeUtil.fromBoolString(hints_.hints_[AIPlayerData.IMMUNE].getValue())) {
            cheat_.immuneToDrain(position_);
         }
      }



      public override void aiRestored(CStateEvent cse) {
         elogger_.info("Restored started");
         base.aiRestored(cse);
         elogger_.info("Restored done");

         elogger_.info(pname_+" is now self aware.");
      }

      // This essentially same as default, add some if you need them
      //
      public static CDLLHints getHints() {
         // Builds a new hint set holding the general name, drain-immunity and general name file
         // entries, which the factory and constructors later read.
         CDLLHints hints = new CDLLHints(
                                    new CDLLInfo("Expand", "Expanding AI",
                                       "AI attempt to expand as fast as possible", "1.0"));

         hints.addInfo(getGeneralNameHint());
         hints.addInfo(getImuuneDrainHint());
         hints.addInfo(AIPlayerData.getGeneralFileNameHint());
         return hints;
      }
      
      

      // 
      // Handle the buying of points
      //
      private void doBuypoints() {
         // Runs only on turn one, when this position has nonzero buy points and at least one city,
         // since cities_[0] anchors every placement.
         if (!(curturn_ == 1 && players_[position_].buypoints_ != 0 && cities_.Count != 0)) return;
         try { // SO we don't crash the whole game...
            // bp makes IN the first pick only once; bt alternates TR and DE; bf alternates FI and
            // IN once ships no longer fit.
            bool bp = false;
            bool bt = false;
            bool bf = false;
            HashSet<string> placements = new HashSet<string>();
            while (players_[position_].buypoints_ > 0) {
               int bpCount = players_[position_].buypoints_;
               String buy = null;

               // Each pass re-reads the balance and buys CI whenever it is affordable. Example: if
               // CI is too dear but IN, TR and DE all fit, the passes buy IN, TR, DE, TR and so
               // on. When no ship fits, FI and IN alternate, or IN alone is bought when FI is
               // absent or too dear.
               if (query_.unitQuery("CI").buypoints() <= bpCount) {
                  buy = "CI";
               } else {
                  if (!bp && query_.unitQuery("IN").buypoints() <= bpCount) {
                     bp = true;
                     buy = "IN";
                  }
               }
               if (buy == null) {
                  if (!bt && query_.unitQuery("TR").buypoints() <= bpCount) {
                     buy = "TR";
                     bt = true;
                  } else if (query_.unitQuery("DE").buypoints() <= bpCount) {
                     buy = "DE";
                     bt = false;
                  }
               }

               if (buy == null) {
                  if (!bf && query_.unitQuery("FI") != null && 
                          query_.unitQuery("FI").buypoints() <= bpCount) {
                     bf = true;
                     buy = "FI";
                  } else if (query_.unitQuery("IN").buypoints() <= bpCount) {
                     bf = false;
                     buy = "IN";
                  }
               }

               // When nothing fits the remaining balance, the method returns without logging BP
               // Done.
               if (buy == null) return; // Nothing?? return

               // we have a code place it

               CLoc loc;
               loc = cities_[0].getLoc(); // If city 0 and city 1 have the same place we are hosed anyway
               // CI goes to the first unused neighbour of the first city, scanning directions 0 to
               // 7 at range 1, then range 2 and outward. placements keeps each chosen key, so a
               // second CI this turn takes the next free spot. Every other type is placed on the
               // first city itself.
               if (buy.Equals("CI")) {
                  CLoc cityLoc = loc;
                  CLoc spot = null; // Reset the anchor

                  for (int range = 1; spot == null; range++) { // Go out from anchor until we find a spot
                     for (int dir = 0; dir < 8; dir++) {
                        CLoc newLoc = mapUtil_.getLocationFromDir(cityLoc, dir, range);
                        if (newLoc != null && !placements.Contains(newLoc.getKey())) {
                           placements.Add(newLoc.getKey());
                           spot = newLoc;
                           break;
                        }
                     }
                  }
                  loc = spot;
               }
               elogger_.info("Trying To Buy "+buy);
               placeBPUnit(buy, loc);
               // The while condition reads buypoints_ back from players_ after each placement, and
               // buying stops once it is no longer positive.
               elogger_.info("BP Now: "+Convert.ToString(players_[position_].buypoints_));
            }
         } catch (Exception e) {
            // An exception ends buying for this turn after it is logged, instead of reaching
            // runTurn.
            elogger_.info(e);
            return;
         }

         elogger_.info("BP Done");
      }

   }
}
