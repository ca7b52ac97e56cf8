// Stand-in for the game: how the plain game carries out a unit's order, one square a step, one move a
// step. Result codes: "SS" done, "MOR" out of moves, "NP" no path, "UD" unit destroyed, "FA" refused.
using System;
using System.Collections.Generic;
using System.Linq;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.unit;

namespace EmpireHost {
   public static class Orders {
      public static string execute(Game g, CUnit u) {
         COrder o = u.ord_;
         switch (o.ordType_) {
            case "NO":
               return "SS";
            case "MI2":
            case "M2":
            case "PL":
               return moveTo(g, u, o.locs_[0], false);
            case "EX":
               return explore(g, u);
            case "HM":
               return home(g, u);
            case "ES":
               return escort(g, u);
            case "LA":
               return loadAll(g, u);
            case "LSO":
               return loadOnto(g, u);
            case "DU":
               return unload(g, u);
            case "RF":
               return rangeFire(g, u, o.locs_[0]);
            case "MO":
               return morph(g, u, o.arg_);
            case "CS":
               return construct(g, u, o);
            case "LCH":
               return launch(g, u);
            case "REE":
               done(u);
               if (u.level_ != "O") return "FA";
               u.inReentry_ = true;
               return "SS";
            case "DET":
               done(u);
               g.detonate(u.getLoc());
               return "UD";
            default:
               return "FA";
         }
      }

      private static void done(CUnit u) {
         u.ord_ = new COrder("NO");
      }

      /// <summary>Whether u may pass through a square: no foreign unit there, and terrain it moves on
      /// or an own city; in orbit, no other unit in orbit there.</summary>
      private static bool canPass(Game g, CUnit u, CLoc n) {
         if (g.foreignAt(n, u).Any()) return false;
         if (u.level_ == "O") return !g.orbitTaken(n, u);
         CProducerUnit city = g.cityAt(n);
         if (city != null) return city.owner_ == u.owner_;
         if (u.entry_.isLand()) return g.isLand(n);
         if (u.entry_.isSea()) return !g.isLand(n);
         return true;
      }

      /// <summary>Whether u may end a move on a square: pass it, attack there, or board an own carrier.</summary>
      private static bool canEnd(Game g, CUnit u, CLoc n) {
         if (canPass(g, u, n)) return true;
         if (g.foreignAt(n, u).Any()) return true;
         return g.ownAt(n, u.owner_).Any(h => g.hasRoom(h, u));
      }

      /// <summary>Breadth-first search from start, passing squares where pass holds: the squares after
      /// start up to the first where found holds (target). Null when there is none.</summary>
      private static List<CLoc> path(Game g, CLoc start, Func<CLoc, bool> found, Func<CLoc, bool> pass, out CLoc target) {
         Dictionary<string, CLoc> parent = new Dictionary<string, CLoc>();
         Queue<CLoc> todo = new Queue<CLoc>();
         parent[start.getKey()] = null;
         todo.Enqueue(start);
         target = null;
         while (todo.Count > 0) {
            CLoc l = todo.Dequeue();
            if (l != start && found(l)) {
               target = l;
               List<CLoc> steps = new List<CLoc>();
               for (CLoc s = l; s != start; s = parent[s.getKey()]) steps.Insert(0, s);
               return steps;
            }
            if (l != start && !pass(l)) continue;
            foreach (CLoc n in g.neighbours(l)) {
               if (parent.ContainsKey(n.getKey())) continue;
               parent[n.getKey()] = l;
               todo.Enqueue(n);
            }
         }
         return null;
      }

      /// <summary>The first step from the unit towards the nearest square where found holds.</summary>
      private static CLoc search(Game g, CUnit u, Func<CLoc, bool> found, Func<CLoc, bool> pass, out CLoc target) {
         List<CLoc> steps = path(g, u.getLoc(), found, pass, out target);
         return steps == null ? null : steps[0];
      }

      /// <summary>The first step towards goal; when goal can't be reached, towards the reachable square
      /// nearest to it.</summary>
      private static CLoc firstStep(Game g, CUnit u, CLoc goal) {
         CLoc target;
         CLoc step = search(g, u, l => l.areEqual(goal) && canEnd(g, u, l), l => canPass(g, u, l), out target);
         if (step != null) return step;
         int best = g.mapUtil_.getLocRange(u.getLoc(), goal);
         CLoc nearest = null;
         search(g, u, l => {
            if (canPass(g, u, l) && g.mapUtil_.getLocRange(l, goal) < best) {
               best = g.mapUtil_.getLocRange(l, goal);
               nearest = l;
            }
            return false;
         }, l => canPass(g, u, l), out target);
         if (nearest == null) return null;
         return search(g, u, l => l.areEqual(nearest), l => canPass(g, u, l), out target);
      }

      /// <summary>One step onto an adjacent square: a move, an attack or the taking of a city.</summary>
      private static string step(Game g, CUnit u, CLoc n) {
         if (u.rmvs_ <= 0) return "MOR";
         List<CUnit> foreign = g.foreignAt(n, u).ToList();
         if (foreign.Count > 0) {
            CUnit d = foreign.FirstOrDefault(f => !(f is CProducerUnit));
            if (d == null) {
               CProducerUnit city = (CProducerUnit)foreign[0];
               d = city.cunits_.Select(g.byId).FirstOrDefault();
               if (d == null) {
                  if (!u.entry_.isLand()) return "FA";
                  u.rmvs_--;
                  g.takeCity(city, u);
                  return "SS";
               }
            }
            if (!u.entry_.canMoveCombat(d.utype_)) return "FA";
            u.rmvs_--;
            g.log("P" + u.owner_ + " " + u + " attacks " + d);
            if (((UnitType)u.entry_).attack_ >= ((UnitType)d.entry_).defence_) {
               g.destroy(d);
               if (!u.entry_.isAir() || ((UnitType)u.entry_).level_ != "O") return "SS";
            }
            g.destroy(u);
            return "UD";
         }
         if (!canEnd(g, u, n)) return "FA";
         u.rmvs_--;
         g.moveUnit(u, n);
         return "SS";
      }

      /// <summary>Goes to goal (or next to it, when adjacent is set) by the shortest path.</summary>
      private static string moveTo(Game g, CUnit u, CLoc goal, bool adjacent) {
         Func<bool> there = () => adjacent ? g.mapUtil_.getLocRange(u.getLoc(), goal) <= 1 : u.getLoc().areEqual(goal);
         if (there()) {
            if (!adjacent) done(u);
            return "SS";
         }
         if (u.rmvs_ <= 0) return "MOR";
         bool acted = false;
         while (u.rmvs_ > 0) {
            CLoc next = firstStep(g, u, goal);
            string r = next == null ? "NP" : step(g, u, next);
            if (r == "UD") return r;
            if (r != "SS") {
               if (acted) break;
               done(u);
               return r;
            }
            acted = true;
            if (there()) {
               if (!adjacent) done(u);
               return "SS";
            }
         }
         return "SS";
      }

      /// <summary>Towards the nearest square the player has not seen.</summary>
      private static string explore(Game g, CUnit u) {
         if (u.rmvs_ <= 0) return "MOR";
         bool moved = false;
         while (u.rmvs_ > 0) {
            CLoc target;
            CLoc next = search(g, u, l => canPass(g, u, l) && g.neighbours(l).Any(n => !g.seenBy(u.owner_, n.x, n.y)),
                               l => canPass(g, u, l), out target);
            string r = next == null ? "NP" : step(g, u, next);
            if (r == "UD") return r;
            if (r != "SS") {
               if (moved) break;
               done(u);
               return r;
            }
            moved = true;
         }
         return "SS";
      }

      /// <summary>To the nearest own city.</summary>
      private static string home(Game g, CUnit u) {
         CProducerUnit here = g.cityAt(u.getLoc());
         if (here != null && here.owner_ == u.owner_) {
            done(u);
            return "SS";
         }
         CLoc city;
         if (search(g, u, l => g.cityAt(l) != null && g.cityAt(l).owner_ == u.owner_, l => canPass(g, u, l), out city) == null) {
            done(u);
            return "NP";
         }
         return moveTo(g, u, city, false);
      }

      /// <summary>Next to the escorted unit; the order stands.</summary>
      private static string escort(Game g, CUnit u) {
         CUnit e = g.byId(u.ord_.gid_);
         if (e == null || e.owner_ != u.owner_) {
            done(u);
            return "FA";
         }
         return moveTo(g, u, e.getLoc(), true);
      }

      /// <summary>A transport in a city takes aboard the units there that it carries.</summary>
      private static string loadAll(Game g, CUnit u) {
         done(u);
         CProducerUnit city = g.byId(u.host_) as CProducerUnit;
         if (city == null) return "FA";
         foreach (CUnit c in city.cunits_.Select(g.byId).ToList()) {
            if (c != u && g.hasRoom(u, c)) g.board(c, u);
         }
         return "SS";
      }

      /// <summary>Goes aboard the named transport.</summary>
      private static string loadOnto(Game g, CUnit u) {
         CUnit tr = g.byId(u.ord_.gid_);
         if (tr == null || tr.owner_ != u.owner_ || !g.hasRoom(tr, u)) {
            done(u);
            return "FA";
         }
         if (u.getLoc().areEqual(tr.getLoc())) {
            done(u);
            g.board(u, tr);
            return "SS";
         }
         string r = moveTo(g, u, tr.getLoc(), false);
         if (u.host_ == tr.gid_) done(u);
         return r;
      }

      /// <summary>Carried units go ashore next to their carrier.</summary>
      private static string unload(Game g, CUnit u) {
         done(u);
         List<CUnit> cargo = u.cunits_.Count > 0 ? u.cunits_.Select(g.byId).ToList() : new List<CUnit> { u };
         bool any = false;
         foreach (CUnit c in cargo) {
            CUnit host = g.byId(c.host_);
            if (host == null || host is CProducerUnit || !c.entry_.isLand() || c.rmvs_ <= 0) continue;
            CLoc shore = g.neighbours(c.getLoc()).FirstOrDefault(n => canPass(g, c, n));
            if (shore == null) continue;
            c.rmvs_--;
            g.moveUnit(c, shore);
            any = true;
         }
         return any ? "SS" : "FA";
      }

      /// <summary>Fires at the first foreign unit on a square within range, once a turn.</summary>
      private static string rangeFire(Game g, CUnit u, CLoc at) {
         done(u);
         CUnit d = g.foreignAt(at, u).FirstOrDefault(f => !(f is CProducerUnit));
         if (u.fired_ || d == null || g.mapUtil_.getLocRange(u.getLoc(), at) > u.entry_.rfRange() || !u.entry_.canRangeFireAttack(d.utype_)) return "FA";
         u.fired_ = true;
         g.log("P" + u.owner_ + " " + u + " fires at " + d);
         if (((UnitType)u.entry_).attack_ >= ((UnitType)d.entry_).defence_) g.destroy(d);
         return "SS";
      }

      /// <summary>Becomes one of the types its type morphs to.</summary>
      private static string morph(Game g, CUnit u, string utype) {
         done(u);
         if (utype == null || (utype != u.entry_.morphAType() && utype != u.entry_.morphBType())) return "FA";
         UnitType t = g.types_[utype];
         u.utype_ = utype;
         u.entry_ = t;
         u.level_ = t.level_;
         u.rmvs_ = Math.Min(u.rmvs_, t.mvs());
         return "SS";
      }

      /// <summary>Builds a facility type as a new unit on the square, or sets or clears a road or mine.</summary>
      private static string construct(Game g, CUnit u, COrder o) {
         done(u);
         CLoc at = u.getLoc();
         if (o.arg_ == "RD" || o.arg_ == "MN") {
            (o.arg_ == "RD" ? g.roads_ : g.mines_)[at.x, at.y] = o.flag_;
            g.log("P" + u.owner_ + " " + u + (o.flag_ ? " builds " : " clears ") + o.arg_);
            return "SS";
         }
         if (o.arg_ == null || !g.types_.ContainsKey(o.arg_) || g.types_[o.arg_].isCity() || !g.isLand(at)) return "FA";
         u.rmvs_ = 0;
         g.constructed(u, g.create(o.arg_, u.owner_, at.copy(), false));
         return "SS";
      }

      /// <summary>A landed unit takes off; an orbital one goes into orbit, where its launch order stands,
      /// unless another unit is in orbit there.</summary>
      private static string launch(Game g, CUnit u) {
         if (!u.landed_ || (((UnitType)u.entry_).level_ == "O" && g.orbitTaken(u.getLoc(), u))) {
            done(u);
            return "FA";
         }
         g.leaveHost(u);
         u.level_ = ((UnitType)u.entry_).level_;
         if (u.level_ != "O" || !((UnitType)u.entry_).isOrbital()) done(u);
         return "SS";
      }

      /// <summary>A path over the terrain a movement class ("L", "S", "A", "O") moves on, whatever
      /// units stand there: the squares after from, up to to. Null when there is none.</summary>
      public static List<CLoc> terrainPath(Game g, CLoc from, CLoc to, string lsa) {
         if (from.areEqual(to)) return new List<CLoc>();
         CLoc target;
         return path(g, from, l => l.areEqual(to),
                     l => lsa == "L" ? g.isLand(l) : lsa == "S" ? !g.isLand(l) || g.cityAt(l) != null : true, out target);
      }
   }
}
