/*
 * Pairs a uint id with a CaptureMission in one object whose two fields can't be reassigned.
 */
namespace com.zennedex.empire.ai.standard.common {
    public class CMPair {
        public readonly uint uid_;
        public readonly CaptureMission cm_;
        public CMPair(uint uid, CaptureMission cm) {
            uid_ = uid;
            cm_ = cm;
        }
    }
}
