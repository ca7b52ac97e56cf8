/*
 * Supplies the standard computer opponents: it reports fixed build sets and hints, creates new AI
 * players with a general's name, and rebuilds saved players from an encoded input buffer. A new
 * player's name comes first from a name file given in the hints, then from a fixed name hint, and
 * last from a pool of leader names kept by this factory instance. Names drawn from the pool are
 * removed, so one factory hands out each leader at most once until the pool runs dry and is
 * refilled.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.ai.standard;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.ai.common.proc;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.util.random;
using com.zennedex.empire.common.util.xml;

public class StandardAI : AIPlayerFactory
{
	/// <summary>
	/// Builds a new list on each call, so a caller may change it; the four build set keys always
	/// come back in this order.
	/// </summary>
	public override List<String> bestBuildSets() 
	{
		List<String> bestBuildSet = new List<String>();

		bestBuildSet.Add("EBUNITS");
		bestBuildSet.Add("ESUNITS");
		bestBuildSet.Add("EAUNITS");
		bestBuildSet.Add("EEUNITS");

		return bestBuildSet;
	}
	
	public override CDLLHints getHints()
	{
		return StandardAIPlayer.getHints();
	}

	public override AIPlayer createAIPlayer(int position, String logpath, String logname,
											  CDLLHints hints,
											  AIEventInterfaceI aiEvent,
											  AICommandInterfaceI command, AIQueryI query, 
											  AICheatI cheat, int logLevel)
	{
		// The pool is refilled only when it is empty, so names already taken stay out until every
		// leader has been used.
		if(aiGroup_.Count == 0)
		{
			for(int i = 0; i < leaders_.Length; i++)
				aiGroup_.Add(leaders_[i]);
		}
		
		String file = hints.getValue(AIPlayerData.GENERAL_FILE_NAME);
		String generalName = AIPlayerData.getRandomNameFromFile(file);
		
		// The literal string "NULL" counts as no name, the same as null.
		if(generalName==null || generalName.Equals("NULL"))
			generalName = hints.getValue(AIPlayerData.GENERAL_NAME);

		if(generalName == null || generalName.Equals("NULL"))
		{
			// The chosen name is removed from the pool, so a freshly filled pool of 60 names drops
			// to 59.
			int index = random_.nextInt(aiGroup_.Count);
			generalName = aiGroup_[index];
			aiGroup_.RemoveAt(index);
		}
		
		return new StandardAIPlayer(position, generalName, logpath, logname, hints, aiEvent, command, query, cheat, logLevel);
	}
	
	public override AIPlayer reloadAIPlayer(int position, 
											  CEncodedObjectInputBufferI bin,
											  String logpath, String logname,
											  AIEventInterfaceI aiEvent,
											  AICommandInterfaceI command, AIQueryI query, 
											  AICheatI cheat, int logLevel)
	{
		// The buffer's attributes and the buffer itself both go to the player, which restores its
		// saved state from them.
		Dictionary<String, String> atMap = bin.getAttributes();

		return new StandardAIPlayer(position, atMap, bin, logpath, logname, 
									  aiEvent, command, query, cheat, logLevel);
	}
	
	/// <summary>
	/// This factory's pool of unused leader names, filled from leaders_ and emptied by random
	/// picks.
	/// </summary>
	private readonly List<String> aiGroup_ = new List<String>();
	private readonly CMTRandom random_ = new CMTRandom();

	private static readonly String[] leaders_ = new String[]
	{
		"Napoleon", "Sun Tzu", "Lysander", "Ghengis Khan", "Caesar", "Scipio", "Lee",
		"Charlemagne", "Spartacus", "Subotai Ba'atur", "Alexander", "Hannibal",
		"Alexander the Great", "Uesugi Kenshin", "Takeda Shingen", "Ike", "TemuJin", "Alaric",
		"Zhukov", "Richard", "Heinz Guderian", "Octavian", "Hadrian", "Patton", "Gustavus",
		"Von Wallenstein", "Frederick the Great", "Rommel", "Eugene of Savoy", "Henry V",
		"Tokugawa Ieyasu", "Tamerlane", "Techumsah", "Longstreet", "Bismark", "Phillip Augustus",
		"MacArthur", "Yamamoto", "Belisarius", "George Washington", "Montgomery",
		"Monteczuma", "Oda Nobunago", "Crassus", "Turenne", "Marius", "Lucullus", "Tigranes",
		"Darius III", "Varro", "Khan", "Hoss", "Adam", "Ben", "Little Joe", "Mobray", "Vader",
		"Yo Mama", "Slade", "Kaiser"
	};
}
