/*
 * Keeps one IslandGroup per land mass, keyed by the location key of the first city seen there,
 * plus lists of groups stored per key and found by sea mass id. cityStatus routes each city gain
 * or loss to the group for that city's land mass and creates and seeds a group the first time a
 * mass is seen; turnOne sends every starting city through it. update runs each group's three
 * updates and passes itself to them. encode and the decoding constructor save both maps, writing
 * single lists as group keys.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.ai.expand.island;
using com.zennedex.empire.ai.expand.player;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.ai.expand.group {
  public class GroupManager : SingleIslandAccessCBI {
    public readonly ExpandPlayer player_;
    private const string ISLANDCOUNT_ATTR = "IC";
    private const string SINGLE_TAGS = "SINGS";
    private const string SINGLE_TAG = "SING";
    private const string SMID_ATTR = "SM";
    public const string TAG = "GMGR";

    /// <summary>
    /// The key is a location string; the land mass is not stored but is looked up again through
    /// cheat_ on every search.
    /// </summary>
    private readonly Dictionary<String, IslandGroup> islands_ = new Dictionary<String, IslandGroup>();
    private readonly Dictionary<String, List<IslandGroup>> singleIslands_ = new Dictionary<String, List<IslandGroup>>();

    public GroupManager(ExpandPlayer player) {
      player_ = player;
      player_.elogger_.info("Group Manager Created");
    }

    public void turnOne() {
      player_.elogger_.info("Running Turn One business " + Convert.ToString(player_.cities_.Count));
      foreach (CProducerUnit c in player_.cities_) {
        cityStatus(c.gid_, c.getLoc(), true);
      }
    }

    public void encode(CEncodedObjectOutputBufferI output) {
      output.openObject(TAG);

      output.addAttr(ISLANDCOUNT_ATTR, Convert.ToString(islands_.Count));

      output.openObject("IGRPS");
      foreach (IslandGroup ig in islands_.Values)
        ig.encode(output);
      output.objectEnd();
      output.openObject(SINGLE_TAGS);
      foreach (KeyValuePair<String, List<IslandGroup>> entry in singleIslands_) {
        output.openObject(SINGLE_TAG);
        output.addAttr(SMID_ATTR, entry.Key);
        foreach (IslandGroup grp in entry.Value) {
          // Single lists store only each group's lockey_, so decoding must rebuild the groups
          // first and then resolve these keys.
          output.openObject("IGRP");
          output.addAttr("LID", grp.lockey_);
          output.objectEnd();
        }
        output.objectEnd();
      }
      output.objectEnd();
      output.objectEnd();
    }

    public GroupManager(ExpandPlayer player, CEncodedObjectInputBufferI bin) {
      player_ = player;
      bin.nextTag(TAG);
      bin.nextTag("IGRPS");
      if (bin.hasChildren()) {
        bin.firstChild();
        while (!bin.reachedEndTag("IGRPS")) {
          IslandGroup ig = new IslandGroup(player, bin);
          islands_.Add(ig.lockey_, ig);
        }
      }
      bin.endTag("IGRPS");
      bin.nextTag(SINGLE_TAGS);
      if (bin.hasChildren()) {
        bin.firstChild();
        while (!bin.reachedEndTag(SINGLE_TAGS)) {
          bin.nextTag(SINGLE_TAG);
          Dictionary<String, String> atts = bin.getAttributes();
          String key = atts[SMID_ATTR];
          List<IslandGroup> list = new List<IslandGroup>();
          singleIslands_.Add(key, list);
          if (bin.hasChildren()) {
            bin.firstChild();
            while (!bin.reachedEndTag(SINGLE_TAG)) {
              bin.nextTag("IGRP");
              Dictionary<string, string> agrp = bin.getAttributes();
              String lk = agrp["LID"];
              // Resolves against the groups decoded above; a LID that is not in islands_ throws
              // KeyNotFoundException.
              list.Add(islands_[lk]);
              bin.endTag("IGRP");
            }
          }
          bin.endTag(SINGLE_TAG);
        }
      }
      bin.endTag(SINGLE_TAGS);

      bin.endTag(TAG);
    }

    public void update() {
      // A snapshot of the groups, so islands_ may change during the group updates without breaking
      // the enumeration.
      List<IslandGroup> clist = new List<IslandGroup>(islands_.Values);
      foreach (IslandGroup igp in clist) {
        igp.lostUpdate(this);
        igp.conquestUpdate(this);
        igp.conqueredUpdate(this);
      }
    }

    public void addUnit(int lmid, CUnit unit) {
      // Only units of type IN are recorded; other types are ignored.
      if (unit.utype_ == "IN") {
        IslandGroup igp = getIslandGroup(lmid);
        igp.addInfantry(unit.gid_);
      }
    }

    private IslandGroup getIslandGroup(int lmid) {
      // Returns the first group whose key location lies on land mass lmid, or null if none does.
      foreach (String akey in islands_.Keys) {
        CLoc loc = CLoc.fromKey(akey);
        int id = player_.cheat_.getLandMassId(player_.position_, loc);
        if (id == lmid)
          return islands_[akey];
      }

      return null;
    }

    public void cityStatus(uint citygid, CLoc cloc, bool add) {
      // Returns at once while the player is not ready for strategy, so changes made then are never
      // recorded here.
      if (player_.notReadyForStrategy_)
        return;

      int intlmid = player_.cheat_.getLandMassId(player_.position_, cloc);

      IslandGroup igp = null;
      foreach (String akey in islands_.Keys) {
        CLoc loc = CLoc.fromKey(akey);
        int id = player_.cheat_.getLandMassId(player_.position_, loc);
        if (intlmid == id) {
          igp = islands_[akey];
          break;
        }
      }
      // On the first city of an unseen land mass, the group is keyed by this city's location and
      // filled with every city on the mass through setCity(cp, false) before the change itself is
      // applied.
      if (igp == null) {
        igp = new IslandGroup(player_, cloc.getKey());
        player_.elogger_.info("Adding new mass group " + Convert.ToString(intlmid));
        islands_.Add(igp.lockey_, igp);
        List<uint> cilist = player_.cheat_.getCitiesByLandMass(player_.position_, intlmid);
        foreach (uint cigid in cilist) {
          CProducerUnit cp = player_.cheat_.getCity(player_.position_, cigid);
          igp.setCity(cp, false);
        }
      }
      igp.cityChange(this, citygid, add);
    }

    public List<IslandGroup> getGroupsStagingForSeaMass(int smid) {
      List<IslandGroup> list = new List<IslandGroup>();
      foreach (IslandGroup ig in islands_.Values) {
        if (ig.canStage(smid))
          list.Add(ig);
      }
      return list;
    }

    public List<IslandGroup> fromSingles(int smid) {
      // Returns the stored list itself for the first key whose location lies on sea mass smid, so
      // callers share it and can change it; returns null when no key matches.
      foreach (String key in singleIslands_.Keys) {
        CLoc lip = CLoc.fromKey(key);
        int lsmid = player_.cheat_.getSeaMassId(player_.position_, lip);
        if (lsmid == smid)
          return singleIslands_[key];
      }
      return null;
    }

    public void Add(String lk, List<IslandGroup> siglist) {
      // Dictionary.Add throws if lk is already present.
      singleIslands_.Add(lk, siglist);
    }
  }
}
