/*
 * Spawns creatures around the player from their prefabs in a fresh game and advances the engine
 * with run, runUntil and EngineLoop.Step, then checks their behaviour, health, animation clips,
 * effects and spawning through public state. Each test starts a new game before anything else, so
 * the player, Core and the spawner exist when the helpers are called. The helpers take positions
 * relative to the player's current position, so moving or teleporting him shifts every later
 * spawn. Many waits are bounded runUntil calls, so a behaviour that never arrives fails on its
 * time limit.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Creatures, damage and effects, projectiles and night spawning (J24-J27).</summary>
public class CreatureTests : GameTest
{
	/// <summary>
	/// The x rotation of 90 turns a creature's up vector, its heading, from +y to +z, and yaw then
	/// turns it about the vertical: yaw 0 heads along +z and yaw 180 along -z. A zombie at +400 z
	/// with yaw 180 therefore faces the player.
	/// </summary>
	static Character spawn(string type, Vector3 offset, float yaw = 0f) =>
		Core.AddPrefab("Characters/" + type, Core.Player.transform.position + offset, Quaternion.Euler(90f, yaw, 0f)).GetComponent<Character>();

	/// <summary>
	/// Throws when no clip is playing, which is why the later wait on the zombie's attack uses the
	/// null-conditional form instead.
	/// </summary>
	static string clip(Character c) => c.animator.CurrentClip.name;

	/// <summary>
	/// Returns null when no instance exists, so a runUntil can poll it until one appears.
	/// </summary>
	static T first<T>() where T : Component => Object.FindObjectsOfType<T>().FirstOrDefault();

	[Fact]
	public void J24_aZombieSeesChasesAndHitsThePlayerWhoStrikesItDead()
	{
		startNewGame();
		Player player = Core.Player;
		Character zombie = spawn("Zombie", new Vector3(0f, 0f, 400f), 180f);
		Character chomper = spawn("ChomperBlue", new Vector3(300f, 0f, 400f), 90f);
		// Waiting for listening before chasing requires the zombie to pass through that state, not
		// only to end up chasing.
		runUntil(() => zombie.behaviour == Character.Behaviour.listening, 5f);
		runUntil(() => zombie.behaviour == Character.Behaviour.chasingTarget, 5f);
		Assert.Same(player.transform, zombie.target);
		Assert.Contains(zombie, player.charactersAttackingMe);
		// Its growl calls the aggressive creatures around to it.
		Assert.Equal(Character.Behaviour.running, chomper.behaviour);
		MeleeSensor sensor = null;
		// The assignment inside the condition keeps the first MeleeSensor found; its appearance
		// marks the moment the attack lands.
		runUntil(() => (sensor = first<MeleeSensor>()) != null, 10f);
		Assert.Equal("Attack1", clip(zombie));
		Assert.True(Core.trueDistance(zombie.transform, player.transform) < 70f);
		runUntil(() => player.health < 100f, 1f);
		// One zombie hit costs exactly 10 from the player's 100.
		Assert.Equal(90f, player.health);
		// Strikes at the zombie's position with 0.6 on each pass until it is no longer alive.
		while (zombie.alive)
			use(zombie.transform.position, 0.6f);
		Assert.Equal("Death1", clip(zombie));
		Assert.DoesNotContain(zombie, player.charactersAttackingMe);
	}

	[Fact]
	public void J25_hitsLowerACreaturesHealthUntilItDiesIntoACorpseWithItsLoot()
	{
		startNewGame();
		Player player = Core.Player;
		Character zombie = spawn("Zombie", new Vector3(0f, 0f, 300f));
		run(0.5f);
		zombie.getHit(20f, player.transform, false, true, true);
		// A 20-point hit leaving 40 means the zombie starts at 60, which is also the denominator
		// of the bar check below.
		Assert.Equal(40f, zombie.health);
		EngineLoop.Step();
		Assert.Equal("Hit1", clip(zombie));
		Assert.Equal(Character.Behaviour.chasingTarget, zombie.behaviour);
		Assert.Same(player.transform, zombie.target);
		EnemyHealthBar bar = Core.UI.enemyHealthBar;
		Assert.Same(zombie.gameObject, bar.currentObj);
		// The health bar's clip width is the health fraction, 40 / 60 ≈ 0.667, compared to three
		// decimals.
		Assert.Equal(40f / 60f, bar.full.clipTopRight.x, 3);
		// A killing blow: the death clip, then a corpse to search with the creature's loot.
		zombie.getHit(40f, player.transform, false, true, true);
		Assert.False(zombie.alive);
		runUntil(() => clip(zombie) == "Death1", 1f);
		// The corpse turns into a searchable Item only some time after the death clip starts,
		// hence the wait.
		runUntil(() => zombie.GetComponent<Item>() != null, 5f);
		Assert.Equal("zombie", zombie.GetComponent<Item>().name);
		Assert.True(zombie.GetComponent<Item>().isSelectable && zombie.GetComponent<Selectable>().selectable);
		Assert.True(zombie.GetComponent<Collider>().isTrigger);
		// The path-follower is gone from the corpse, so it can no longer move.
		Assert.Null(zombie.GetComponent<AIPath>());
		Inventory loot = zombie.GetComponent<Inventory>();
		Assert.Equal(Inventory.InvType.itemInv, loot.invType);
		Assert.Equal(2, loot.slots[0].invItem.amount);
	}

	[Fact]
	public void J26_aSpitFliesIntoThePlayerAWallOrItsTimeout()
	{
		startNewGame();
		Player player = Core.Player;
		Character lizard = spawn("Lizard", new Vector3(0f, 0f, 300f), 180f);
		Bullet spit = null;
		runUntil(() => (spit = first<Bullet>()) != null, 10f);
		Assert.Equal("Attack2", clip(lizard));
		runUntil(() => !spit.gameObject.activeSelf, 1.5f);
		// One spit costs 6 from 100.
		Assert.Equal(94f, player.health);
		Assert.Contains(Object.FindObjectsOfType<tk2dSprite>(), s => s.name == "Shotsplat1");

		// A wall stops a bullet with an impact.
		GameObject wall = new GameObject("Wall");
		// Layer 15 is the layer these tests give to walls; the walled-in rabbit test uses it too.
		wall.layer = 15;
		wall.transform.position = player.transform.position + new Vector3(0f, 0f, -300f);
		wall.AddComponent<BoxCollider>().size = new Vector3(200f, 50f, 20f);
		// Fired from 100 units behind the player toward -z, the bullet meets the wall placed 300
		// units behind him.
		Transform shot = Core.AddPooledPrefab("FX", "bullet", player.transform.position + new Vector3(0f, 4f, -100f), Quaternion.Euler(90f, 180f, 0f));
		runUntil(() => !shot.gameObject.activeSelf, 1.5f);
		Assert.Contains(Object.FindObjectsOfType<tk2dSprite>(), s => s.name == "bullet_hit_1");
		// One that hits nothing is taken back after its longevity.
		shot = Core.AddPooledPrefab("FX", "bullet", player.transform.position + new Vector3(0f, 4f, 100f), Quaternion.Euler(90f, 0f, 0f));
		// Still active after 0.9 seconds and gone by 1.1, the bullet's lifetime falls within that
		// window.
		run(0.9f);
		Assert.True(shot.gameObject.activeSelf);
		run(0.2f);
		Assert.False(shot.gameObject.activeSelf);
		// Health is still 94, so neither bullet touched the player.
		Assert.Equal(94f, player.health);
	}

	[Fact]
	public void J27_aHardNightSpawnsItsNocturnalsAroundThePlayerAtMostItsAmountUntilDawnClearsThem()
	{
		startNewGame();
		Player player = Core.Player;
		CharacterSpawner spawner = Core.CharacterSpawner;
		Location home = player.whereAmI.location;
		Assert.NotNull(home);
		// One minute before nightTime, so the night begins during the wait.
		Core.Controller.CurrentTime = (int)Core.Controller.nightTime - 1;
		runUntil(() => spawner.nocturnalCharacters.Count == 2, 10f);
		NightScenarios.NightCharacter slot = Core.nightScenarios.currentScenario.characters[0];
		Assert.Equal(2, slot.spawned);
		Assert.All(spawner.nocturnalCharacters, g => Assert.True(g.name == "ChomperBlue" && g.GetComponent<Character>().nocturnal
			&& Mathf.Abs(Core.trueDistance(g.transform, player.transform) - 1500f) < 1f));
		Assert.Equal(2, spawner.spawnedCharacters.Count);
		// The scenario's amount is the most at once; one that dies and is removed frees one place.
		Core.Controller.CurrentTime = (int)Core.Controller.nightTime + 1;
		run(spawner.spawnInterval + 0.5f);
		Assert.Equal(2, spawner.nocturnalCharacters.Count);
		// Leaving the player's range releases the creature, and its slot count drops from 2 to 1.
		spawner.nocturnalCharacters[0].GetComponent<Character>().onExitPlayerTrigger2();
		run(0.1f);
		Assert.Equal(1, slot.spawned);
		run(spawner.spawnInterval + 0.5f);
		Assert.Equal(2, slot.spawned);
		// Destroyed entries compare equal to null, so only live creatures are counted.
		Assert.Equal(2, spawner.nocturnalCharacters.Count(g => g != null));
		// Dawn clears them.
		GameObject[] night = spawner.nocturnalCharacters.Where(g => g != null).ToArray();
		// Two minutes before dayTime, dawn falls within the next 0.2 seconds of running.
		Core.Controller.CurrentTime = (int)Core.Controller.dayTime - 2;
		run(0.2f);
		Assert.Empty(spawner.nocturnalCharacters);
		Assert.All(night, g => Assert.True(g == null));
	}

	/// <summary>A spawn "in front of" a target, spawn points that roll once a call, and outdoors at night a pursuing chomper.</summary>
	[Fact]
	public void spawnsInFrontOfATarget_spawnPointsRollOnceACall_outdoorsAtNightAChomperPursues()
	{
		startNewGame();
		Player player = Core.Player;
		CharacterSpawner spawner = Core.CharacterSpawner;
		Location home = player.whereAmI.location;
		// "In front of" a target: along its heading, at the distance.
		Transform mark = Core.AddPrefab("Waypoints/Waypoint", player.transform.position, Quaternion.Euler(90f, 30f, 0f)).transform;
		// The mark's yaw of 30 makes its heading diagonal, so the expected position checks the
		// direction as well as the distance.
		Character front = spawner.spawnCharacterAround(mark.gameObject, mark.up, 300f, "Zombie", false, false, false, true);
		Assert.Equal(mark.position + mark.up * 300f, front.transform.position);
		// A spawn point rolls once a call: a sure one spawns once each time, a hopeless one never.
		GameObject holder = new GameObject("Spawns");
		CharacterSpawnPoint sure = new GameObject("Sure").AddComponent<CharacterSpawnPoint>();
		CharacterSpawnPoint never = new GameObject("Never").AddComponent<CharacterSpawnPoint>();
		// The chained assignment gives both points the same parent, which is where their spawns
		// are then counted.
		sure.transform.parent = never.transform.parent = holder.transform;
		sure.type = never.type = CharacterType.Zombie;
		// Only the sure point gets chance 1; never keeps its default and is expected to add
		// nothing.
		sure.spawnChance = 1f;
		int before = home.charactersList.Count;
		sure.spawnCharacter(home);
		sure.spawnCharacter(home);
		never.spawnCharacter(home);
		run(1.1f);
		// Two calls on the sure point yield two zombies, one for each call.
		Assert.Equal(2, holder.GetComponentsInChildren<Zombie>().Length);
		Assert.Equal(before + 2, home.charactersList.Count);

		// Outdoors at night a pursuing chomper comes instead, listed once.
		player.transform.position += new Vector3(2500f, 0f, 0f);
		run(0.6f);
		Core.Controller.CurrentTime = (int)Core.Controller.nightTime + 1;
		runUntil(() => spawner.nocturnalCharacters.Count == 1, 10f);
		Assert.Equal("ChomperBlack_night", spawner.nocturnalCharacters[0].name);
		// This overload of Single asserts that the chomper occurs exactly once in the list.
		Assert.Single(spawner.spawnedCharacters, spawner.nocturnalCharacters[0]);
	}

	/// <summary>Every kind starts as a Character; sounds, culling, teleport, cut in half, patrol and hiding.</summary>
	[Fact]
	public void creaturesStartHearTeleportSplitAndHide()
	{
		startNewGame();
		Player player = Core.Player;
		string[] kinds = { "Banshee", "ChomperBlue", "Dog", "Lizard", "Pig", "Rabbit", "Zombie" };
		// Zombie has no class of its own; its component is the base Character.
		System.Type[] classes = { typeof(Banshee), typeof(Chomper), typeof(Dog), typeof(Lizard), typeof(Pig), typeof(Rabbit), typeof(Character) };
		// Facing away from the player, out of his sight (1500) and theirs.
		Character[] all = kinds.Select((k, i) => spawn(k, new Vector3(i * 200f - 600f, 0f, -2000f), 180f)).ToArray();
		run(0.5f);
		for (int i = 0; i < all.Length; i++) {
			Assert.Equal(classes[i], all[i].GetType());
			Assert.Equal(kinds[i], all[i].name);
			Assert.True(all[i].alive && all[i].isActive && all[i].isRoutineActive("canSeeEnemy") && all[i].isRoutineActive("checkStuff"));
			Assert.Equal(Character.Behaviour.walking, all[i].behaviour);
		}
		Character dog = all[2], pig = all[4], rabbit = all[5];
		// A dangerous sound: the defensive dog runs to it, the rabbit flees, the neutral pig goes on.
		Vector3 noise = dog.transform.position + new Vector3(300f, 0f, -150f);
		// The noise lands at x 100, z -2150, so the dog (≈335 away), pig (≈180) and rabbit (≈335)
		// are all inside the 500 radius; the pig staying on its walk comes from its kind, not its
		// distance.
		Character.alertInArea(noise, 500f, true, 1f);
		Assert.Equal(Character.Behaviour.running, dog.behaviour);
		Assert.Equal(noise, dog.lastKnownTargetPosition);
		Assert.Equal(Character.Behaviour.escaping, rabbit.behaviour);
		Assert.Equal(Character.Behaviour.walking, pig.behaviour);
		// Culled out of the player's range, woken in it.
		pig.onExitPlayerTrigger2();
		// Culling switches off the character, its component, its path-follower and its animator
		// together.
		Assert.False(pig.isActive || pig.enabled || pig.AIpath.enabled || pig.animator.enabled);
		pig.onEnterPlayerTrigger2();
		Assert.True(pig.isActive && pig.enabled && pig.AIpath.enabled && pig.animator.enabled);

		Character zombie = all[6];
		zombie.attackPlayer();
		zombie.teleport(player.transform.position + new Vector3(300f, 0f, 0f));
		// After attackPlayer, a teleport turns the zombie to face the player, within one degree.
		Assert.True(Vector3.Angle(player.transform.position - zombie.transform.position, zombie.transform.up) < 1f);

		Character chomper = all[1];
		chomper.nocturnal = true;
		// A 100-point hit with these flags cuts the nocturnal chomper in half instead of only
		// killing it.
		chomper.getHit(100f, player.transform, true, true, true);
		Character half = Object.FindObjectsOfType<Chomper>().Single(c => c.name == "ChomperHalf");
		Assert.True(half.alive && half.nocturnal);
		// The surviving half takes the original's place in the spawned list.
		Assert.Contains(half.gameObject, Core.CharacterSpawner.spawnedCharacters);
		Assert.DoesNotContain(chomper.gameObject, Core.CharacterSpawner.spawnedCharacters);
		runUntil(() => chomper.animator == null, 2f);
		// The loot moves to the half and the original keeps no Inventory.
		Assert.Equal("carrot", half.GetComponent<Inventory>().slots[0].invItem.type);
		Assert.Null(chomper.GetComponent<Inventory>());

		GameObject den = new GameObject("Den");
		den.transform.position = player.transform.position + new Vector3(0f, 0f, 1200f);
		HidingPlace place = den.AddComponent<HidingPlace>();
		// A hiding place given a creature type produces its own chomper within 0.1 seconds.
		place.characterType = CharacterType.ChomperBlue;
		run(0.1f);
		Character hider = den.GetComponentInChildren<Chomper>();
		Assert.Same(den, hider.hidingPlace);
		Assert.Contains(hider.AIpath.target, hider.waypoints.Select(w => w.transform));
		runUntil(() => hider.behaviour == Character.Behaviour.idle, 10f);
		Assert.True(hider.isRoutineActive("waitAfterReachingWaypoint"));
		hider.runAway(player.transform.position);
		// Running away sends the hider back toward its den rather than to a waypoint.
		Assert.Same(den.transform, hider.AIpath.target);
		runUntil(() => !hider.gameObject.activeSelf, 5f);
		Assert.True(hider.hiding);
	}

	/// <summary>A hit-and-run strike whose target is gone ends quietly; a walled-in creature still picks a flight point;
	/// a library with only a second idle clip plays it; a banshee under another name reacts to the player's sight.</summary>
	[Fact]
	public void aStrikeWithoutTarget_aWalledInFlight_aLoneSecondIdle_aRenamedBanshee()
	{
		startNewGame();
		Player player = Core.Player;
		Character zombie = spawn("Zombie", new Vector3(0f, 0f, -300f));
		zombie.attackType = AttackType.hitAndRun;
		zombie.attackPlayer();
		runUntil(() => zombie.animator.CurrentClip?.name == "Attack1", 10f);
		// As canSeeEnemy does once the target died.
		zombie.target = null;
		// Half a second of updates with no target must log no exception.
		Assert.DoesNotContain("Exception", logOf(() => run(0.5f)));

		Character rabbit = spawn("Rabbit", new Vector3(-700f, 0f, 0f));
		rabbit.randomRunAwayPosition = true;
		rabbit.runAwayMin = 300f;
		rabbit.runAwayMax = 500f;
		run(0.2f);
		foreach (Vector3 side in new[] { Vector3.right, -Vector3.right, Vector3.forward, -Vector3.forward }) {
			GameObject wall = new GameObject("Wall");
			wall.layer = 15;
			wall.transform.position = rabbit.transform.position + side * 100f;
			// Each wall is 400 long and 20 thick, so the four close a 200-wide box around the
			// rabbit.
			wall.AddComponent<BoxCollider>().size = new Vector3(side.x == 0f ? 400f : 20f, 100f, side.z == 0f ? 400f : 20f);
		}
		// Even boxed in on all sides, the rabbit still picks a flight point and escapes.
		rabbit.runAway(player.transform.position);
		Assert.Equal(Character.Behaviour.escaping, rabbit.behaviour);

		Character pig = spawn("Pig", new Vector3(1000f, 0f, 0f));
		tk2dSpriteAnimation clips = new GameObject("Clips").AddComponent<tk2dSpriteAnimation>();
		// Appends an Idle2 clip with one blank frame to the pig's own clips.
		clips.clips = pig.animator.Library.clips.Append(new tk2dSpriteAnimationClip { name = "Idle2", frames = new[] { new tk2dSpriteAnimationFrame() } }).ToArray();
		pig.animator.Library = clips;
		// Standing still keeps the pig idle long enough for an idle clip to be chosen.
		pig.dontMove = true;
		runUntil(() => pig.animator.CurrentClip?.name == "Idle2", 8f);

		Character banshee = spawn("Banshee", new Vector3(0f, 0f, 600f), 180f);
		banshee.name = "Banshee 2";
		// Pointing at the renamed banshee must still light its SightLight within three seconds.
		point(banshee.transform.position);
		runUntil(() => banshee.transform.Find("SightLight").gameObject.activeSelf, 3f);
	}

	/// <summary>One effect a type undoing only its own share; immobilise, poison protection; bleeding with its icon, splats and bars; the ground.</summary>
	[Fact]
	public void effectsKeepOneATypeAndBleedingTicksWithItsIconUntilItRunsOut()
	{
		startNewGame();
		Player player = Core.Player;
		CharacterEffects effects = player.effects;
		// Bleeding on the player ticks with its icon and splats until it runs out; the bars follow.
		tk2dSprite overlay = Core.UI.transform.Find("LowHealthOverlay").GetComponent<tk2dSprite>();
		effects.activate(CharacterEffectType.bleeding, 1f, 5f);
		Assert.True(player.bleeding);
		Assert.Single(Core.Skillbar.effectIcons);
		run(0.5f);
		Assert.InRange(player.health, 70f, 85f);
		// The health bar's x scale is health / 100, compared to three decimals.
		Assert.Equal(player.health / 100f, Core.UI.healthBarFull.scale.x, 3);
		Assert.Contains(Object.FindObjectsOfType<tk2dSprite>(), s => s.name == "BleedSplat");
		// The low-health overlay stays hidden at 70–85 health and shows once health has fallen
		// below 66.
		Assert.Equal(0f, overlay.color.a);
		runUntil(() => !effects.hasEffectType(CharacterEffectType.bleeding), 1f);
		Assert.False(player.bleeding);
		Assert.Empty(Core.Skillbar.effectIcons);
		float health = player.health;
		Assert.True(health < 66f);
		run(0.5f);
		Assert.Equal(health, player.health);
		Assert.True(overlay.color.a > 0f);

		player.skills.Strong = true;
		effects.activate(CharacterEffectType.strength, 0.5f, 1.5f);
		// Strong alone gives 1.3, shown when no effect is left; the 1.5 effect adds its 0.5 share
		// for 1.8.
		Assert.Equal(1.8f, player.strengthModifier, 3);
		effects.activate(CharacterEffectType.strength, 0.5f, 1.2f);
		Assert.Single(effects.activeEffects);
		// The 1.2 effect replaces the first, keeping one effect of the type: 1.3 + 0.2 = 1.5.
		Assert.Equal(1.5f, player.strengthModifier, 3);
		runUntil(() => effects.activeEffects.Count == 0, 1f);
		Assert.Equal(1.3f, player.strengthModifier, 3);

		effects.activate(CharacterEffectType.immobilise, 10f, 0f);
		Assert.True(player.immobilised);
		run(0.5f);
		// Saving and reloading the effects keeps the held immobilise effect, read back with a
		// duration of 5.
		new CharacterEffects.SaveState(effects).loadValues(effects);
		CharacterEffect held = effects.activeEffects.Single();
		Assert.Equal(5f, held.duration);
		effects.deleteThisTypeOfEffect(CharacterEffectType.immobilise);
		Assert.False(player.immobilised);

		effects.activate(CharacterEffectType.protectionFromPoison, 0f, 0f);
		// Poison after protection leaves the player unpoisoned and unharmed; the protection itself
		// remains.
		effects.activate(CharacterEffectType.poison, 1f, 2f);
		run(1.5f);
		Assert.False(player.poisoned);
		Assert.Equal(health, player.health);
		Assert.True(effects.hasEffectType(CharacterEffectType.protectionFromPoison));

		player.isInside = true;
		// Checking the ground on the base's own ground clears isInside.
		player.checkGround();
		Assert.NotNull(player.ground);
		Assert.False(player.isInside);
		// From inside onto a patch with no ground of its own: outside.
		Core.AddPrefab("Traps/infection_splat", player.transform.position, Quaternion.Euler(90f, 0f, 0f));
		player.isInside = true;
		player.checkGround();
		Assert.False(player.isInside);
	}

	/// <summary>A burning creature burns its time and sets the liquid under it alight; an infection patch spreads once and burns.</summary>
	[Fact]
	public void fireBurnsItsTimeAndLightsLiquid_anInfectionSpreadsOnceAndBurns()
	{
		startNewGame();
		Player player = Core.Player;
		Character zombie = spawn("Zombie", new Vector3(0f, 0f, 300f));
		// Burning starts the zombie from its 60 health, so the check below shows health already
		// lost.
		zombie.effects.activate(CharacterEffectType.burn, 1f, 5f, 0.25f, 0f);
		Burn burn = zombie.GetComponent<Burn>();
		run(0.6f);
		Assert.Contains(zombie.GetComponentsInChildren<ParticleSystem>(), p => p.name == "fire_flamesV2_burningEnemy_01");
		Assert.True(zombie.health < 60f);
		Liquid oil = Core.AddPrefab("Objects/Liquid", zombie.transform.position, Quaternion.Euler(90f, 0f, 0f)).GetComponent<Liquid>();
		// Oil placed under the burning zombie must catch fire within half a second.
		runUntil(() => oil.burning, 0.5f);
		runUntil(() => burn == null, 1.5f);
		float health = zombie.health;
		Assert.InRange(health, 30f, 40f);
		run(0.5f);
		// Once Burn is gone, health no longer falls.
		Assert.Equal(health, zombie.health);

		Location home = player.whereAmI.location;
		Vector3 at = player.transform.position + new Vector3(500f, 0f, 0f);
		// The seed patch goes onto the decal height 500 units from the player, parented to the
		// home location.
		Infection seed = Core.AddPrefab("Traps/infection_splat", Core.getYPos(at, PosType.decal1), Quaternion.Euler(90f, 0f, 0f), home.gameObject, true).GetComponent<Infection>();
		// As a patch placed in a level: it spreads at once, once, into copies of itself that do not spread.
		seed.spreadOnStart = true;
		run(4.5f);
		Infection[] patches = Object.FindObjectsOfType<Infection>().Where(i => i != seed).ToArray();
		Assert.NotEmpty(patches);
		// Each spread copy lies 70 units from the seed's position, to whole units.
		Assert.All(patches, i => Assert.Equal(70f, Core.trueDistance(i.transform.position, at), 0));
		Assert.All(patches, i => Assert.Equal(0, i.timesToSpread));
		seed.gameObject.AddComponent<Burn>();
		run(1f);
		// Burning destroys the seed within a second while every spread copy survives.
		Assert.True(seed == null);
		Assert.All(patches, i => Assert.True(i != null));
	}
}
