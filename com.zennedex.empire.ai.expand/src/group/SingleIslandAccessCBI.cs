/*
 * Lets callers look up single-island group lists by sea mass id and register new lists.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.ai.expand.island;

namespace com.zennedex.empire.ai.expand.group {
  public interface SingleIslandAccessCBI {
    List<IslandGroup> fromSingles(int smid);

    void Add(String lk, List<IslandGroup> siglist);
  }
}
