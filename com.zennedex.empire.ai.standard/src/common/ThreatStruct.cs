/*
 * Records a sensed threat's location, type string, id and range; ThreatSorter orders these by
 * ascending range, and the default range of int.MaxValue places unset entries last.
 */
using com.zennedex.empire.common.game.map;
using System.Collections.Generic;

namespace com.zennedex.empire.ai.standard.common
{
    public class ThreatSorter : IComparer<ThreatStruct>
    {
        public int Compare(ThreatStruct x, ThreatStruct y)
        {
            if (x.range < y.range)
                return -1;
            else if (x.range > y.range)
                return 1;
            else
                return 0;
        }
    }

    public class ThreatStruct
    {
        public CLoc L = null;
        public string etype = null;
        public uint tid = 0;
        public int range = int.MaxValue;
    }
}
