/*
 * Keeps per-sea-mass bookkeeping for transports and destroyers and issues their orders each turn.
 * addUnit registers "TR" units in transports_ and "DE" units in destroyers_. update walks
 * transports first, sending empty ones to the nearest staging city, loading them there and
 * carrying loads to the nearest city on the sea mass not owned by player_. It then walks
 * destroyers, which attack the best-scored target, escort an unescorted transport, or take the
 * "EX" order. TransportInfo.escort_ and DestroyerInfo.toEscort_ link each pair by gid, with 0
 * meaning none, and encode and the reading constructor persist both tables in the same nesting.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.ai.expand.island;
using com.zennedex.empire.ai.expand.player;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.util.xml;
using com.zennedex.empire.common.game.order;

/**
 * Manage all Navy units of a particular sea mass.
 */
namespace com.zennedex.empire.ai.expand.navy {
public class Navy {
    public const string TAG = "NVY";
    private const string SMID_ATTR = "SMID";
    private const string TR_TAG = "TRS";
    private const string DD_TAG = "DDS";

    public readonly int smid_;
    public readonly ExpandPlayer player_;
    /// <summary>
    /// Keyed by the transport's gid, which equals the TransportInfo's tr_; the decoding constructor
    /// relies on that to rebuild the key.
    /// </summary>
    private readonly Dictionary<uint,TransportInfo> transports_ = new Dictionary<uint, TransportInfo>();
    private readonly Dictionary<uint,DestroyerInfo> destroyers_ = new Dictionary<uint, DestroyerInfo>();

    public Navy(int smid, ExpandPlayer player) {
        smid_ = smid;
        player_ = player;
    }

    public void update() {
        player_.elogger_.info("Navy update for "+Convert.ToString(smid_)+" : "+Convert.ToString(transports_.Count));
        // Iterates a snapshot of the keys because entries for vanished units are removed inside
        // the loop, which would invalidate a live enumeration of the Dictionary.
        List<uint> todel = new List<uint>(transports_.Keys);
        foreach (uint gid in todel) {
            CUnit unit = player_.getUnit(gid);
            player_.elogger_.info("Working Navy Unit "+Convert.ToString(gid));
            if (unit == null) { transports_.Remove(gid); continue; }
            TransportInfo tri = transports_[unit.gid_];
            player_.elogger_.info("Transport info: tcid -> "+Convert.ToString(tri.tcid_)+" hasload -> "+
                Convert.ToString(unit.hasLoad())+" host-> "+Convert.ToString(unit.host_)+" order -> "+unit.ord_.ordType_);
            // Frees the transport for a new escort once its destroyer no longer exists.
            if (tri.escort_ != 0 && player_.getUnit(tri.escort_) == null)
                tri.escort_ = 0;
            CProducerUnit stage = getClosestStageCity(unit);
            // Without any staging city for this sea mass, the transport is left untouched this
            // turn, even if it carries a load.
            if (stage == null) continue;
            // An empty transport not sitting in the chosen staging city heads there. The target is
            // replaced only when the order type is "NO"; otherwise the existing order is just
            // executed.
            if ((unit.host_ == 0 || stage.gid_ != unit.host_) && !unit.hasLoad()) {
                player_.elogger_.info("Find Staging check for "+Convert.ToString(tri.tr_));
                if (unit.ord_.ordType_=="NO") {
                    tri.tcid_ = stage.gid_;
                    player_.setAndExecuteUnitOrder(unit.gid_,new COrder("MI2",stage.getLoc()));
                } else {
                    player_.executeUnitOrder(unit.gid_);
                }
            }
            // Arriving in the staging city clears the destination, so the later load and attack
            // steps start fresh.
            if (unit.host_ != 0 && tri.tcid_ == unit.host_) {
                player_.elogger_.info("TR "+Convert.ToString(tri.tr_)+" at Stage:  "+Convert.ToString(unit.host_));
                tri.tcid_ = 0;
            }
            // Loading is attempted in any host, not only a staging city, whenever real capacity
            // exceeds the current load.
            if (unit.host_ != 0 && unit.realCapacity() > player_.getUnitLoad(unit)) {
                player_.elogger_.info("TR "+Convert.ToString(tri.tr_)+" doing load attempt : "+Convert.ToString(unit.hasLoad()));
                player_.setAndExecuteUnitOrder(unit.gid_,new COrder("LA"));
                player_.elogger_.info("TR "+Convert.ToString(tri.tr_)+" doing load attempt done : "+Convert.ToString(unit.hasLoad()));
            }
            if (!unit.hasLoad()) continue;
            player_.elogger_.info("Transport moving for attack: tcid -> "+Convert.ToString(tri.tcid_)+" hasload -> "+
                Convert.ToString(unit.hasLoad())+" host-> "+Convert.ToString(unit.host_)+" order -> "+unit.ord_.ordType_);
            // A loaded transport picks a new target only when its order is "NO"; otherwise it
            // keeps the tcid_ already set.
            if (unit.ord_.ordType_=="NO") {
                // get close city to smid_
                player_.elogger_.info("TR "+Convert.ToString(tri.tr_)+" with load looking for target");
                List<uint> tol = player_.cheat_.getCitiesBySeaMass(player_.position_,smid_);
                CProducerUnit closest = null;
                int closestRange = Int32.MaxValue;
                foreach (uint sgid in tol) {
                    CProducerUnit pl = player_.cheat_.getCity(player_.position_,sgid);
                    // Skips cities the lookup does not return and those owned by
                    // player_.position_.
                    if (pl == null || pl.owner_ == player_.position_) continue;
                    int drng = player_.mapUtil_.getLocRange(unit.getLoc(),pl.getLoc());
                    if (drng < closestRange) {
                        closestRange = drng;
                        closest = pl;
                    }
                }
                if (closest == null) {
                    player_.elogger_.info("TR "+Convert.ToString(tri.tr_)+" cannot find target");
                    continue;
                }
                tri.tcid_ = closest.gid_;
                player_.elogger_.info("TR "+Convert.ToString(tri.tr_)+" has target "+Convert.ToString(tri.tcid_));
            }
            player_.elogger_.info("TR "+Convert.ToString(tri.tr_)+" moving to attcpu : "+Convert.ToString(tri.tcid_));
            // When this lookup returns null, the target is dropped and the transport is set back
            // to "NO".
            CProducerUnit pcpu = player_.cheat_.getCity(player_.position_,tri.tcid_);
            if (pcpu == null) {
                tri.tcid_ = 0;
                player_.setUnitOrder(tri.tr_,new COrder("NO"));
            } else {
                player_.setAndExecuteUnitOrder(unit.gid_,new COrder("MI2",pcpu.getLoc()));
                // Range is measured after the move order executes, so it reflects the transport's
                // new position.
                int dist = player_.mapUtil_.getLocRange(unit.getLoc(),pcpu.getLoc());
                player_.elogger_.info("TR "+Convert.ToString(tri.tr_)+" has target "+Convert.ToString(tri.tcid_)+" has range of "+Convert.ToString(dist));
                // Range 1 means the transport is next to the target city, and the carried units
                // are sent in. Range 0 means it shares the city's location, which is treated as
                // finished.
                if (dist > 1) continue;
                if (dist == 0) {
                    tri.tcid_ = 0;
                    player_.setUnitOrder(tri.tr_,new COrder("NO"));
                } else {
                    // Works on a copy of cunits_, so the loop is unaffected if units leaving the
                    // transport change that list.
                    List<uint> units = new List<uint>(unit.cunits_);
                    for (int i = 0; i < units.Count; i++) {
                        player_.setAndExecuteUnitOrder(units[i],new COrder("MI2",pcpu.getLoc()));
                        CProducerUnit pc = player_.getCity(tri.tcid_);
                        // Stops sending units as soon as the city belongs to this player, keeping
                        // the remaining units aboard.
                        if (pc != null && pc.owner_ == player_.position_) {
                            tri.tcid_ = 0;
                            player_.setUnitOrder(tri.tr_,new COrder("NO"));
                            break;
                        }
                    }
                    // An emptied transport returns to "NO", so a later update sends it back to
                    // staging.
                    if (!unit.hasLoad()) {
                        tri.tcid_ = 0;
                        player_.setUnitOrder(tri.tr_,new COrder("NO"));
                    }
                }
            }
        }
        List<uint> tod = new List<uint>(destroyers_.Keys);
        foreach (uint gid in tod) {
            CUnit dd = player_.getUnit(gid);
            if (dd == null) {
                destroyers_.Remove(gid);
            } else {
                // A damaged destroyer stays put while hosted. Outside a host, damage above 1 sends
                // it on "HM", while lower damage still lets it fight and escort.
                if (dd.dmg_ > 0) {
                    if (dd.host_ != 0) continue;
                    if (dd.dmg_ > 1) {
                        player_.setAndExecuteUnitOrder(dd.gid_,new COrder("HM"));
                        continue;
                    }
                }
                // Targets lie within the destroyer's move points and must be reachable enemy units
                // it can engage in moving combat.
                List<CUnit> targets = getAttackablesInRange(gid,dd.entry_.mvs(),false);
                if (targets != null && targets.Count > 0) {
                    CUnit pt = targets[0];
                    int bscore = scoreDDAttack(pt.utype_);
                    // Keeps the highest score, with ties going to the earlier target; for example,
                    // "SB" (65) followed by "PB" (70) selects the "PB".
                    for (int j = 1; j < targets.Count; j++) {
                        int escore = scoreDDAttack(targets[j].utype_);
                        if (escore > bscore) {
                            pt = targets[j];
                            bscore = escore;
                        }
                    }
                    // A zero-score best target is engaged only when some unit of type "TR" in
                    // player_.units_, not just this navy's transports, is within move range of the
                    // destroyer.
                    if (bscore != 0 || frTypeInRange(dd,"TR",dd.entry_.mvs())) {
                        player_.setAndExecuteUnitOrder(gid,new COrder("MI2",pt.getLoc()));
                        player_.elogger_.info("Destroyer "+dd+" to engage "+pt);
                        continue;
                    }
                }
                DestroyerInfo di = destroyers_[gid];
                // A stored escort whose unit still exists is kept, and its "ES" order is reissued
                // below.
                CUnit toe = player_.getUnit(di.toEscort_);
                if (toe == null) {
                    di.toEscort_ = 0;
                    int pd = Int32.MaxValue;
                    foreach (TransportInfo tri in transports_.Values) {
                        // Candidates are this navy's unescorted transports that the destroyer can
                        // reach by path, and the nearest by map range wins.
                        if (tri.escort_ != 0) continue;
                        CUnit ptr = player_.getUnit(tri.tr_);
                        if (ptr == null || !player_.cheat_.is_path(player_.position_,dd.getLoc(),ptr.getLoc(),dd.entry_.lsaCode())) continue;
                        int ltd = player_.mapUtil_.getLocRange(dd.getLoc(),ptr.getLoc());
                        if (ltd < pd) {
                            toe = ptr;
                            pd = ltd;
                        }
                    }
                }
                if (toe != null) {
                    // Links both records so that later destroyers in this or the next update skip
                    // this transport when choosing whom to escort.
                    transports_[toe.gid_].escort_ = gid;
                    di.toEscort_ = toe.gid_;
                    player_.setAndExecuteUnitOrder(gid,new COrder("ES",toe.gid_));
                    player_.elogger_.info("Destroyer "+dd+" to escort "+toe);
                } else {
                    player_.setAndExecuteUnitOrder(gid,new COrder("EX"));
                    player_.elogger_.info("Destroyer "+dd+" to explore");
                }
            }
        }
    }
    /// <summary>
    /// Returns null when the unit is gone or nothing is in range; otherwise it returns a possibly
    /// empty list of units not owned by this player. rf selects range-fire capability, while
    /// without rf each unit also needs moving-combat capability and a path.
    /// </summary>
    private List<CUnit> getAttackablesInRange(uint gid, int rng, bool rf) {
        CUnit pu = player_.getUnit(gid);
        if (pu == null) return null;
        List<CUnit> ull = player_.cheat_.getUnitsInRange(player_.position_,pu.level_,pu.getLoc(),rng);
        if (ull == null || ull.Count == 0) return null;
        List<CUnit> ol = new List<CUnit>();
        foreach (CUnit u in ull) {
            if (u.owner_ == player_.position_) continue;
            if (rf && !pu.entry_.canRangeFireAttack(u.utype_)) continue;
            if (!rf && !pu.entry_.canMoveCombat(u.utype_)) continue;
            if (!rf && !player_.cheat_.is_path(player_.position_,pu.getLoc(),u.getLoc(),pu.entry_.lsaCode())) continue;
            ol.Add(u);
        }
        return ol;
    }
    /// <summary>
    /// True when any unit of this player with type frtype is within rng of u, the bound included.
    /// </summary>
    private bool frTypeInRange(CUnit u, string frtype,int rng) {
        foreach (CUnit pr in player_.units_) {
            if (pr.utype_ != frtype) continue;
            if (player_.mapUtil_.getLocRange(u.getLoc(),pr.getLoc()) <= rng) return true;
        }
        return false;
    }
    /// <summary>
    /// Ranks destroyer targets: "TR" 100, "PB" 70, "SB" 65, "DE", "SU", "SS" and "SD" 50, and any
    /// other type 0.
    /// </summary>
    private int scoreDDAttack(string utype) {
        switch (utype) {
            case "TR" : return 100;
            case "SB" : return 65;
            case "PB" : return 70;
            case "DE" :
            case "SU" :
            case "SS" :
            case "SD" :
                return 50;
        }
        return 0;
    }
    /// <summary>
    /// Chooses among the staged cities of conquered groups staging for this sea mass, using map
    /// range reduced by 3 per "IN" unit in the city. A city at range 10 with two such units scores
    /// 4 and beats an empty city at range 5. Returns null when nothing qualifies.
    /// </summary>
    private CProducerUnit getClosestStageCity(CUnit tr) {
        List<IslandGroup> groups = player_.groups_.getGroupsStagingForSeaMass(smid_);
        if (groups == null) return null;
        CProducerUnit tocity = null;
        int closestDist = Int32.MaxValue;
        foreach (IslandGroup grp in groups) {
            List<uint> interstage = grp.getStagedCities(smid_);
            if (interstage == null || !grp.isConquered()) continue;
            foreach (uint cityg in interstage) {
                CProducerUnit pu = player_.getCity(cityg);
                if (pu == null) continue;
                int dist = player_.mapUtil_.getLocRange(tr.getLoc(),pu.getLoc());
                for (int i = 0; i < pu.cunits_.Count; i++) {
                    CUnit ipu = player_.getUnit(pu.cunits_[i]);
                    if (ipu.utype_ == "IN") dist -= 3; // infantry is more important.
                }
                if (dist < closestDist) {
                    closestDist = dist;
                    tocity = pu;
                }
            }
        }
        return tocity;
    }
    /// <summary>
    /// Only "TR" and "DE" units are tracked, and Dictionary.Add throws ArgumentException if the gid
    /// is already registered.
    /// </summary>
    public void addUnit(CUnit unit) {
        switch (unit.utype_) {
            case "TR":
                transports_.Add(unit.gid_,new TransportInfo(unit.gid_));
                player_.elogger_.info("Navy "+Convert.ToString(smid_)+" added tr "+Convert.ToString(unit.gid_));
                break;
            case "DE":
                destroyers_.Add(unit.gid_,new DestroyerInfo(unit.gid_));
                player_.elogger_.info("Navy "+Convert.ToString(smid_)+" added dd "+Convert.ToString(unit.gid_));
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Every transport whose tcid_ equals gid loses that target; ones whose unit still exists are
    /// reset to "NO", and the rest are removed from the table.
    /// </summary>
    public void lostStage(uint gid) {
        List<uint> todel = new List<uint>(transports_.Keys);
        foreach (uint key in todel) {
            TransportInfo tri = transports_[key];
            if (tri.tcid_ == gid) {
                CUnit u = player_.getUnit(key);
                if (u == null) transports_.Remove(key);
                else player_.setUnitOrder(key,new COrder("NO"));
                tri.tcid_ = 0;
            }
        }
    }
    public bool hasTransports() {
        return transports_.Count > 0;
    }
    /// <summary>
    /// Writes the sea mass id, then the transport container, then the destroyer container, which is
    /// the order the decoding constructor reads them in.
    /// </summary>
    public void encode(CEncodedObjectOutputBufferI output) {
        output.openObject(TAG);
        output.addAttr(SMID_ATTR, Convert.ToString(smid_));
        output.openObject(TR_TAG);
        foreach (TransportInfo tri in transports_.Values) {
            tri.encode(output);
        }
        output.objectEnd();
        output.openObject(DD_TAG);
        foreach (DestroyerInfo di in destroyers_.Values) {
            di.encode(output);
        }
        output.objectEnd();
        output.objectEnd();
    }
    public Navy(ExpandPlayer player, CEncodedObjectInputBufferI bin) {
        player_ = player;
        bin.nextTag(TAG);
        Dictionary<string,string> attrs = bin.getAttributes();
        smid_ = EncodeUtil.parseInt(attrs[SMID_ATTR]);
        bin.nextTag(TR_TAG);
        // Children are read until the container's end tag, and each record is re-keyed by its own
        // gid.
        if (bin.hasChildren()) {
            bin.firstChild();
            while (!bin.reachedEndTag(TR_TAG)) {
                TransportInfo tri = new TransportInfo(bin);
                transports_.Add(tri.tr_,tri);
            }
        }
        bin.endTag(TR_TAG);
        bin.nextTag(DD_TAG);
        if (bin.hasChildren()) {
            bin.firstChild();
            while (!bin.reachedEndTag(DD_TAG)) {
                DestroyerInfo di = new DestroyerInfo(bin);
                destroyers_.Add(di.dd_,di);
            }
        }
        bin.endTag(DD_TAG);
        bin.endTag(TAG);
    }
}
}
