/*
 * Holds an inspector-editable list of skill tiers and looks them up by level. A tier matches a
 * level when its own level equals that level or one less, and the first match in list order wins.
 * Each tier counts its chosen skills to report whether one, or at least two, were picked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkillTiers	:	MonoBehaviour {
	public List<Tier> tiers = new List<Tier>();
	void Start () {
		
	}
	
	/// <summary>
	/// Example: with tiers at levels 1 and 3, level 4 gives the level-3 tier, level 2 gives the
	/// level-1 tier, and level 5 gives null.
	/// </summary>
	public Tier getTierOfLevel(int level) {
		for (int count = 0; count < tiers.Count; count ++) {
			if (tiers[count].level == level || tiers[count].level == level-1) {
				return tiers[count];
			}
		}return null;
	}
	
	/// <summary>
	/// Uses list position, not level values: a match at index 0 is skipped, so null comes back
	/// unless a later tier also matches.
	/// </summary>
	public Tier getPreviousTierOfLevel(int level) {
		for (int count = 0; count < tiers.Count; count ++) {
			if (tiers[count].level == level || tiers[count].level == level-1) {
				if (count-1 >= 0) {
					return tiers[count-1];
				}
			}
		}return null;
	}
	
	public List<Tier> getTiers(int level) {
		List<Tier> r = new List<Tier>();
		for (int count = 0; count < tiers.Count; count ++) {
			if (tiers[count].level <= level) {
				r.Add(tiers[count]);
			}
		}return r;
	}
	
	[Serializable]
	public class Tier {
		public int level = 0;
		public List<PlayerSkill> skills = new List<PlayerSkill>();
		public List<PlayerSkill> negativeSkills = new List<PlayerSkill>();
		
		public bool chosenSomething {
			get {
				int count = 0;
				for (int c = 0; c < skills.Count; c ++) {
					if (skills[c].chosen) {
						count ++;
					}
				}
				if (count >= 1) {
					return true;
				}return false;
			}
		}
		
		/// <summary>
		/// True once two or more skills are chosen, while chosenSomething needs only one.
		/// </summary>
		public bool locked {
			get {
				int count = 0;
				for (int c = 0; c < skills.Count; c ++) {
					if (skills[c].chosen) {
						count ++;
					}
				}
				if (count >= 2) {
					return true;
				}return false;
			}
		}
	}
}
