// Stand-in for the game: one game of the plain rules the AI plug-ins are played under. It holds the map,
// the units and the players, and answers the players through the SDK's host interfaces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.zennedex.empire.ai.common.cevent;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.ai.common.proc;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.util.xml;

namespace EmpireHost {
   public class Game : AIEventInterfaceI, AICommandInterfaceI, AIQueryI, AICheatI {
      /// <summary>Units a player may have per city before they drain.</summary>
      private const int DRAIN_PER_CITY = 8;

      /// <summary>One position of the game; an AI's, or a passive human's when ai_ is null.</summary>
      public class Slot {
         public int pos_;
         public string aiName_;
         public AIPlayerFactory factory_;
         public AIPlayer ai_;
         public CDLLHints hints_;
         public readonly Queue<CGameEvent> events_ = new Queue<CGameEvent>();
         /// <summary>What the player last saw of each square, null where it has seen nothing.</summary>
         public string[,] seen_;
         /// <summary>Foreign units the player knows, by gid, with what it last saw of each.</summary>
         public readonly Dictionary<uint, string> known_ = new Dictionary<uint, string>();
         public bool holdAsked_;
         public bool holdAcked_;
         public uint progress_;
         /// <summary>Facilities built since the player's last turn, reported at its next.</summary>
         public readonly List<CProductionReportData> built_ = new List<CProductionReportData>();
         public bool immune_;
      }

      public readonly int width_;
      public readonly int height_;
      public readonly CMapUtil mapUtil_;
      private readonly bool[,] land_;
      public readonly bool[,] roads_;
      public readonly bool[,] mines_;
      public readonly bool[,] waste_;
      public readonly Dictionary<string, UnitType> types_;
      public readonly List<CUnit> units_ = new List<CUnit>();
      public readonly List<CPlayerInfo> players_ = new List<CPlayerInfo>();
      public readonly CGameRules rules_ = new CGameRules();
      public readonly Slot[] slots_;
      public int turn_ = 0;
      public string logDir_ = "logs";
      /// <summary>The turn in which the AIs are saved and reloaded, -1 for none.</summary>
      public int reloadAt_ = -1;
      private uint nextGid_ = 1;
      private readonly TextWriter out_;
      private int[,] landMass_;
      private int[,] seaMass_;
      private readonly List<int> seaSize_ = new List<int>();

      /// <summary>A map: a grid of '.' sea, '+' land, '*' neutral city, a digit a city of that
      /// player; then lines "TYPE OWNER X Y" placing units.</summary>
      public Game(string mapText, Dictionary<string, UnitType> types, TextWriter output) {
         types_ = types;
         out_ = output;
         List<string> grid = new List<string>();
         List<string[]> placed = new List<string[]>();
         foreach (string raw in mapText.Split('\n')) {
            string line = raw.TrimEnd('\r');
            if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
            if (line.Contains(" ")) placed.Add(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            else grid.Add(line);
         }
         height_ = grid.Count;
         width_ = grid.Max(l => l.Length);
         mapUtil_ = new CMapUtil(width_, height_, false, false);
         land_ = new bool[width_, height_];
         roads_ = new bool[width_, height_];
         mines_ = new bool[width_, height_];
         waste_ = new bool[width_, height_];
         int positions = 0;
         for (int y = 0; y < height_; y++) {
            for (int x = 0; x < grid[y].Length; x++) {
               char c = grid[y][x];
               land_[x, y] = c != '.';
               if (c == '*' || char.IsDigit(c)) {
                  int owner = c == '*' ? -1 : c - '0';
                  positions = Math.Max(positions, owner + 1);
                  create("CI", owner, new CLoc(x, y));
               }
            }
         }
         foreach (string[] f in placed) {
            int owner = int.Parse(f[1]);
            positions = Math.Max(positions, owner + 1);
            create(f[0], owner, new CLoc(int.Parse(f[2]), int.Parse(f[3])));
         }
         slots_ = new Slot[positions];
         for (int p = 0; p < positions; p++) {
            slots_[p] = new Slot { pos_ = p, seen_ = new string[width_, height_] };
            players_.Add(new CPlayerInfo { human_ = true });
         }
         computeMasses();
      }

      // ---- setting up ----

      /// <summary>One factory serves every player of its AI, as in the game.</summary>
      private readonly Dictionary<string, AIPlayerFactory> factories_ = new Dictionary<string, AIPlayerFactory>();

      public static AIPlayerFactory factory(string name) {
         switch (name) {
            case "Expand": return new ExpandAI();
            case "Standard": return new StandardAI();
            default: return null;
         }
      }

      /// <summary>Makes position pos an AI: its factory's hints, with the values given, create it.</summary>
      public void addAI(int pos, string name, Dictionary<string, string> hintValues) {
         Slot s = slots_[pos];
         s.aiName_ = name;
         if (!factories_.ContainsKey(name)) factories_[name] = factory(name);
         s.factory_ = factories_[name];
         s.hints_ = s.factory_.getHints();
         foreach (KeyValuePair<string, string> h in hintValues) s.hints_.hints_[h.Key].setValue(h.Value);
         players_[pos].human_ = false;
         s.ai_ = s.factory_.createAIPlayer(pos, logDir_, logName(pos), s.hints_, this, this, this, this, 0);
      }

      public string logName(int pos) {
         return "ai-" + pos + ".log";
      }

      public IEnumerable<Slot> aiSlots() {
         return slots_.Where(s => s.ai_ != null);
      }

      /// <summary>Each AI gets the game's state before turn 1.</summary>
      public void start() {
         foreach (Slot s in aiSlots()) {
            see(s, false);
            CStateEvent gse = stateFor(s);
            foreach (uint gid in s.known_.Keys) gse.spots_.Add(snapshot(byId(gid)));
            s.events_.Enqueue(gse);
         }
      }

      /// <summary>The game as a player knows it: the map it has seen, the players, its own units (but
      /// for facilities it hears of at its next turn).</summary>
      public CStateEvent stateFor(Slot s) {
         CStateEvent cse = new CStateEvent { w_ = width_, h_ = height_, turn_ = turn_, rules_ = rules_, players_ = players_ };
         cse.map_ = new CGameMap(width_, height_);
         for (int x = 0; x < width_; x++) {
            for (int y = 0; y < height_; y++) {
               if (s.seen_[x, y] != null) cse.map_.update(locInfo(x, y));
            }
         }
         cse.units_.AddRange(units_.Where(u => u.owner_ == s.pos_ && !s.built_.Any(b => b.ckey_ == u.gid_)));
         return cse;
      }

      // ---- the turn ----

      /// <summary>One turn: each AI in position order gets its moves, its production and the turn. In
      /// the reload turn each AI is asked to hold, then saved, rebuilt from the save and let play.</summary>
      public void playTurn() {
         turn_++;
         bool reloading = turn_ == reloadAt_;
         foreach (Slot s in aiSlots()) {
            prepare(s);
            if (reloading) s.holdAsked_ = true;
            s.ai_.playTurn();
         }
         if (reloading) {
            string path = Path.Combine(logDir_, "save-" + turn_ + ".xml");
            reload(save(path));
            out_.WriteLine("T" + turn_ + " saved the AIs to " + path + " and reloaded them");
            foreach (Slot s in aiSlots()) s.ai_.playTurn();
         }
         foreach (Slot s in slots_) {
            List<CUnit> own = units_.Where(u => u.owner_ == s.pos_).ToList();
            out_.WriteLine("T" + turn_ + " P" + s.pos_ + " cities " + own.Count(u => u is CProducerUnit) + ": " +
                           string.Join(" ", own.Where(u => u is CProducerUnit).Select(u => u.getLoc().getKey())) +
                           " | units " + (own.Count - own.Count(u => u is CProducerUnit)) + ": " +
                           string.Join(" ", own.Where(u => !(u is CProducerUnit)).GroupBy(u => u.utype_).Select(g => g.Key + "x" + g.Count())));
         }
      }

      /// <summary>The start of a player's turn: moves, production, what it sees, "STE".</summary>
      private void prepare(Slot s) {
         CStartTurn ste = new CStartTurn(turn_);
         foreach (CUnit u in units_.Where(u => u.owner_ == s.pos_)) {
            u.rmvs_ = u.entry_.mvs();
            u.rmvr_ = u.entry_.mvr();
            u.fired_ = false;
            if (turn_ == 1 && !(u is CProducerUnit)) ste.unitAdds_.Add(u);
         }
         produce(s.pos_, ste);
         foreach (CProductionReportData pd in s.built_) {
            ste.prodData_.Add(pd);
            CUnit made = byId(pd.ckey_);
            if (made != null) ste.unitAdds_.Add(made);
         }
         s.built_.Clear();
         int cities = units_.Count(u => u.owner_ == s.pos_ && u is CProducerUnit);
         ste.unitsBeforeDrain_ = Math.Max(0, cities * DRAIN_PER_CITY - (units_.Count(u => u.owner_ == s.pos_) - cities));
         // The turn's start comes after the game's state but before what the player was told since
         // its last turn, so it knows its new units before it hears of anything near them.
         List<CGameEvent> earlier = s.events_.ToList();
         s.events_.Clear();
         foreach (CGameEvent ge in earlier.Where(e => e is CStateEvent)) s.events_.Enqueue(ge);
         s.events_.Enqueue(ste);
         foreach (CGameEvent ge in earlier.Where(e => !(e is CStateEvent))) s.events_.Enqueue(ge);
         see(s, true);
      }

      /// <summary>Saves every AI, each under an "AIP" start tag, into one file; returns its text.</summary>
      public string save(string path) {
         CXmlOutputBuffer output = new CXmlOutputBuffer();
         output.openObject("SAVE");
         output.addAttr("TURN", Convert.ToString(turn_));
         foreach (Slot s in aiSlots()) {
            output.openObject("AIP");
            output.addAttr("GPOS", Convert.ToString(s.pos_));
            output.addAttr("GAI", s.aiName_);
            s.ai_.encodeInternal(output);
            output.objectEnd();
         }
         output.objectEnd();
         Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
         output.save(path);
         return output.ToString();
      }

      /// <summary>Rebuilds every AI from a save through its factory and hands it the game's state.</summary>
      public void reload(string text) {
         foreach (Slot s in aiSlots()) {
            CXmlInputBuffer bin = new CXmlInputBuffer(text);
            bin.nextTag("AIP");
            while (bin.getAttributes()["GPOS"] != Convert.ToString(s.pos_)) {
               bin.endTag("AIP");
               bin.nextTag("AIP");
            }
            s.ai_ = s.factory_.reloadAIPlayer(s.pos_, bin, logDir_, logName(s.pos_), this, this, this, this, 0);
            s.holdAsked_ = false;
            s.holdAcked_ = false;
            s.ai_.aiRestored(stateFor(s));
         }
      }

      private void produce(int pos, CStartTurn ste) {
         foreach (CProducerUnit c in units_.OfType<CProducerUnit>().Where(c => c.owner_ == pos).ToList()) {
            if (c.producing_ == "CNUT" || --c.turnsToCompletion_ > 0) continue;
            CUnit u = create(c.producing_, pos, c.getLoc().copy());
            c.turnsToCompletion_ = ((UnitType)u.entry_).buildTurns_;
            ste.unitAdds_.Add(u);
            ste.prodData_.Add(new CProductionReportData { rtype_ = "PC", pkey_ = c.gid_, ckey_ = u.gid_ });
            out_.WriteLine("T" + turn_ + " P" + pos + " city " + c.gid_ + "@" + c.getLoc() + " produced " + u);
         }
      }

      // ---- units ----

      public CUnit byId(uint gid) {
         return units_.Find(u => u.gid_ == gid);
      }

      public CProducerUnit cityAt(CLoc loc) {
         return units_.OfType<CProducerUnit>().FirstOrDefault(c => c.getLoc().areEqual(loc));
      }

      private IEnumerable<CUnit> topAt(CLoc loc) {
         return units_.Where(u => u.host_ == 0 && u.getLoc().areEqual(loc));
      }

      /// <summary>A new unit at loc; unless aboard is false, it goes aboard an own city or carrier there with room.</summary>
      public CUnit create(string utype, int owner, CLoc loc, bool aboard = true) {
         UnitType t = types_[utype];
         CUnit u = t.isCity() ? new CProducerUnit { name_ = "City " + nextGid_ } : new CUnit();
         u.gid_ = nextGid_++;
         u.utype_ = utype;
         u.entry_ = t;
         u.owner_ = owner;
         u.loc_ = loc;
         u.rmvs_ = t.mvs();
         u.rmvr_ = t.mvr();
         u.level_ = t.level_ == "O" && !t.isOrbital() ? "L" : t.level_;
         units_.Add(u);
         if (!t.isCity() && aboard) {
            CUnit host = topAt(loc).FirstOrDefault(h => h != u && h.owner_ == owner && hasRoom(h, u));
            if (host != null) board(u, host);
            else if (t.isAir()) u.stackLayer_ = 1;
         }
         return u;
      }

      internal bool hasRoom(CUnit host, CUnit u) {
         return ((UnitType)host.entry_).carries((UnitType)u.entry_) && host.cunits_.Count < host.entry_.capacity();
      }

      internal void board(CUnit u, CUnit host) {
         leaveHost(u);
         u.host_ = host.gid_;
         u.stackLayer_ = 0;
         u.landed_ = u.entry_.isAir() || ((UnitType)u.entry_).isOrbital();
         host.cunits_.Add(u.gid_);
         setLoc(u, host.getLoc());
      }

      internal void leaveHost(CUnit u) {
         if (u.host_ == 0) return;
         CUnit host = byId(u.host_);
         if (host != null) host.cunits_.Remove(u.gid_);
         u.host_ = 0;
         u.landed_ = false;
         if (u.entry_.isAir()) u.stackLayer_ = 1;
      }

      /// <summary>Moves a unit, and what it carries with it.</summary>
      private void setLoc(CUnit u, CLoc loc) {
         u.loc_ = loc.copy();
         foreach (uint c in u.cunits_) setLoc(byId(c), loc);
      }

      /// <summary>Removes a unit and its cargo; every player that knows it is told.</summary>
      public void destroy(CUnit u) {
         foreach (uint c in u.cunits_.ToList()) destroy(byId(c));
         leaveHost(u);
         units_.Remove(u);
         foreach (Slot s in aiSlots()) {
            if (u.owner_ == s.pos_ || s.known_.Remove(u.gid_)) s.events_.Enqueue(new CGameEvent("DOE") { gid_ = u.gid_ });
         }
         out_.WriteLine("T" + turn_ + " P" + u.owner_ + " lost " + u);
      }

      /// <summary>A city changes owner: the taker gets it as its own, the loser loses it, others
      /// that know it see the new owner. The loser keeps the object it knew, unchanged.</summary>
      private CProducerUnit capture(CProducerUnit old_city, int owner) {
         int old = old_city.owner_;
         CProducerUnit city = new CProducerUnit {
            gid_ = old_city.gid_, utype_ = old_city.utype_, entry_ = old_city.entry_, loc_ = old_city.loc_.copy(),
            name_ = old_city.name_, owner_ = owner, level_ = old_city.level_
         };
         units_[units_.IndexOf(old_city)] = city;
         foreach (Slot s in aiSlots()) {
            if (s.pos_ == owner) {
               if (s.known_.Remove(city.gid_)) s.events_.Enqueue(new CGameEvent("DOE") { gid_ = city.gid_ });
               s.events_.Enqueue(new CGameEvent("NUE") { gid_ = city.gid_, unit_ = city });
            } else if (s.pos_ == old) {
               s.events_.Enqueue(new CGameEvent("DOE") { gid_ = city.gid_ });
               sight(s, city, true);
            } else if (s.known_.ContainsKey(city.gid_)) {
               CUpdate cu = new CUpdate { gid_ = city.gid_ };
               cu.updates_["OW"] = Convert.ToString(owner);
               s.events_.Enqueue(new CGameEvent("UUE") { gid_ = city.gid_, cUpdate_ = cu });
            }
         }
         out_.WriteLine("T" + turn_ + " P" + owner + " took city " + city.gid_ + "@" + city.getLoc() +
                        (old >= 0 ? " from P" + old : " (neutral)"));
         return city;
      }

      // ---- vision ----

      /// <summary>What a player sees of a square: "C" city, "L" land, "S" sea, "E" the map's edge.</summary>
      public string terrain(int x, int y) {
         if (cityAt(new CLoc(x, y)) != null) return "C";
         if (x == 0 || y == 0 || x == width_ - 1 || y == height_ - 1) return "E";
         return land_[x, y] ? "L" : "S";
      }

      public bool isLand(CLoc loc) {
         return land_[loc.x, loc.y];
      }

      private CMapLocInfo locInfo(int x, int y) {
         return new CMapLocInfo {
            loc_ = new CLoc(x, y), terrain_ = terrain(x, y), road_ = roads_[x, y], mine_ = mines_[x, y],
            wasteland_ = waste_[x, y], resource_ = land_[x, y] ? (x * 7 + y * 3) % 5 : 0
         };
      }

      private CUnit snapshot(CUnit u) {
         CUnit s = u is CProducerUnit ? new CProducerUnit { name_ = ((CProducerUnit)u).name_ } : new CUnit();
         s.gid_ = u.gid_;
         s.owner_ = u.owner_;
         s.utype_ = u.utype_;
         s.entry_ = u.entry_;
         s.loc_ = u.getLoc().copy();
         s.level_ = u.level_;
         s.stackLayer_ = u.stackLayer_;
         s.dmg_ = u.dmg_;
         s.inReentry_ = u.inReentry_;
         s.turn_ = turn_;
         return s;
      }

      /// <summary>A player sees the squares next to its units and cities. What changed there since it
      /// last looked reaches it as "MLE" and "NUE" events (when tell is set).</summary>
      private void see(Slot s, bool tell) {
         HashSet<string> done = new HashSet<string>();
         foreach (CUnit own in units_.Where(u => u.owner_ == s.pos_).ToList()) {
            for (int dx = -1; dx <= 1; dx++) {
               for (int dy = -1; dy <= 1; dy++) {
                  int x = own.getLoc().x + dx, y = own.getLoc().y + dy;
                  if (x < 0 || y < 0 || x >= width_ || y >= height_ || !done.Add(x + "," + y)) continue;
                  look(s, x, y, tell);
                  foreach (CUnit f in topAt(new CLoc(x, y)).Where(u => u.owner_ != s.pos_).ToList()) sight(s, f, tell);
               }
            }
         }
      }

      /// <summary>A player looks at a square: an "MLE" (when tell is set) if it changed since it last looked.</summary>
      private void look(Slot s, int x, int y, bool tell) {
         string code = terrain(x, y) + (roads_[x, y] ? "r" : "") + (mines_[x, y] ? "m" : "") + (waste_[x, y] ? "w" : "");
         if (s.seen_[x, y] == code) return;
         s.seen_[x, y] = code;
         if (tell) s.events_.Enqueue(new CGameEvent("MLE") { locInfo_ = locInfo(x, y) });
      }

      /// <summary>A player sees a foreign unit: a "NUE" (when tell is set) unless it knows it as it is.</summary>
      private void sight(Slot s, CUnit f, bool tell) {
         string key = f.getLoc().getKey() + "|" + f.owner_ + "|" + f.utype_ + "|" + f.level_ + "|" + turn_;
         if (s.known_.ContainsKey(f.gid_) && s.known_[f.gid_] == key) return;
         s.known_[f.gid_] = key;
         if (tell) s.events_.Enqueue(new CGameEvent("NUE") { gid_ = f.gid_, unit_ = snapshot(f) });
      }

      private void seeAll() {
         foreach (Slot s in aiSlots()) see(s, true);
      }

      // ---- AIEventInterfaceI ----

      public CGameEvent nextEvent(int position) {
         Queue<CGameEvent> q = slots_[position].events_;
         return q.Count > 0 ? q.Dequeue() : null;
      }

      public bool holdRequested(int position) {
         return slots_[position].holdAsked_;
      }

      public void acknowledgeHold(int position) {
         slots_[position].holdAcked_ = true;
         out_.WriteLine("T" + turn_ + " P" + position + " holds");
      }

      public void setProgress(int position, uint progress) {
         slots_[position].progress_ = progress;
      }

      // ---- AIQueryI ----

      public UnitQueryI unitQuery(string utype) {
         return utype != null && types_.ContainsKey(utype) ? types_[utype] : null;
      }

      // ---- AICommandInterfaceI ----

      private CUnit own(int position, uint gid) {
         CUnit u = byId(gid);
         return u != null && u.owner_ == position ? u : null;
      }

      private string report(int position, CUnit u, string what, string result) {
         out_.WriteLine("T" + turn_ + " P" + position + " " + (u == null ? "?" : u.ToString()) + " " + what + " -> " + result);
         return result;
      }

      public string setUnitOrder(int position, uint gid, COrder order) {
         CUnit u = own(position, gid);
         if (u == null) return report(position, null, "set " + order, "FA");
         u.ord_ = order;
         return report(position, u, "set " + order, "SS");
      }

      public string executeUnitOrder(int position, uint gid) {
         CUnit u = own(position, gid);
         if (u == null) return report(position, null, "execute #" + gid, "FA");
         string order = u.ord_.ToString();
         string result = Orders.execute(this, u);
         seeAll();
         return report(position, u, "execute " + order, result);
      }

      public string setProduction(int position, uint gid, string utype, int option) {
         CProducerUnit c = own(position, gid) as CProducerUnit;
         if (c == null || (utype != "CNUT" && !c.entry_.canProduce(utype))) return report(position, c, "produce " + utype, "FA");
         if (c.producing_ != utype) {
            c.producing_ = utype;
            c.turnsToCompletion_ = c.entry_.initProduce(utype);
         }
         return report(position, c, "produce " + utype, "SS");
      }

      public string disbandUnit(int position, uint gid) {
         CUnit u = own(position, gid);
         if (u == null) return report(position, null, "disband #" + gid, "FA");
         destroy(u);
         return report(position, u, "disband", "SS");
      }

      /// <summary>Buys a unit with buy points: a city on free land, any other unit in an own city.</summary>
      public string placeBPUnit(int position, string utype, CLoc loc) {
         UnitType t = types_.ContainsKey(utype) ? types_[utype] : null;
         CPlayerInfo p = players_[position];
         bool ok = t != null && t.buypoints_ <= p.buypoints_ && loc != null;
         if (ok && t.isCity()) ok = isLand(loc) && !topAt(loc).Any();
         else if (ok) ok = cityAt(loc) != null && cityAt(loc).owner_ == position;
         if (!ok) return report(position, null, "buy " + utype + " at " + loc, "FA");
         p.buypoints_ -= t.buypoints_;
         CUnit u = create(utype, position, loc.copy());
         slots_[position].events_.Enqueue(new CGameEvent("NUE") { gid_ = u.gid_, unit_ = u });
         seeAll();
         return report(position, u, "buy", "SS");
      }

      // ---- AICheatI ----

      public void immuneToDrain(int position) {
         slots_[position].immune_ = true;
         out_.WriteLine("P" + position + " is immune to drain");
      }

      private void computeMasses() {
         landMass_ = new int[width_, height_];
         seaMass_ = new int[width_, height_];
         for (int x = 0; x < width_; x++) {
            for (int y = 0; y < height_; y++) {
               landMass_[x, y] = -1;
               seaMass_[x, y] = -1;
            }
         }
         int lands = 0;
         for (int x = 0; x < width_; x++) {
            for (int y = 0; y < height_; y++) {
               if (land_[x, y] && landMass_[x, y] < 0) fill(landMass_, x, y, true, lands++);
               if (!land_[x, y] && seaMass_[x, y] < 0) seaSize_.Add(fill(seaMass_, x, y, false, seaSize_.Count));
            }
         }
      }

      private int fill(int[,] mass, int x0, int y0, bool land, int id) {
         int count = 0;
         Stack<CLoc> todo = new Stack<CLoc>();
         todo.Push(new CLoc(x0, y0));
         mass[x0, y0] = id;
         while (todo.Count > 0) {
            CLoc l = todo.Pop();
            count++;
            foreach (CLoc n in neighbours(l)) {
               if (land_[n.x, n.y] == land && mass[n.x, n.y] < 0) {
                  mass[n.x, n.y] = id;
                  todo.Push(n);
               }
            }
         }
         return count;
      }

      public IEnumerable<CLoc> neighbours(CLoc l) {
         for (int dir = 0; dir < 8; dir++) {
            CLoc n = mapUtil_.getLocationFromDir(l, dir, 1);
            if (n != null) yield return n;
         }
      }

      public int getLandMassId(int position, CLoc loc) {
         return landMass_[loc.x, loc.y];
      }

      /// <summary>For a land square, the first sea mass next to it.</summary>
      public int getSeaMassId(int position, CLoc loc) {
         if (!land_[loc.x, loc.y]) return seaMass_[loc.x, loc.y];
         foreach (CLoc n in neighbours(loc)) {
            if (!land_[n.x, n.y]) return seaMass_[n.x, n.y];
         }
         return -1;
      }

      public int getSeaMassSize(int position, int smid) {
         return smid >= 0 && smid < seaSize_.Count ? seaSize_[smid] : 0;
      }

      public List<uint> getCitiesByLandMass(int position, int lmid) {
         return units_.OfType<CProducerUnit>().Where(c => landMass_[c.loc_.x, c.loc_.y] == lmid).Select(c => c.gid_).ToList();
      }

      public List<uint> getCitiesBySeaMass(int position, int smid) {
         return units_.OfType<CProducerUnit>().Where(c => neighbours(c.loc_).Any(n => seaMass_[n.x, n.y] == smid && smid >= 0))
                      .Select(c => c.gid_).ToList();
      }

      public CProducerUnit getCity(int position, uint gid) {
         return byId(gid) as CProducerUnit;
      }

      public bool is_path(int position, CLoc from, CLoc to, string lsaCode) {
         return Orders.terrainPath(this, from, to, lsaCode) != null;
      }

      public List<CUnit> getUnitsInRange(int position, string level, CLoc loc, int range) {
         return units_.Where(u => u.host_ == 0 && u.level_ == level && mapUtil_.getLocRange(loc, u.getLoc()) <= range).ToList();
      }

      public List<CLoc> buildPath(int position, CLoc from, CLoc to, string utype) {
         UnitQueryI t = unitQuery(utype);
         return t == null ? null : Orders.terrainPath(this, from, to, t.lsaCode());
      }

      // ---- for the orders ----

      /// <summary>Foreign units u meets at a square: those on its level, and a city for a surface unit.</summary>
      internal IEnumerable<CUnit> foreignAt(CLoc loc, CUnit u) {
         return topAt(loc).Where(f => f.owner_ != u.owner_ && (f.level_ == u.level_ || (f is CProducerUnit && u.level_ == "L")));
      }

      internal IEnumerable<CUnit> ownAt(CLoc loc, int owner) {
         return topAt(loc).Where(u => u.owner_ == owner);
      }

      internal void moveUnit(CUnit u, CLoc to) {
         leaveHost(u);
         setLoc(u, to);
         if (slots_[u.owner_].ai_ != null) see(slots_[u.owner_], true);
         CUnit host = ownAt(to, u.owner_).FirstOrDefault(h => h != u && (h is CProducerUnit || !u.entry_.isAir()) && hasRoom(h, u));
         if (host != null) board(u, host);
      }

      internal void takeCity(CProducerUnit city, CUnit u) {
         board(u, capture(city, u.owner_));
      }

      internal void constructed(CUnit by, CUnit made) {
         slots_[by.owner_].built_.Add(new CProductionReportData { rtype_ = "PC", pkey_ = by.gid_, ckey_ = made.gid_ });
         out_.WriteLine("T" + turn_ + " P" + by.owner_ + " " + by + " built " + made);
      }

      /// <summary>Everything on the square is destroyed, and the square is wasteland; each player that
      /// has seen the square is told its new state.</summary>
      internal void detonate(CLoc at) {
         out_.WriteLine("T" + turn_ + " detonation at " + at);
         foreach (CUnit u in topAt(at).ToList()) destroy(u);
         waste_[at.x, at.y] = true;
         foreach (Slot s in aiSlots().Where(s => s.seen_[at.x, at.y] != null)) look(s, at.x, at.y, true);
      }

      /// <summary>Whether a unit other than u is in orbit above loc: there is room for one.</summary>
      internal bool orbitTaken(CLoc loc, CUnit u) {
         return topAt(loc).Any(o => o != u && o.level_ == "O");
      }

      internal void log(string text) {
         out_.WriteLine("T" + turn_ + " " + text);
      }

      internal bool seenBy(int position, int x, int y) {
         return slots_[position].seen_[x, y] != null;
      }
   }
}
