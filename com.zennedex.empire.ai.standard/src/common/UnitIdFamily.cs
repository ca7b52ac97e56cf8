/*
 * Holds a fixed pair of unit ids, one as parent and one as child.
 */
namespace com.zennedex.empire.ai.standard.common
{
    public class UnitIdFamily
    {
        public readonly uint parent;
        public readonly uint child;

        public UnitIdFamily(uint _parent, uint _child)
        {
            parent = _parent;
            child = _child;
        }
    }
}
