/*
 * Pairs an AI unit with an integer result; both are fixed when the object is constructed.
 */
using com.zennedex.empire.ai.standard.unit;

namespace com.zennedex.empire.ai.standard.common
{
    public class UM_Result
    {
        public readonly SAIUnit saiu_;
        public readonly int res_;

        public UM_Result(SAIUnit saiu, int res)
        {
            saiu_ = saiu;
            res_ = res;
        }
    }
}
