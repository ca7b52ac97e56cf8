/*
 * Wraps one mutable string, starting as null, in a reference object.
 */
namespace com.zennedex.empire.ai.standard.common
{
    public class StringData
    {
        public string s = null;
    }
}
