/*
 * Tests the experience machine's levelling from start to finish. openMachine starts a new game,
 * puts night mushrooms in backpack slot 0 and opens a spawned machine; each click on that slot
 * then feeds one item into the gauge. Filling the gauge grants a skill point and opens the skills
 * menu, where chooseSkill selects a tile and confirms it. The first test checks the gauge, that
 * the player can't leave while a skill is pending, and the save on leaving; the second checks that
 * chosen skills survive a load and that death clears them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Levelling at the experience machine and the skills (J17).</summary>
public class SkillTests : GameTest
{
	/// <summary>
	/// First throws if no progression skill has this name.
	/// </summary>
	static PlayerSkill skill(string name) => Core.Player.skills.progressionSkills.First(s => s.name == name);

	/// <summary>A new game, the player awake, exp items in his backpack and the machine opened.</summary>
	static void openMachine(int mushrooms)
	{
		startNewGame();
		// Waits for the player's opening action to end before giving items and using the machine.
		runUntil(() => !Core.Player.performingAction);
		Core.Inventory.slots[0].createItem("exp_bio2_nightMushroom_01", mushrooms);
		// The machine is placed 40 units along x from the player, and the short run lets it settle
		// before activate opens the levelling menu.
		GameObject machine = Core.AddPrefab("Objects/ExperienceMachine", Core.Player.transform.position + new Vector3(40f, 0f, 0f), Quaternion.Euler(90f, 0f, 0f));
		run(0.1f);
		machine.GetComponent<Item>().activate();
		runUntil(() => Core.UI.LevelingMenu.openedAndTweened);
	}

	static void chooseSkill(string name)
	{
		// First throws if no tile shows this skill; clicking the tile selects it and Confirm
		// spends the point.
		UISkill tile = Core.SkillsMenu.GetComponentsInChildren<UISkill>().First(t => t.skill.name == name);
		click(tile.transform.position);
		click(Core.SkillsMenu.transform.Find("Confirm").position);
	}

	[Fact]
	public void J17_expItemsFillTheGaugeToASkillPointWhoseSkillAppliesAtOnceAndShowsOnTheSkillbar()
	{
		openMachine(3);
		Player player = Core.Player;
		click(Core.Inventory.slots[0].UIInvSlot.transform.position);
		// One mushroom gives 50 experience, so 3 items drop to 2 and one more click fills the
		// gauge.
		Assert.Equal(50f, player.experience);
		Assert.Equal(2, Core.Inventory.slots[0].invItem.amount);
		// Half a gauge is not enough: after 1.5 s the skills menu is still closed.
		run(1.5f);
		Assert.False(Core.SkillsMenu.opened);
		click(Core.Inventory.slots[0].UIInvSlot.transform.position);
		runUntil(() => Core.SkillsMenu.opened);
		// The machine is not left while a skill is to be chosen.
		click(Core.UI.LevelingMenu.transform.Find("Close").position);
		Assert.True(player.inLevelingMenu && Core.SkillsMenu.opened);
		Assert.Equal(1, player.skills.SkillPoints);
		chooseSkill("thirdEye");
		Assert.True(player.skills.ThirdEye && skill("thirdEye").chosen);
		Assert.Equal(1, player.currentLevel);
		Assert.Equal("Dose: 2", Core.UI.LevelingMenu.Dose.text);
		Assert.Equal(0, player.skills.SkillPoints);
		Assert.False(Core.SkillsMenu.opened);

		// Leaving the machine saves; back in the world the third eye's effect shows on the skillbar.
		System.DateTime saved = Core.saveManager.lastTimeSaved;
		click(Core.UI.LevelingMenu.transform.Find("Close").position);
		runUntil(() => !player.inLevelingMenu && !Core.forbidInputs && Time.timeScale == 1f);
		Assert.True(Core.saveManager.lastTimeSaved > saved);
		// F1 is held for one engine step; Single then demands exactly one effect icon, the third
		// eye's.
		Input.SetKey(KeyCode.F1, true);
		EngineLoop.Step();
		Input.SetKey(KeyCode.F1, false);
		Assert.Equal(CharacterEffectType.thirdEye, Core.Skillbar.effectIcons.Single().characterEffect.type);
	}

	[Fact]
	public void chosenSkillsComeBackWithALoad_theMenusStillOfferTheirSkills_deathTurnsEverySkillOff()
	{
		openMachine(5);
		// Five mushrooms give enough experience for two skill points, so the skills menu opens
		// twice.
		for (int i = 0; i < 5; i++)
			click(Core.Inventory.slots[0].UIInvSlot.transform.position);
		runUntil(() => Core.SkillsMenu.opened);
		chooseSkill("moreHealth");
		runUntil(() => Core.SkillsMenu.opened);
		chooseSkill("runner");
		click(Core.UI.LevelingMenu.transform.Find("Close").position);
		runUntil(() => !Core.Player.inLevelingMenu && !Core.forbidInputs && Time.timeScale == 1f);

		loadGame();
		Player player = Core.Player;
		Assert.Equal(2, player.currentLevel);
		// After the load, moreHealth raises max health from 100 to 150 and runner raises run speed
		// from 15 by 8%, compared to 3 decimal places.
		Assert.Equal(150f, player.maxHealth);
		Assert.Equal(15f * 1.08f, player.runSpeed, 3);
		Core.SkillPointsMenu.open();
		// The menu still offers all 4 skills, including those already chosen.
		Assert.Equal(4, Core.SkillPointsMenu.UISkills.Count);
		Core.SkillPointsMenu.close();
		// A 1000 damage hit kills the player; death empties the skill list and returns health and
		// speed to their base values.
		player.getHit(1000f);
		Assert.Empty(player.skills.skills);
		Assert.Equal(100f, player.maxHealth);
		Assert.Equal(15f, player.runSpeed, 3);
		Assert.False(skill("moreHealth").chosen || skill("runner").chosen);
	}
}
