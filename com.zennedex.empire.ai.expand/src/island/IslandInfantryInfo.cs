/*
 * Pairs one infantry unit's gid (inf_) with the gid of the city it is sent toward (tcid_), and
 * stores both as attributes of a single III element.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.common.util.xml;
namespace com.zennedex.empire.ai.expand.island
{
	public class IslandInfantryInfo
	{
		public const string TAG = "III";
		private const string INF_ATTR = "I";
		private const string TCID_ATTR = "T";
		
		public readonly uint inf_;
		/// <summary>
		/// Stays 0 until IslandGroup assigns a target. Once that city leaves cneed_, the group
		/// assigns a new one.
		/// </summary>
		public uint tcid_ = 0;
		
		public IslandInfantryInfo(uint inf)
		{
			inf_ = inf;
		}
		
		public void encode(CEncodedObjectOutputBufferI output)
		{
			output.openObject(TAG);
			output.addAttr(INF_ATTR, Convert.ToString(inf_));
			output.addAttr(TCID_ATTR, Convert.ToString(tcid_));
			output.objectEnd();
		}
		
		public IslandInfantryInfo(CEncodedObjectInputBufferI bin)
		{
			bin.nextTag(TAG);
			Dictionary<string, string> atts = bin.getAttributes();
			inf_ = EncodeUtil.parseUInt(atts[INF_ATTR]);
			tcid_ = EncodeUtil.parseUInt(atts[TCID_ATTR]);
			bin.endTag(TAG);
		}
	}
}
