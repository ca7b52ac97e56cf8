/*
 * Shared integer codes for the standard AI: a NOTHING value, request result codes, NO_LM and
 * REF_LM values and an UNLIMITED count.
 */
namespace com.zennedex.empire.ai.standard.defs {
	
	public class SAIConstants {

		public const int NOTHING	= -1;
		public const int SAI_REQ_MAKE_NO_MORE = 1;
		public const int SAI_REQ_NONE_AVAIL = 2;
		public const int SAI_REQ_SURE_THING = 3;
		public const int SAI_REQ_ON_REQ_LM = 4;
		public const int SAI_REQ_OFF_REQ_LM = 5;

		public const ushort NO_LM = 0xffff;
		public const ushort REF_LM = 0xfffe;

		public const int UNLIMITED = int.MaxValue;

		public static string reqResult(int res) {

			// Codes 4 and 5, and any unlisted value, map to "Other".
			if (res == SAI_REQ_MAKE_NO_MORE) return("Make No More");
			if (res == SAI_REQ_NONE_AVAIL) return("None Available");
			if (res == SAI_REQ_SURE_THING) return("Sure Thing");
			return("Other");

		}
	}
}
