/*
 * Keeps eight WingGroups, one per direction slot 0 to 7, and gives each a base city chosen by its
 * direction from an origin city. calibrate sets origin_ to the first city when it is unset, sorts
 * the other cities into slots by folded distance, and then calls setBase on every group. update
 * lets each group drive its own wings. New wing ids go to the group with the fewest wings, and
 * removal is tried on all eight. encode and the decoding constructor write and read the groups as
 * one WING element.
 */
using System;
using com.zennedex.empire.ai.expand.player;
using com.zennedex.empire.common.util.xml;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.game.map;

namespace com.zennedex.empire.ai.expand.airforce {
  public class WingCmdr {
    public readonly ExpandPlayer player_;

    public const string TAG = "WING";

    /// <summary>
    /// Indexed by direction slot, and the slot index must match each group's dir_, because the
    /// decoding constructor places each group by that value.
    /// </summary>
    private readonly WingGroup[] wings_ = new WingGroup[8];
    /// <summary>
    /// Not encoded, so after decoding it is null and the next calibrate takes the first city as
    /// origin.
    /// </summary>
    public CLoc origin_ = null;

    public WingCmdr(ExpandPlayer player) {
      player_ = player;
      for (int i = 0; i < 8; i++)
        wings_[i] = new WingGroup(i);
    }

    public void encode(CEncodedObjectOutputBufferI output) {
      output.openObject(TAG);
      for (int i = 0; i < 8; i++)
        wings_[i].encode(output);
      output.objectEnd();
    }

    public WingCmdr(ExpandPlayer player, CEncodedObjectInputBufferI bin) {
      player_ = player;
      bin.nextTag(TAG);
      bin.firstChild();
      /**
       * Current limitation is that the WingGroup dir_ is the dir_ of the
       * assigned city from the city's base.
       */
      while (!bin.reachedEndTag(TAG)) {
        WingGroup wg = new WingGroup(bin);
        wings_[wg.dir_] = wg;
      }
      bin.endTag(TAG);
    }

    public void calibrate() {
      /*
       * Determine the direction that the cities are from the index airbase
       */
      if (origin_ == null || player_.cities_.Count == 0) {
        origin_ = null;
        if (player_.cities_.Count > 0)
          origin_ = player_.cities_[0].getLoc();
        else
          return;
      }
      CProducerUnit[] newbases = new CProducerUnit[8];
      foreach (CProducerUnit cpu in player_.cities_) {
        if (origin_.areEqual(cpu.getLoc()))
          continue;
        // A city in the same row or column goes to the else branches with distance 0, which counts
        // as north or east.
        Boolean north = false;
        Boolean east = false;
        int disty = 0;
        int distx = 0;
        // Each axis distance is folded by half the map size: with height 60 and origin y 10, a
        // city at y 50 gives 40, which is at least 30, so north is set and disty becomes 10; a
        // city at y 20 gives 10 and is not north.
        if (cpu.getLoc().y > origin_.y) {
          disty = cpu.getLoc().y - origin_.y;
          north = disty >= player_.mapUtil_.height_ / 2;
          if (north)
            disty -= player_.mapUtil_.height_ / 2;
        }
        else {
          disty = origin_.y - cpu.getLoc().y;
          north = disty < player_.mapUtil_.height_ / 2;
          if (!north)
            disty -= player_.mapUtil_.height_ / 2;
        }
        if (cpu.getLoc().x > origin_.x) {
          distx = cpu.getLoc().x - origin_.x;
          east = distx >= player_.mapUtil_.width_ / 2;
          if (east)
            distx -= player_.mapUtil_.width_ / 2;
        }
        else {
          distx = origin_.x - cpu.getLoc().x;
          east = distx < player_.mapUtil_.width_ / 2;
          if (!east)
            distx -= player_.mapUtil_.width_ / 2;
        }
        /*
         * So now put in the array at the dir_ index.
         */
        for (int n = 0; n < 8; n++) {
          int ndisty = 0;
          int ndistx = 0;
          // The current holder's distances are recomputed each time with a plain fold that ignores
          // which side of the origin it lies on.
          if (newbases[n] != null) {
            if (newbases[n].getLoc().y >= origin_.y)
              ndisty = newbases[n].getLoc().y - origin_.y;
            else
              ndisty = origin_.y - newbases[n].getLoc().y;
            if (ndisty >= player_.mapUtil_.height_ / 2)
              ndisty -= player_.mapUtil_.height_ / 2;
            if (newbases[n].getLoc().x >= origin_.x)
              ndistx = newbases[n].getLoc().x - origin_.x;
            else
              ndistx = origin_.x - newbases[n].getLoc().x;
            if (ndistx >= player_.mapUtil_.width_ / 2)
              ndistx -= player_.mapUtil_.width_ / 2;
          }
          // One city can fill several slots; a north, not-east city competes for 0, 1 and 2. A
          // later city replaces the holder only when it is farther, on both axes for the diagonal
          // slots 1, 3, 5 and 7, since && binds tighter than ||.
          switch (n) {
            case (0):
              if (north && (newbases[n] == null || disty > ndisty))
                newbases[n] = cpu;
              break;
            case (1):
              if (north && !east && (newbases[n] == null || disty > ndisty && distx > ndistx))
                newbases[n] = cpu;
              break;
            case (7):
              if (north && east && (newbases[n] == null || disty > ndisty && distx > ndistx))
                newbases[n] = cpu;
              break;
            case (2):
              if (!east && (newbases[n] == null || distx > ndistx))
                newbases[n] = cpu;
              break;
            case (6):
              if (east && (newbases[n] == null || distx > ndistx))
                newbases[n] = cpu;
              break;
            case (4):
              if (!north && (newbases[n] == null || disty > ndisty))
                newbases[n] = cpu;
              break;
            case (3):
              if (!north && !east && (newbases[n] == null || disty > ndisty && distx > ndistx))
                newbases[n] = cpu;
              break;
            case (5):
              if (!north && east && (newbases[n] == null || disty > ndisty && distx > ndistx))
                newbases[n] = cpu;
              break;
          }
        }
      }
      for (int i = 0; i < newbases.Length; i++) {
        if (newbases[i] != null && wings_[i].base_ != newbases[i].gid_)
          player_.elogger_.info("Setting Base " + newbases[i].name_ + " for Wing Group " + Convert.ToString(i));
        // Called for every slot, so a slot with no qualifying city gets base 0.
        wings_[i].setBase(newbases[i]);
      }
    }

    public void update() {
      for (int i = 0; i < wings_.Length; i++)
        wings_[i].update(player_);
    }

    /// <summary>
    /// Ties keep the lowest index, so when all groups are equal the wing goes to group 0.
    /// </summary>
    public void addWing(uint wid) {
      WingGroup group = wings_[0];
      for (int i = 1; i < 8; i++) {
        if (wings_[i].wings_.Count < group.wings_.Count)
          group = wings_[i];
      }
      player_.elogger_.info("Adding " + Convert.ToString(wid) + " to Wing Group # " + Convert.ToString(group.dir_));
      group.addWing(new WingInfo(wid));
    }

    public void removeWing(uint wid) {
      player_.elogger_.info("Removing Wing " + Convert.ToString(wid));
      for (int i = 0; i < 8; i++) wings_[i].removeWing(wid);
    }
  }
}
