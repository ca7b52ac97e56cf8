/*
 * Orders land masses by how many cities each holds, so an ascending sort puts the fewest first.
 * Equal counts compare as equal.
 */
using com.zennedex.empire.ai.standard.mass;
using System.Collections.Generic;

namespace com.zennedex.empire.ai.standard.common {
    public class LandMassCitySorter : IComparer<LandMass> {

        public int Compare(LandMass x, LandMass y) {
            if (x.m_cities.Count > y.m_cities.Count)
                return 1;
            else if (x.m_cities.Count < y.m_cities.Count)
                return -1;
            else
                return 0;
        }
    }
}
