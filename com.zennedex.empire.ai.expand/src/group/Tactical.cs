/*
 * Each turn, attacks freshly spotted units with own units on the eight neighbouring locations. For
 * every spot seen this turn, getTacticalAttacker picks an adjacent IN or DE unit, standing alone
 * or carried by a CI host, that has moves and can fight the spot's type. update orders it onto the
 * spot's location and repeats until the spot is gone, no attacker remains, moves stop falling or
 * the loop check ends it. The class keeps no state, so it encodes as an empty TACT element.
 */
using System.Collections.Generic;
using com.zennedex.empire.ai.expand.player;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.game.map;
using System;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.ai.expand.group {
  public class Tactical {
    private readonly ExpandPlayer player_;

    public const string TAG = "TACT";

    public Tactical(ExpandPlayer player) {
      player_ = player;
    }

    public void encode(CEncodedObjectOutputBufferI output) {
      output.openObject(TAG);
      output.objectEnd();
    }

    public Tactical(ExpandPlayer player, CEncodedObjectInputBufferI bin) {
      player_ = player;
      bin.nextTag(TAG);
      bin.endTag(TAG);
    }

    public void update() {
      try {
        // Keys are copied so that spotMap_ can change while the attacks resolve.
        List<uint> slist = new List<uint>(player_.spotMap_.Keys);
        for (int i = 0; i < slist.Count; i++) {
          CUnit spot = player_.getSpot(slist[i]);
          if (spot == null)
            continue;
          if (spot.turn_ < player_.curturn_)
            continue;
          CLoc sLoc = spot.getLoc();
          CUnit attacker = getTacticalAttacker(sLoc, spot.utype_);
          int attackerMoves = 0;

          if (attacker != null) {
            player_.loopCheck_.reset(Convert.ToString(attacker.gid_), attacker.rmvs_);
            attackerMoves = attacker.rmvs_;
          }
          while (spot != null && attacker != null && player_.loopCheck_.loopCheck()) {
            String res = player_.setAndExecuteUnitOrder(attacker.gid_, new COrder("MI2", sLoc));
            spot = player_.getSpot(slist[i]);
            if (spot == null)
              break;
            attacker = getTacticalAttacker(sLoc, spot.utype_);
            if (attacker != null) {
              // If the chosen attacker's remaining moves did not drop, for example still 3 after
              // the order, the attack is logged as failed and abandoned.
              if (attackerMoves == attacker.rmvs_) {
                player_.elogger_.info("Tactical Failed on " + (String.IsNullOrEmpty(res) ? "null" : res));
                break;
              }
              attackerMoves = attacker.rmvs_;
            }
          }
        }
      } catch (Exception e) {
        player_.elogger_.info(e);
      }
    }

    private CUnit getTacticalAttacker(CLoc sLoc, String sutype) {
      // Checks the eight neighbours in direction order and returns the first match; a CI host's
      // cargo is searched in list order.
      for (int j = 0; j < 8; j++) {
        CLoc loc = player_.mapUtil_.getLocationFromDir(sLoc.x, sLoc.y, j, 1);
        if (loc == null)
          continue;
        CUnit host = player_.getHostAtLoc(loc, "L", 0);
        if (host == null)
          continue;
        if (host.owner_ != player_.position_)
          continue;
        if (host.utype_ == "IN") {
          if (host.rmvs_ > 0 && host.entry_.canMoveCombat(sutype)) {
            return host;
          }
        }
        if (host.utype_ == "DE") {
          if (host.rmvs_ > 0 && host.entry_.canMoveCombat(sutype)) {
            return host;
          }
        }
        if (host.utype_ == "CI") {
          for (int ci = 0; ci < host.cunits_.Count; ci++) {
            CUnit cargo = player_.getUnit(host.cunits_[ci]);
            if (cargo.utype_ == "IN") {
              if (cargo.rmvs_ > 0 && cargo.entry_.canMoveCombat(sutype))
                return cargo;
            }
            if (cargo.utype_ == "DE") {
              if (cargo.rmvs_ > 0 && cargo.entry_.canMoveCombat(sutype))
                return cargo;
            }
          }
        }
      }
      return null;
    }
  }
}
