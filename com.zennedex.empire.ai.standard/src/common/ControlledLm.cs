/*
 * Pairs a LandMass with a list of city units. The list reference is fixed, but the list starts
 * empty and its contents can change.
 */
using com.zennedex.empire.ai.standard.mass;
using com.zennedex.empire.ai.standard.unit;
using System.Collections.Generic;

namespace com.zennedex.empire.ai.standard.common {
    public class ControlledLm {
        public readonly List<SAIUnit> m_controlled_cities = new List<SAIUnit>();
        public readonly LandMass lm;
        public ControlledLm(LandMass lm) {
            this.lm = lm;
        }
    }
}
