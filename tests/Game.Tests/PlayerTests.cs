using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
	static void hold(float seconds, params KeyCode[] keys)
	{
		foreach (KeyCode k in keys)
			Input.SetKey(k, true);
		if (seconds > 0f)
			run(seconds);
		EngineLoop.Step();
		foreach (KeyCode k in keys)
			Input.SetKey(k, false);
		EngineLoop.Step();
	}

	/// <summary>From a new game the player walks and runs on the bound keys, takes a hit, dies and wakes up at a respawn tent.</summary>
	[Fact]
	public void J11_thePlayerWalksRunsGetsHitDiesAndWakesAtARespawnTent()
	{
		startNewGame();
		Core.Controller.timeChangeInterval = 1f;
		Player p = Core.Player;
		runUntil(() => !p.performingAction);
		Vector3 start = p.transform.position;
		hold(1f, KeyCode.W);
		float walked = p.transform.position.z - start.z;
		Assert.InRange(walked, 100f, 150f);
		Assert.Equal(start.x, p.transform.position.x, 3);
		Assert.Equal(p.maxStamina, p.stamina);

		start = p.transform.position;
		Input.SetKey(KeyCode.LeftShift, true);
		hold(1f, KeyCode.A);
		Input.SetKey(KeyCode.LeftShift, false);
		Assert.InRange(start.x - p.transform.position.x, walked * 1.5f, walked * 2f);
		Assert.InRange(p.stamina, p.maxStamina - 12f, p.maxStamina - 8f);

		float health = p.health;
		p.getHit(30f);
		Assert.Equal(health - 30f, p.health);
		bool died = false;
		p.onPlayerDeathDelegate += () => died = true;
		p.getHit(1000f);
		Assert.True(died && !p.alive && p.dying);
		runUntil(() => p.alive && !p.performingAction);
		Assert.Equal(p.maxHealth, p.health);
		Assert.Contains(Core.WorldGenerator.playerRespawnPoints, s => Core.trueDistance(s.transform.position, p.transform.position) < 1f);
		Assert.InRange(Core.UI.transform.Find("LowHealthOverlay").GetComponent<tk2dSprite>().color.a, 0f, 0.5f);
	}

	/// <summary>A run empties the stamina and the player runs again only with a quarter back; relative controls
	/// walk where the player faces.</summary>
	[Fact]
	public void aRunEmptiesTheStaminaAndRelativeControlsWalkWhereThePlayerFaces()
	{
		startNewGame();
		Player p = Core.Player;
		Core.Controller.timeChangeInterval = 1f;
		runUntil(() => !p.performingAction);
		p.stamina = 10f;
		Input.SetKey(KeyCode.LeftShift, true);
		Input.SetKey(KeyCode.S, true);
		runUntil(() => p.stamina == 0f);
		EngineLoop.Step();
		Assert.False(p.running);
		runUntil(() => p.running);
		Assert.InRange(p.stamina, p.maxStamina / 4f - 0.5f, p.maxStamina / 4f + 0.5f);
		Input.SetKey(KeyCode.S, false);
		Input.SetKey(KeyCode.LeftShift, false);

		// Facing the mouse on the right of the screen, Up walks right.
		p.relativeControls = true;
		Input.mousePosition = new Vector3(Screen.width - 10f, Screen.height / 2f, 0f);
		run(1f);
		Vector3 start = p.transform.position;
		hold(0.5f, KeyCode.W);
		Assert.True(p.transform.position.x - start.x > 50f);
		Assert.InRange(p.transform.position.z - start.z, -5f, 5f);
	}

	/// <summary>The rifle from the hotbar: reloaded from the backpack's ammo, fired only while aimed, one shot a click.</summary>
	[Fact]
	public void aFirearmReloadsFromTheBackpackAndFiresOnlyWhileAimed()
	{
		startNewGame();
		Player player = Core.Player;
		runUntil(() => !player.performingAction);
		Core.Hotbar.slots[1].createItem("weapon_rifle_01_boltAction", 1);
		Core.Inventory.slots[0].createItem("ammo_single_mediumCal", 7);
		key(KeyCode.Alpha2);
		key(KeyCode.R);
		run(2f);
		InvItemClass rifle = player.currentItem;
		Assert.Equal(5, rifle.ammo);
		Assert.Equal(2, Core.Inventory.haveItemAmountInPlayer("ammo_single_mediumCal"));
		Character zombie = Core.AddPrefab("Characters/Zombie", player.transform.position + new Vector3(0f, 0f, 250f), Quaternion.Euler(90f, 0f, 0f)).GetComponent<Character>();
		use(zombie.transform.position, 0.6f);
		Assert.Equal(5, rifle.ammo);
		// Aimed at it while the camera leans toward the mouse, the spread narrows to the rifle's least.
		Input.SetMouseButton(1, true);
		point(zombie.transform.position);
		run(1f);
		Assert.True(player.aiming);
		Assert.Equal(1f, player.currentAim);
		use(zombie.transform.position, 0.6f);
		Input.SetMouseButton(1, false);
		Assert.Equal(4, rifle.ammo);
		Assert.Equal(10f, zombie.health);
	}
}
