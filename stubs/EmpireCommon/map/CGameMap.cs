// Stand-in for the game's SDK: a player's view of the map. Squares it has not seen read "B".
namespace com.zennedex.empire.common.game.map {
   public class CGameMap {
      private readonly CMapLocInfo[,] squares_;

      public CGameMap(int width, int height) {
         squares_ = new CMapLocInfo[width, height];
      }

      public string getMapLocation(CLoc loc) {
         return getMapLocation(loc.x, loc.y);
      }

      public string getMapLocation(int x, int y) {
         CMapLocInfo info = squares_[x, y];
         return info == null ? "B" : info.terrain_;
      }

      public bool hasRoad(CLoc loc) {
         CMapLocInfo info = squares_[loc.x, loc.y];
         return info != null && info.road_;
      }

      public bool isMine(CLoc loc) {
         CMapLocInfo info = squares_[loc.x, loc.y];
         return info != null && info.mine_;
      }

      public bool isWasteland(CLoc loc) {
         CMapLocInfo info = squares_[loc.x, loc.y];
         return info != null && info.wasteland_;
      }

      public int resourceValue(CLoc loc) {
         CMapLocInfo info = squares_[loc.x, loc.y];
         return info == null ? 0 : info.resource_;
      }

      public void update(CMapLocInfo info) {
         squares_[info.loc_.x, info.loc_.y] = info;
      }
   }
}
