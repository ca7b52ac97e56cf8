/*
 * Keeps one Navy per smid key and passes work on to them. addUnit creates a Navy the first time a
 * key is seen, while update and lostStage call every Navy in turn. encode writes all navies inside
 * one ADMIR element. The decoding constructor reads them back and re-keys each one by its own
 * smid_.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.ai.expand.player;
using com.zennedex.empire.ai.expand.navy;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.util.xml;
namespace com.zennedex.empire.ai.expand.group
{
	public class Admiral
	{
		public const string TAG = "ADMIR";
		
		public readonly ExpandPlayer player_;
		private readonly Dictionary<int, Navy> fleets_ = new Dictionary<int, Navy>();
		
		public Admiral(ExpandPlayer player)
		{
			player_ = player;
		}
		
		public void encode(CEncodedObjectOutputBufferI output)
		{
			output.openObject(TAG);
			foreach(Navy nav in fleets_.Values)
			{
				nav.encode(output);
			}
			output.objectEnd();
		}
		
		public Admiral(ExpandPlayer player, CEncodedObjectInputBufferI bin)
		{
			player_ = player;
			bin.nextTag(TAG);
			if(bin.hasChildren())
			{
				bin.firstChild();
				while(!bin.reachedEndTag(TAG))
				{
					Navy n = new Navy(player_, bin);
					fleets_.Add(n.smid_, n);
				}
			}
			bin.endTag(TAG);
		}
		
		public void update()
		{
			player_.elogger_.info("Admiral Updating : "+Convert.ToString(fleets_.Count));
			foreach(Navy nav in fleets_.Values)
			{
				nav.update();
			}
		}
		
		/// <summary>
		/// Creates the Navy for smid on first use, so callers need not register a key before adding
		/// units to it.
		/// </summary>
		public void addUnit(int smid, CUnit unit)
		{
			Navy nav = null;
			if(fleets_.ContainsKey(smid))
				nav = fleets_[smid];
			else
			{
				nav = new Navy(smid, player_);
				fleets_.Add(smid, nav);
			}
			nav.addUnit(unit);
		}
		
		public void lostStage(uint gid)
		{
			foreach(Navy nav in fleets_.Values)
			{
				nav.lostStage(gid);
			}
		}
		
		/// <summary>
		/// Returns false when no Navy exists for smid, and does not create one.
		/// </summary>
		public bool hasActiveTransport(int smid)
		{
			if(fleets_.ContainsKey(smid))
			{
				return fleets_[smid].hasTransports();
			}
			return false;
		}
	}
}
