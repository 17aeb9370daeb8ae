/*
 * Holds the player's skill flags and applies their effects: each property setter stores its value
 * and then changes a stat on Core.Player, a slot count on the hotbar or inventory, or the main
 * camera's view distance. PlayerSkill.initialize flips these properties by name, and initialize
 * here reapplies every skill in skills at startup or after a load. Most setters add or subtract a
 * fixed amount rather than assign a value, so each must run only when its value really changes.
 * The third eye is gated by canActivateThirdEye and thirdEyeOn, and SaveState stores and restores
 * skills by GameObject name.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerSkills : MonoBehaviour {
	/// <summary>
	/// On load, availableSkills and skills are rebuilt from progressionSkills, which serves as the
	/// pool of skill objects looked up by name.
	/// </summary>
	public List<PlayerSkill> availableSkills;
	public List<PlayerSkill> skills;
	public List<PlayerSkill> progressionSkills;
	public bool initialized;

	[HideInInspector]
	public Transform UISkillbar;
	public int skillPoints;
	
	public bool echolocation;
	
	public int SkillPoints{
		set{
			skillPoints = value;
		}
		get{
			return skillPoints;
		}
	}
	
	[SerializeField]
	public bool CarefulStep;
	[SerializeField]
	public bool Dodge=true;
	[SerializeField]
	bool electrician;
	public bool Electrician{
		set{
			// This setter assigns an absolute modifier, so setting the same value again is
			// harmless, unlike the additive setters below.
			electrician = value;
			if(electrician)
				Core.Player.electricityModifier = 0.5f;
			else
				Core.Player.electricityModifier = 1f;
		}
		get{
			return electrician;
		}
	}
	public bool EnemyOfTheForest;
	public bool NightShadows;
	[SerializeField]
	bool farsight;
	/// <summary>
	/// The camera distance is applied through setfarsight, which does nothing while Core.CamMain is
	/// null. initialize calls setfarsight again.
	/// </summary>
	public bool Farsight{
		set{
			farsight = value;
			setfarsight();
		}
		get{
			return farsight;
		}
	}
	public bool FriendOfTheForest;
	[SerializeField]
	bool extraHotbar1;
	public bool ExtraHotbar1{
		set{
			extraHotbar1 = value;
			if(extraHotbar1)
				addInvSlot(Core.Hotbar);
			else
				removeInvSlot(Core.Hotbar);
		}
		get{
			return extraHotbar1;
		}
	}
	[SerializeField]
	bool extraHotbar2;
	public bool ExtraHotbar2{
		set{
			extraHotbar2 = value;
			if(extraHotbar2)
				addInvSlot(Core.Hotbar);
			else
				removeInvSlot(Core.Hotbar);
		}
		get{
			return extraHotbar2;
		}
	}
	[SerializeField]
	bool extraHotbar3;
	public bool ExtraHotbar3{
		set{
			extraHotbar3 = value;
			if(extraHotbar3)
				addInvSlot(Core.Hotbar);
			else
				removeInvSlot(Core.Hotbar);
		}
		get{
			return extraHotbar3;
		}
	}
	[SerializeField]
	bool extraInv1;
	public bool ExtraInv1{
		set{
			extraInv1 = value;
			// Each extra-inventory skill adds two inventory slots, and each extra-hotbar skill
			// adds one hotbar slot.
			if(extraInv1){
				addInvSlot(Core.Inventory);
				addInvSlot(Core.Inventory);
			}else{
				removeInvSlot(Core.Inventory);
				removeInvSlot(Core.Inventory);
			}
		}
		get{
			return extraInv1;
		}
	}
	[SerializeField]
	bool extraInv2;
	public bool ExtraInv2{
		set{
			extraInv2 = value;
			if(extraInv2){
				addInvSlot(Core.Inventory);
				addInvSlot(Core.Inventory);
			}else{
				removeInvSlot(Core.Inventory);
				removeInvSlot(Core.Inventory);
			}
		}
		get{
			return extraInv2;
		}
	}
	[SerializeField]
	bool lessHealth1;
	public bool LessHealth1{
		set{
			lessHealth1 = value;
			// Example: health 100 of 100 becomes 50 of 50 when the skill is switched on. Switching
			// it off restores maxHealth to 100 but leaves health at 50, since the clamp only
			// lowers health.
			if(lessHealth1)
				Core.Player.maxHealth -= 50;
			else
				Core.Player.maxHealth += 50;
			Core.Player.health = Mathf.Clamp(Core.Player.health, 0f, Core.Player.maxHealth);
		}
		get{
			return lessHealth1;
		}
	}
	[SerializeField]
	bool lessStamina1;
	public bool LessStamina1{
		set{
			lessStamina1 = value;
			if(lessStamina1)
				Core.Player.maxStamina -= 25f;
			else
				Core.Player.maxStamina += 25f;
			Core.Player.stamina = Mathf.Clamp(Core.Player.stamina, 0f, Core.Player.maxStamina);
		}
		get{
			return lessStamina1;
		}
	}
	[SerializeField]
	bool moreHealth1;
	public bool MoreHealth1{
		set{
			moreHealth1 = value;
			if(moreHealth1)
				Core.Player.maxHealth += 50;
			else
				Core.Player.maxHealth -= 50;
		}
		get{
			return moreHealth1;
		}
	}
	[SerializeField]
	bool moreStamina1;
	public bool MoreStamina1{
		set{
			moreStamina1 = value;
			if(moreStamina1)
				Core.Player.maxStamina += 25f;
			else
				Core.Player.maxStamina -= 25f;
		}
		get{
			return moreStamina1;
		}
	}
	[SerializeField]
	bool widerFOV;
	public bool WiderFOV{
		set{
			widerFOV = value;
			// The change is additive: setting WiderFOV to true while it is already true adds
			// another 0.4. PlayerSkill.initialize skips calls that would change nothing for this
			// reason.
			if(widerFOV)
				Core.Player.FOVskillModifier += 0.4f;
			else
				Core.Player.FOVskillModifier -= 0.4f;
		}
		get{
			return widerFOV;
		}
	}
	[SerializeField]
	bool narrowerFOV;
	public bool NarrowerFOV{
		set{
			narrowerFOV = value;
			if(narrowerFOV)
				Core.Player.FOVskillModifier -= 0.25f;
			else
				Core.Player.FOVskillModifier += 0.25f;
		}
		get{
			return narrowerFOV;
		}
	}
	[SerializeField]
	bool perception1;
	public bool Perception1{
		set{
			perception1 = value;
			if(perception1)
				Core.Player._transform.Find("CursorTopMask").GetComponent<tk2dSprite>().scale = new Vector3(2f, 2f, 2f);
			else
				Core.Player._transform.Find("CursorTopMask").GetComponent<tk2dSprite>().scale = new Vector3(1.3f, 1.3f, 1.3f);
		}
		get{
			return perception1;
		}
	}
	[SerializeField]
	bool poisonVulnerability;
	public bool PoisonVulnerability{
		set{
			poisonVulnerability = value;
			if(poisonVulnerability)
				Core.Player.poisonResistance -= 0.3f;
			else
				Core.Player.poisonResistance += 0.3f;
		}
		get{
			return poisonVulnerability;
		}
	}
	[SerializeField]
	bool clumsy;
	public bool Clumsy{
		set{
			clumsy = value;
			if(clumsy)
				Core.Player.durabilityModifier += 0.4f;
			else
				Core.Player.durabilityModifier -= 0.4f;
		}
		get{
			return clumsy;
		}
	}
	[SerializeField]
	bool cook;
	public bool Cook{
		set{
			cook = value;
			if(cook)
				Core.Player.expGainModifier += 0.2f;
			else
				Core.Player.expGainModifier -= 0.2f;
		}
		get{
			return cook;
		}
	}
	[SerializeField]
	bool shakyHands;
	public bool ShakyHands{
		set{
			shakyHands = value;
			if(shakyHands)
				Core.Player.handlingModifier -= 0.5f;
			else
				Core.Player.handlingModifier += 0.5f;
		}
		get{
			return shakyHands;
		}
	}
	[SerializeField]
	bool runner;
	public bool Runner{
		set{
			runner = value;
			// The change is a multiplication, so switching on and then off returns runSpeed to its
			// start, up to float rounding. It also combines with Slow in either order: 10 becomes
			// 10.8, then about 9.82 with Slow.
			if(runner)
				Core.Player.runSpeed *= 1.08f;
			else
				Core.Player.runSpeed /= 1.08f;
		}
		get{
			return runner;
		}
	}
	[SerializeField]
	bool slow;
	public bool Slow{
		set{
			slow = value;
			if(slow)
				Core.Player.runSpeed /= 1.1f;
			else
				Core.Player.runSpeed *= 1.1f;
		}
		get{
			return slow;
		}
	}
	[SerializeField]
	bool specialAttack = true;
	public bool SpecialAttack{
		set{
			specialAttack = value;
		}
		get{
			return specialAttack;
		}
	}
	[SerializeField]
	bool strong;
	public bool Strong{
		set{
			strong = value;
			if(strong)
				Core.Player.strengthModifier += 0.3f;
			else
				Core.Player.strengthModifier -= 0.3f;
		}
		get{
			return strong;
		}
	}

	/// <summary>
	/// These durations are passed to the player's effects when the third eye starts and when its
	/// regeneration starts.
	/// </summary>
	public float thirdEyeActiveTime;
	public float thirdEyeRegenTime;
	[SerializeField]
	bool thirdEye;
	public bool ThirdEye{
		set{
			thirdEye = value;
			setThirdEye();
		}
		get{
			return thirdEye;
		}
	}
	[HideInInspector]
	public bool thirdEyeOn = false;
	[SerializeField]
	public bool Vigilant;
	[SerializeField]
	bool weak;
	public bool Weak{
		set{
			weak = value;
			if(weak)
				Core.Player.strengthModifier -= 0.2f;
			else
				Core.Player.strengthModifier += 0.2f;
		}
		get{
			return weak;
		}
	}

	public bool meleeDamage;
	public bool lootChance;
	public bool canActivateThirdEye = true;

	// Use this for initialization
	void Start () {
		// On a fresh game, chosen and initialized are first cleared on every skill prefab under
		// Resources/Skills. Otherwise PlayerSkill.initialize's early return would skip any listed
		// skill whose chosen flag is already true.
		if(!Core.loadingGame){
			Object[] objs = Resources.LoadAll("Skills", typeof(GameObject));
			for(int i=0; i<objs.Length; i++){
				if(objs[i] != null){
					PlayerSkill skill = (objs[i] as GameObject).GetComponent<PlayerSkill>();
					skill.chosen = false;
					skill.initialized = false;
				}
			}
			initialize();
		}
		if(Application.isPlaying){
			UISkillbar = Core.UI.bars.transform.Find("Skillbar");	
		}
	}
	
	public void onPlayerDeath(){
		canActivateThirdEye = true;
	}
		
	public void deactivateSkills(){
		// Takes a snapshot of the player's items before any skill is switched off, so items lost
		// along with removed slots can be found afterwards.
		List<InvItemClass> itemsBeforeReset = Core.Inventory.getAllItemsInPlayer();
		// The loop runs backwards because PlayerSkill.initialize(false) removes the skill from
		// this list; a forward loop would skip the entry after each removal.
		for(int i=skills.Count-1; i>=0; i--){
			if(skills[i] != null){
				skills[i].initialize(false);
			}
		}
		List<InvItemClass> itemsNow = Core.Inventory.getAllItemsInPlayer();
		// Removes each item still held from the snapshot, one match per item. Whatever remains,
		// such as the contents of the two slots taken away by ExtraInv1, is spawned as dropped
		// items.
		for(int i=0; i<itemsNow.Count; i++)
			itemsBeforeReset.Remove(itemsNow[i]);
		for(int i=0; i<itemsBeforeReset.Count; i++){
			Core.Player.spawnDroppedInvItem(itemsBeforeReset[i]);
		}
	}
	
	public void initialize(){
		// Runs only while initialized is false, which SaveState.loadValues arranges before calling
		// it again. PlayerSkill.initialize(true) adds a skill to skills only when it is missing,
		// so the list does not grow while it is being walked.
		if (!initialized) {
			initialized = true;
			for(int i=0; i<skills.Count; i++){
				if(skills[i] != null){
					skills[i].initialize(true);
				}
			}
			// Applies the camera distance even when Farsight is off, since its setter never ran in
			// that case.
			setfarsight();
		}
	}
	
	public PlayerSkill getSkill(string type){
		for(int i=0; i<skills.Count; i++){
			// Linear search by GameObject name that returns the first match, or null if there is
			// none.
			if(skills[i].gameObject.name == type)
				return skills[i];
		}
		return null;
	}
	
	void setfarsight(){
		if(Core.CamMain != null){
			if(farsight)
				Core.CamMain.seeDistance = 3.4f;
			else
				Core.CamMain.seeDistance = 5.2f;
		}
	}
	
	void setThirdEye(){
	}
	
	/// <summary>
	/// Outside play mode, only the list's Capacity is raised, not its element count.
	/// </summary>
	void addInvSlot(Inventory inventory){
		if(Application.isPlaying)
			inventory.addSlot();
		else{
			inventory.slots.Capacity++;
		}
	}
	
	void removeInvSlot(Inventory inventory){
		if(Application.isPlaying)
			inventory.removeSlot();
		else{
		}
	}
	
	public void activateThirdEye(){
		// Activation needs both the skill and an unspent charge. Without the skill the player sees
		// a localized message, while a spent charge does nothing.
		if(thirdEye){
			if(canActivateThirdEye){
				Core.Player.currentDestFOV = Core.Player.thirdEyeFOV;
				thirdEyeOn = true;
				canActivateThirdEye = false;
				Core.Player.effects.activate(CharacterEffectType.thirdEye, thirdEyeActiveTime, 0);
			}
		}else{
			Core.Player.displayMessage(Language.Get("Playermsg_dontHaveSkill", "UI"));
		}
	}
	
	public void deactivateThirdEye(){
		if(thirdEyeOn){
			Core.Player.currentDestFOV = Core.Player.defaultFOV;
			thirdEyeOn = false;
			// Ending the third eye starts its regeneration effect; the charge stays spent until
			// regenThirdEye runs.
			Core.Player.effects.activate(CharacterEffectType.thirdEyeRegen, thirdEyeRegenTime, 0);
		}
	}
	
	public void regenThirdEye(){
		canActivateThirdEye = true;
	}

	public class SaveState{
		public List<PlayerSkill.SaveState> availableSkillsStates = new List<PlayerSkill.SaveState>();
		public List<PlayerSkill.SaveState> skillsStates = new List<PlayerSkill.SaveState>();

		public SaveState(){
		}

		public SaveState(PlayerSkills skills){
			for(int i=0; i<skills.availableSkills.Count; i++){
				availableSkillsStates.Add(new PlayerSkill.SaveState(skills.availableSkills[i]));
			}
			for(int i=0; i<skills.skills.Count; i++){
				skillsStates.Add(new PlayerSkill.SaveState(skills.skills[i]));
			}
		}

		public void loadValues(PlayerSkills skills){
			// Clears chosen on every progression skill first, so initialize(true) reapplies each
			// loaded skill instead of returning early.
			for(int i=0; i<Core.Player.skills.progressionSkills.Count; i++){
				if(Core.Player.skills.progressionSkills[i] != null){
					Core.Player.skills.progressionSkills[i].chosen = false;
				}
			}
			skills.skills.Clear();
			for(int i=0; i<skillsStates.Count; i++){
				// Names not found in progressionSkills are skipped, so such a skill is dropped
				// from the rebuilt list.
				addSkill(skills.skills, skillsStates[i].type);
			}
			skills.availableSkills.Clear();
			for(int i=0; i<availableSkillsStates.Count; i++){
				addSkill(skills.availableSkills, availableSkillsStates[i].type);
			}
			// Clearing initialized lets initialize run its loop again over the rebuilt list.
			skills.initialized = false;
			skills.initialize();
		}
		
		void addSkill(List<PlayerSkill> skills, string type){
			for(int i=0; i< Core.Player.skills.progressionSkills.Count; i++){
				// The first match by name wins, and null pool entries are passed over.
				if(Core.Player.skills.progressionSkills[i] != null && Core.Player.skills.progressionSkills[i].name == type){
					skills.Add(Core.Player.skills.progressionSkills[i]);
					break;
				}
			}
		}
	}
}
