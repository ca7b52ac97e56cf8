/*
 * Drives the wing units of one direction slot each turn and records the id of their base city. For
 * each wing, update first finishes any pending order. Only a wing that is idle with moves left
 * tries to attack a spotted unit, and only one that still has moves after that heads toward base.
 * Retry loops are bounded by the player's loop check. The group encodes as a WG element with its
 * direction, its base id and one WI child per wing.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.common.util.xml;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.ai.expand.player;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.map;

namespace com.zennedex.empire.ai.expand.airforce {
  public class WingGroup {
    public readonly int dir_;

    public const string TAG = "WG";
    private const string DIR_ATTR = "DIR";

    /// <summary>
    /// Keyed by wing unit id; Dictionary.Add in addWing and in the decoder throws on a duplicate
    /// id.
    /// </summary>
    public readonly Dictionary<uint, WingInfo> wings_ = new Dictionary<uint, WingInfo>();

    /// <summary>
    /// 0 means no base, as set by setBase for a null city.
    /// </summary>
    public uint base_ = 0;

    private const string BASE_ATTR = "BSE";

    public WingGroup(int dir) {
      dir_ = dir;
    }

    public void addWing(WingInfo wi) {
      wings_.Add(wi.wid_, wi);
    }

    public void removeWing(uint wid) {
      if (wings_.ContainsKey(wid))
        wings_.Remove(wid);
    }

    public void setBase(CProducerUnit cpu) {
      if (cpu == null)
        base_ = 0;
      else
        base_ = cpu.gid_;
    }

    public void update(ExpandPlayer player) {
      // Iterates a copy of the keys, so wings_ can change while orders run without breaking the
      // enumeration.
      List<uint> locwings = new List<uint>(wings_.Keys);
      foreach (uint wid in locwings) {
        CUnit wing = player.getUnit(wid);
        if (!executeWingOrders(wing, player))
          continue;
        /*
         * First check if we can engage enemy units. If we can, move to engage,
         * otherwise go to base.
         */
        if (!engageEnemy(wing, player))
          continue;
        moveToBase(wing, player);
      }
    }

    private bool engageEnemy(CUnit wing, ExpandPlayer player) {
      if (wing.rmvs_ == 0)
        return false;
      // The loop check is keyed by the wing id and sized from its remaining moves, which caps how
      // many engage attempts run.
      player.loopCheck_.reset(Convert.ToString(wing.gid_), wing.rmvs_);
      CUnit engage = getClosestEngageable(wing, wing.rmvs_, player);
      while (engage != null && player.loopCheck_.loopCheck()) {
        player.elogger_.info("Wing unit " + wing + " will attempt to engage enemy unit " + engage);
        String res = player.setAndExecuteUnitOrder(wing.gid_, new COrder("MI2", engage.getLoc()));
        // UD and UDA end the attempt at once; the listed failure codes also reset the order to NO;
        // any other result searches again for a target while moves remain.
        switch (res) {
          case "UD":
          case "UDA":
            return false;
          case "MOR":
          case "PRE":
          case "NP":
          case "ROP":
          case "ROPED":
          case "NEP":
            player.setUnitOrder(wing.gid_,new COrder("NO"));
            return false;
          default:
            if (wing.rmvs_ == 0)
              return false;
            engage = getClosestEngageable(wing, wing.rmvs_, player);
            break;
        }
      }
      // True means moves are left, which lets update go on to moveToBase.
      return wing.rmvs_ > 0;
    }

    private CUnit getClosestEngageable(CUnit wing, int rng, ExpandPlayer player) {
      // Returns the first qualifying unit in player.spots_ order, without comparing matches: not a
      // city, one this wing can fight, within rng and on the same level.
      foreach (CUnit u in player.spots_) {
        if (u.entry_.isCity())
          continue;
        if (wing.entry_.canMoveCombat(u.utype_)) {
          if (player.mapUtil_.getLocRange(wing.getLoc(), u.getLoc()) <= rng)
            if (u.level_ == wing.level_)
              return u;
        }
      }
      return null;
    }

    private void moveToBase(CUnit wing, ExpandPlayer player) {
      if (wing.rmvs_ == 0)
        return;
      // When host_ is 0 the wing gets the HM order; otherwise it is routed toward the city whose
      // id is base_.
      if (wing.host_ == 0) {
        player.elogger_.info(wing + " going home");
        player.setUnitOrder(wing.gid_, new COrder("HM"));
        executeWingOrders(wing, player);
      } else {
        player.elogger_.info("Checking Wing Base");
        CProducerUnit baseCity = player.getCity(base_);
        if (baseCity == null)
          return;
        player.elogger_.info("Checking Wing Base : " + baseCity);
        int rangeToBase = player.mapUtil_.getLocRange(baseCity.getLoc(), wing.getLoc());
        // With mvr 4 and mvs 5, reach is 20, so a base at range 20 or less is targeted directly.
        int reach = wing.entry_.mvr() * wing.entry_.mvs();
        player.elogger_.info("Rng: " + Convert.ToString(rangeToBase) + "  Wd: " + Convert.ToString(reach));
        if (rangeToBase == 0)
          return;
        CLoc loc = null;
        if (rangeToBase <= reach)
          loc = baseCity.getLoc();
        else {
          loc = findNextLocToBase(baseCity.getLoc(), wing.getLoc(), reach);
        }
        if (loc != null) {
          player.elogger_.info("Setting orders " + wing + " to move to " + loc);
          String res = player.setUnitOrder(wing.gid_, new COrder("MI2", new CLoc(loc)));
          player.elogger_.info("Order Code: " + wing.ord_.ordType_ + " Res: " + res);
          executeWingOrders(wing, player);
        }
      }
    }

    private CLoc findNextLocToBase(CLoc toLoc, CLoc fromLoc, int wdist) {
      return null;
    }

    private bool executeWingOrders(CUnit wing, ExpandPlayer player) {
      player.loopCheck_.reset(Convert.ToString(wing.gid_), wing.rmvs_);
      // Runs the current order repeatedly until it ends as NO, moves run out, or the loop check
      // stops it.
      while (wing.ord_.ordType_ != "NO" && wing.rmvs_ > 0 && player.loopCheck_.loopCheck()) {
        String res = player.executeUnitOrder(wing.gid_);
        player.elogger_.info("Ex Res: " + res);
        switch (res) {
          case "UD":
          case "UDA":
            return false;
          case "MOR":
          case "PRE":
          case "NP":
            player.setUnitOrder(wing.gid_, new COrder("NO"));
            return false;
        }
      }
      // True only when the wing is idle with moves left, which is the state update needs before it
      // engages.
      return wing.ord_.ordType_ == "NO" && wing.rmvs_ > 0;
    }

    public void encode(CEncodedObjectOutputBufferI output) {
      output.openObject(TAG);
      output.addAttr(DIR_ATTR, Convert.ToString(dir_));
      output.addAttr(BASE_ATTR, Convert.ToString(base_));
      foreach (WingInfo wi in wings_.Values) {
        wi.encode(output);
      }
      output.objectEnd();
    }

    public WingGroup(CEncodedObjectInputBufferI bin) {
      bin.nextTag(TAG);

      Dictionary<string, string> atts = bin.getAttributes();
      // A missing DIR or BSE attribute throws KeyNotFoundException from the dictionary indexer.
      dir_ = EncodeUtil.parseInt(atts[DIR_ATTR]);
      base_ = EncodeUtil.parseUInt(atts[BASE_ATTR]);
      if (bin.hasChildren()) {
        bin.firstChild();
        while (!bin.reachedEndTag(TAG)) {
          WingInfo wi = new WingInfo(bin);
          wings_.Add(wi.wid_, wi);
        }
      }
      bin.endTag(TAG);
    }
  }
}
