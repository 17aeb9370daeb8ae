/*
 * Turns one skill on or off for the player. initialize matches the GameObject name to a flag on
 * Core.Player.skills, whose setters apply the actual stat changes, and keeps the player's active
 * skill list in step. choose also spends a skill point and moves the skill between the skills
 * menu's lists, while remove switches it off. SaveState records only the GameObject name.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PlayerSkill : MonoBehaviour {
	public int minLevel;
	public int maxLevel;
	public bool negative;
	public bool chosen = false;
	[HideInInspector]
	public bool onSkillbar;
	public int pointCost;
	public bool initialized = false;
	
	/// <summary>
	/// Returns at once when chosen already equals destBool, so the flag setters, most of which add
	/// or subtract a fixed amount, run only on a real change. Without this guard, calling
	/// initialize(true) twice on moreHealth would add 100 to maxHealth instead of 50. A name that
	/// matches no case changes no flag but still updates chosen, initialized and list membership.
	/// </summary>
	public void initialize(bool destBool){
		if((chosen && destBool)||(!chosen && !destBool))
			return;
		
		chosen = destBool;

		if(name == "carefulStep")
			Core.Player.skills.CarefulStep = destBool;
		if(name == "dodge")
			Core.Player.skills.Dodge = destBool;
		if(name == "electrician")
			Core.Player.skills.Electrician = destBool;
		if(name == "enemyOfTheForest")
			Core.Player.skills.EnemyOfTheForest = destBool;
		if(name == "farSight")
			Core.Player.skills.Farsight = destBool;
		if(name == "friendOfTheForest")
			Core.Player.skills.FriendOfTheForest = destBool;
		if(name == "hotbarPlus")
			Core.Player.skills.ExtraHotbar1 = destBool;
		if(name == "inventoryPlus")
			Core.Player.skills.ExtraInv1 = destBool;
		if(name == "lessHealth")
			Core.Player.skills.LessHealth1 = destBool;
		if(name == "lessStamina")
			Core.Player.skills.LessStamina1 = destBool;
		if(name =="moreHealth")
			Core.Player.skills.MoreHealth1 = destBool;
		if(name =="moreStamina")
			Core.Player.skills.MoreStamina1 = destBool;
		if(name == "narrowerFOV")
			Core.Player.skills.NarrowerFOV = destBool;
		if(name == "perception1")
			Core.Player.skills.Perception1 = destBool;
		if(name == "runner")
			Core.Player.skills.Runner = destBool;
		if(name =="slow")
			Core.Player.skills.Slow = destBool;
		if(name =="nightShadows")
			Core.Player.skills.NightShadows = destBool;
		if(name == "specialAttack")
			Core.Player.skills.SpecialAttack = destBool;
		if(name =="strong")
			Core.Player.skills.Strong = destBool;
		if(name == "thirdEye"){
			Core.Player.skills.ThirdEye = destBool;
			// thirdEye is the only skill that also marks itself as on the skillbar.
			onSkillbar = destBool;
		}
		if(name =="vigilant")
			Core.Player.skills.Vigilant = destBool;
		if(name == "weak")
			Core.Player.skills.Weak = destBool;
		if(name == "widerFOV")
			Core.Player.skills.WiderFOV = destBool;
		if(name == "poisonVulnerability")
			Core.Player.skills.PoisonVulnerability = destBool;
		if(name == "clumsy")
			Core.Player.skills.Clumsy = destBool;
		if(name == "cook")
			Core.Player.skills.Cook = destBool;
		if(name == "shakyHands")
			Core.Player.skills.ShakyHands = destBool;
		
		initialized = true;
		if(destBool){
			// The Contains check keeps the list free of duplicates, because choose adds the skill
			// before it calls here.
			if(!Core.Player.skills.skills.Contains(this))
				Core.Player.skills.skills.Add(this);
		}else{
			Core.Player.skills.skills.Remove(this);
		}
	}
	
	public void choose(){
		if(chosen == false){
			Core.SkillsMenu.chosenSkills.Add(this);
			Core.SkillsMenu.randomSkills.Remove(this);
			// Each chosen skill costs one skill point.
			Core.Player.skills.SkillPoints--;
			Core.Player.skills.skills.Add(this);
			initialize(true);
		}
	}
	
	public void remove(){
		Core.Player.skills.skills.Remove(this);
		initialize(false);
	}
	
	public class SaveState{
		public string type;
		
		public SaveState(){
		}
		
		public SaveState(PlayerSkill skill){
			this.type = skill.gameObject.name;
		}
		
		public void loadValues(PlayerSkill skill){
		}
	}
}
