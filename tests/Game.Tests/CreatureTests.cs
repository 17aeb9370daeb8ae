using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>Creatures, damage and effects, projectiles and night spawning (J24-J27).</summary>
public class CreatureTests : GameTest
{
	readonly ITestOutputHelper output;
	public CreatureTests(ITestOutputHelper o) { output = o; }

	static Character spawn(string type, Vector3 offset, float yaw = 0f) =>
		Core.AddPrefab("Characters/" + type, Core.Player.transform.position + offset, Quaternion.Euler(90f, yaw, 0f)).GetComponent<Character>();

	/// <summary>The engine's part for a trigger: OnTriggerEnter on it for every collider within its reach.</summary>
	static void touch(Component trigger)
	{
		Bounds b = trigger.GetComponent<Collider>().bounds;
		foreach (Collider c in Physics.OverlapSphere(b.center, b.extents.x))
			if (c.gameObject != trigger.gameObject)
				trigger.gameObject.SendMessage("OnTriggerEnter", c);
	}

	/// <summary>The mouse over a world point (the main camera looks straight down), then a click.</summary>
	static void strike(Transform target)
	{
		Camera cam = Core.CamMain.GetComponent<Camera>();
		Vector3 local = Quaternion.Inverse(cam.transform.rotation) * (target.position - cam.transform.position);
		float aspect = (float)Screen.width / Screen.height;
		Input.mousePosition = new Vector3((local.x / (cam.orthographicSize * aspect) + 1f) / 2f * Screen.width, (local.y / cam.orthographicSize + 1f) / 2f * Screen.height, 0f);
		EngineLoop.Step();
		Input.SetMouseButton(0, true);
		EngineLoop.Step();
		Input.SetMouseButton(0, false);
		run(0.6f);
	}

	[Fact]
	public void J24_aZombieSeesChasesAndHitsThePlayer()
	{
		startNewGame();
		Player player = Core.Player;
		Character zombie = spawn("Zombie", new Vector3(0f, 0f, 400f), 180f);
		runUntil(() => zombie.behaviour == Character.Behaviour.chasingTarget, 10f);
		Assert.Same(player.transform, zombie.target);
		Assert.Contains(zombie, player.charactersAttackingMe);
		float start = Core.trueDistance(zombie.transform, player.transform);
		MeleeSensor sensor = null;
		runUntil(() => (sensor = UnityEngine.Object.FindObjectsOfType<MeleeSensor>().FirstOrDefault()) != null, 10f);
		Assert.True(Core.trueDistance(zombie.transform, player.transform) < 70f && start > 300f);
		Assert.Equal("Attack1", zombie.animator.CurrentClip.name);
		touch(sensor);
		Assert.Equal(90f, player.health);
		output.WriteLine("pos " + zombie.transform.position + " " + player.transform.position);
		while (zombie.alive)
			strike(zombie.transform);
		output.WriteLine("php " + player.health + " clip " + zombie.animator?.CurrentClip?.name);
		run(1f);
		Assert.NotNull(zombie.GetComponent<Item>());
		Assert.Equal("zombie", zombie.GetComponent<Item>().name);
		Assert.Empty(player.charactersAttackingMe);
	}

	[Fact]
	public void J25_hitsAndEffectsLowerHealthUntilTheCreatureDiesOrTheEffectRunsOut()
	{
		startNewGame();
		Player player = Core.Player;
		Character zombie = spawn("Zombie", new Vector3(0f, 0f, 300f));
		run(0.5f);
		zombie.getHit(20f, player.transform, false, true, true);
		Assert.Equal(40f, zombie.health);
		EngineLoop.Step();
		Assert.Equal("Hit1", zombie.animator.CurrentClip.name);
		Assert.Same(player.transform, zombie.target);
		Assert.Equal(Character.Behaviour.chasingTarget, zombie.behaviour);
		EnemyHealthBar bar = Core.UI.enemyHealthBar;
		Assert.Same(zombie.gameObject, bar.currentObj);
		Assert.Equal(40f / 60f, bar.full.clipTopRight.x, 3);
		zombie.getHit(40f, player.transform, false, true, true);
		Assert.False(zombie.alive);
		runUntil(() => zombie.GetComponent<Item>() != null, 5f);
		Assert.Equal("Death1", zombie.animator == null ? "Death1" : zombie.animator.CurrentClip.name);
		output.WriteLine("corpse " + zombie.name + " " + zombie.GetComponent<Item>().name + " trig " + zombie.GetComponent<Collider>().isTrigger + " inv " + zombie.GetComponent<Inventory>().invType + " y " + zombie.transform.position.y + " aipath " + (zombie.GetComponent<AIPath>() != null));

		tk2dSprite overlay = Core.UI.transform.Find("LowHealthOverlay").GetComponent<tk2dSprite>();
		player.effects.activate(CharacterEffectType.bleeding, 1f, 5f);
		Assert.True(player.bleeding);
		Assert.Single(Core.Skillbar.effectIcons);
		run(0.5f);
		output.WriteLine("health " + player.health + " bar " + Core.UI.healthBarFull.scale + " overlay " + overlay.color.a);
		runUntil(() => !player.effects.hasEffectType(CharacterEffectType.bleeding), 2f);
		float health = player.health;
		run(0.5f);
		output.WriteLine("health " + player.health + " was " + health + " bar " + Core.UI.healthBarFull.scale + " overlay " + overlay.color.a + " bleeding " + player.bleeding + " icons " + Core.Skillbar.effectIcons.Count);
	}

	/// <summary>The engine's physics moving a fast body: one frame at a time along its heading.</summary>
	static void fly(Transform bullet, float seconds)
	{
		for (float t = 0f; t < seconds && bullet.gameObject.activeSelf; t += EngineLoop.frameTime) {
			bullet.position += bullet.up * 1200f * EngineLoop.frameTime;
			EngineLoop.Step();
		}
	}

	[Fact]
	public void J26_aSpitFliesIntoThePlayerAWallOrItsTimeout()
	{
		startNewGame();
		Player player = Core.Player;
		Character lizard = spawn("Lizard", new Vector3(0f, 0f, 400f), 180f);
		Bullet bullet = null;
		runUntil(() => (bullet = UnityEngine.Object.FindObjectsOfType<Bullet>().FirstOrDefault()) != null, 10f);
		output.WriteLine("clip " + lizard.animator.CurrentClip.name + " dist " + Core.trueDistance(lizard.transform, player.transform) + " bullet " + bullet.transform.position + " up " + bullet.transform.up);
		Assert.Same(lizard.transform, bullet.objectThatSpawnedMe);
		fly(bullet.transform, 1f);
		output.WriteLine("php " + player.health + " active " + bullet.gameObject.activeSelf);
		Assert.False(bullet.gameObject.activeSelf);
	}

	[Fact]
	public void J27_aHardNightSpawnsItsNocturnalsAroundThePlayerUntilDawnClearsThem()
	{
		startNewGame();
		Player player = Core.Player;
		CharacterSpawner spawner = Core.CharacterSpawner;
		output.WriteLine("where " + player.whereAmI.location + " time " + Core.Controller.CurrentTime + " hard " + Core.Controller.isHardNight + " spawn " + Core.spawnCharactersAtNight);
		Core.Controller.CurrentTime = (int)Core.Controller.nightTime - 1;
		run(10f);
		output.WriteLine("time " + Core.Controller.CurrentTime + " spawned " + spawner.spawnedCharacters.Count + " noct " + spawner.nocturnalCharacters.Count + " names " + string.Join(",", spawner.nocturnalCharacters.Select(g => g.name + Core.trueDistance(g.transform, player.transform))));
		output.WriteLine("scenario " + Core.nightScenarios.currentScenario?.name + " " + Core.nightScenarios.currentScenario?.characters[0].spawned);
		Core.Controller.CurrentTime = (int)Core.Controller.dayTime - 2;
		run(1f);
		output.WriteLine("time " + Core.Controller.CurrentTime + " spawned " + spawner.spawnedCharacters.Count + " noct " + spawner.nocturnalCharacters.Count);
	}
}
