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

	/// <summary>From a new game the player walks and runs on the bound keys, takes a hit, dies and wakes up at a respawn tent,
	/// and the state survives a save and a load.</summary>
	[Fact]
	public void J11_thePlayerMovesRunsGetsHitDiesAndIsSaved()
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

		p.getHit(25f);
		p.gainExp(40);
		p.fedToday = true;
		Vector3 at = p.transform.position;
		Core.saveManager.Save(true, true, false);
		loadGame();
		p = Core.Player;
		Assert.Equal(at, p.transform.position);
		Assert.Equal(75f, p.health);
		Assert.Equal(40f, p.experience);
		Assert.True(p.fedToday && !p.firstPlay);
	}

	/// <summary>A run empties the stamina and the player runs again only with a quarter back; relative controls
	/// walk where the player faces; the debug fast mode (F5) runs without stamina drain and makes a lethal hit
	/// (F3) leave 1 health.</summary>
	[Fact]
	public void playerRules_exhaustionRelativeControlsAndFastMode()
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
		p.relativeControls = false;

		Core.debugKeys = true;
		hold(0f, KeyCode.F5);
		Input.SetKey(KeyCode.LeftShift, true);
		Input.SetKey(KeyCode.S, true);
		run(0.1f);
		float stamina = p.stamina;
		start = p.transform.position;
		run(0.5f);
		Assert.InRange(start.z - p.transform.position.z, 290f, 310f);
		Assert.Equal(stamina, p.stamina);
		Input.SetKey(KeyCode.S, false);
		hold(0f, KeyCode.F3);
		Assert.True(p.alive);
		Assert.Equal(1f, p.health);
	}
}
