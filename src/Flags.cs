/*
 * Keeps named world flags for quests, each with a boolean and a counter, plus karma points and
 * per-faction reputation. The serialized flags list only seeds flagsDict on a new game and is
 * emptied in Start. After that the dictionary is the working store, and SaveState copies it out
 * and merges it back in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class Flags : MonoBehaviour
{
	public int karmaPoints;

	//for saving stuff
	public List<Flag> flags;

	//For Quests
	public Dictionary<string, Flag> flagsDict = new Dictionary<string, Flag>();

	//dict lookup database for what flags to use
	public WorldFlagsDatabase database;

	//factionpoints for other factions
	public List<StringAndInt> reputations = new List<StringAndInt>();

	/// <summary>
	/// Scans the list in order, skips null entries and returns the first entry with a matching
	/// name, or null if there is none.
	/// </summary>
	public StringAndInt getReputation(string _name)
	{
		for (int i = 0; i < reputations.Count; i++)
		{
			if (reputations[i] != null)
			{
				if (reputations[i]._string == _name)
				{
					return reputations[i];
				}
			}
		}

		return null;
	}

	void Start()
	{
		flagsDict.Clear();

		if (!Core.loadingGame)
		{
			// When loading, the seed list is not committed; saved flags arrive through
			// SaveState.loadValues instead.
			commitFlags();
		}
		flags.Clear();
	}

	//convert loaded list of flags to the buckets
	public void commitFlags()
	{
		for (int i = 0; i < flags.Count; i++)
		{
			// If names repeat, the first entry wins and later ones are dropped.
			if (flags[i] != null && !flagsDict.ContainsKey(flags[i].name))
			{
				flagsDict.Add(flags[i].name, flags[i]);
			}
		}
	}

	public void setFlag(string flagName, bool activeModifier)
	{
		if (flagsDict.ContainsKey(flagName))
		{
			flagsDict[flagName].isTrue = activeModifier;
		}
		else
		{
			// A new flag is created only when the database lists the name; otherwise an error is
			// logged and nothing changes.
			if (database.hasFlag(flagName))
			{
				Flag _flag = new Flag();
				_flag.name = flagName;
				_flag.isTrue = activeModifier;
				flagsDict.Add(flagName, _flag);
			}
			else
			{
				Debug.LogError("NO FLAG OF NAME " + flagName);
			}
		}
	}

	public void setFlag(string flagName, int amount)
	{
		if (flagsDict.ContainsKey(flagName))
		{
			// This adds to the counter rather than setting it. For example, calls with 2 and then
			// 3 leave 5, and a negative amount lowers it.
			flagsDict[flagName].amount += amount;
		}
		else
		{
			if (database.hasFlag(flagName))
			{
				Flag _flag = new Flag();
			    _flag.name = flagName;
				_flag.amount += amount;
				flagsDict.Add(flagName, _flag);
			}
			else
			{
				Debug.LogError("NO FLAG OF NAME " + flagName);
			}
		}
	}

	public bool isFlagTrue(string flagName, int amount = 0)
	{
		if (flagsDict.ContainsKey(flagName))
		{
			// An amount of 0 reads the boolean; any other amount compares against the counter. For
			// example, a counter of 4 with amount 3 gives true. Unknown flags are false.
			if (amount == 0)
			{
				return flagsDict[flagName].isTrue;
			}
			else
			{
				if (flagsDict[flagName].amount >= amount)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	[Serializable]
	public class Flag
	{
		public string name;
		public bool isTrue;
		public int amount;
		
		public Flag()
		{
		}
	}

	public class SaveState
	{
		public int karmaPoints;
		public List<Flag> flags = new List<Flag>();
		public List<StringAndInt> reputations = new List<StringAndInt>();
		
		public SaveState()
		{
		}
		
		public SaveState(Flags _flags)
		{
			karmaPoints = _flags.karmaPoints;
			
			for (int i = 0; i < _flags.flagsDict.Count; i++)
			{
			    flags.Add(_flags.flagsDict.Values.ElementAt(i));
			}

			reputations = new List<StringAndInt>(_flags.reputations);
			
		}
		
		public void loadValues(Flags _flags)
		{
		    _flags.karmaPoints = karmaPoints;
			
			for (int i = 0; i < flags.Count; i++)
			{
				// A flag already in the dictionary keeps its current values, and a saved copy with
				// the same name is ignored.
				if (!_flags.flagsDict.ContainsKey(flags[i].name))
				{
					_flags.flagsDict.Add(flags[i].name, flags[i]);
				}
			}
			
			_flags.reputations.Clear();
			_flags.reputations = new List<StringAndInt>(reputations);
			
		}
	}
}
