using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>World objects: the item menu, doors and locks, padlocks, construction, power and lights, feeder, lure, liquid, placement (J18-J23).</summary>
public class ObjectTests : GameTest
{
	static void startGame()
	{
		startNewGame();
		runUntil(() => !Core.Player.performingAction);
		// A day passes in seconds: the tests start in the morning.
		Core.Controller.CurrentTime = 400;
	}

	static GameObject spawn(string prefab, Vector3 offset) =>
		Core.AddPrefab("Objects/" + prefab, Core.Player.transform.position + offset, Quaternion.Euler(90f, 0f, 0f));

	/// <summary>A click at a UI point (screen x, y are UI world x, z), then time for the click to settle.</summary>
	static void click(Vector3 ui, float settle = 0.4f)
	{
		GameTest.click(ui);
		if (settle > 0f)
			run(settle);
	}

	static void use(Component target) => use(target.transform.position);
	static void use(GameObject target) => use(target.transform.position);

	/// <summary>Holds the mouse on the object until its item menu opens, then lets go over the icon of that type.</summary>
	static void menu(Transform target, string icon)
	{
		point(target.position);
		Input.SetMouseButton(0, true);
		runUntil(() => Core.Player.inItemMenu, 2f);
		Transform chosen = Core.ItemMenu.icons.First(i => i.type == icon).transform;
		Input.mousePosition = new Vector3(chosen.position.x, chosen.position.z, 0f);
		run(0.1f);
		Input.SetMouseButton(0, false);
		run(0.4f);
	}

	/// <summary>A key press, then time for the game to react.</summary>
	new static void key(KeyCode k)
	{
		GameTest.key(k);
		run(0.3f);
	}

	static bool said(string text) =>
		Core.Player.GetComponentsInChildren<CharacterMessage>().Any(m => m.textMesh.text == text);

	[Fact]
	public void J19_aDoorOpensAndClosesAndALockedOneOpensWithTheKeyInTheJournal()
	{
		startGame();
		Door door = spawn("Door", new Vector3(0f, 0f, 80f)).GetComponent<Door>();
		run(0.1f);
		Assert.Equal(7, door.graphUpdateScene.setTag);
		use(door);
		Assert.True(door.opened);
		Assert.Equal(0, door.graphUpdateScene.setTag);
		use(door);
		Assert.False(door.opened);
		Assert.Equal(7, door.graphUpdateScene.setTag);

		// Locked: a click only says so; the key icon needs the key in the journal.
		Door locked = spawn("LockedDoor", new Vector3(60f, 0f, 0f)).GetComponent<Door>();
		run(0.1f);
		use(locked);
		Assert.False(locked.opened);
		Assert.True(said("Playermsg_locked"));
		menu(locked.transform, "Key");
		Assert.True(said("Playermsg_noKey") && locked.GetComponent<Locked>().locked);
		Core.Inventory.slots[0].createItem("key_shed", 1);
		key(KeyCode.Tab);
		click(Core.Inventory.slots[0].UIInvSlot.transform.position);
		key(KeyCode.Tab);
		Assert.True(Core.UI.journal.keysDict.ContainsKey("key_shed"));
		menu(locked.transform, "Key");
		Assert.False(locked.GetComponent<Locked>().locked);
		use(locked);
		Assert.True(locked.opened);
	}

	/// <summary>Blows take a door's health until it breaks into a doorway, a punch past it hits it once, a metal one shrugs off
	/// what may not damage metal; a lock without key type takes a lockpick; doors keep their state through a load.</summary>
	[Fact]
	public void doorsBreakUnderBlowsAndOpenWithALockpickWhereNoKeyFits_andKeepTheirStateThroughALoad()
	{
		startGame();
		Door door = spawn("Door", new Vector3(0f, 0f, 80f)).GetComponent<Door>();
		Door metal = spawn("Door", new Vector3(0f, 0f, -300f)).GetComponent<Door>();
		metal.type = Door.Type.metal;
		run(0.1f);
		door.getHit(60, Core.Player.transform);
		Assert.Equal(40, door.health);
		// A punch past it reaches the door and its body at once: the fists' damage, once.
		use(door.transform.position + new Vector3(0f, 0f, 200f));
		Assert.Equal(35, door.health);
		metal.getHit(60, Core.Player.transform);
		Assert.Equal(100, metal.health);
		metal.getHit(60, Core.Player.transform, true, true);
		metal.getHit(60, Core.Player.transform, true, true);
		Assert.True(metal.destroyed && !metal.sprite1.gameObject.activeSelf);
		Assert.Equal(0, metal.graphUpdateScene.setTag);

		Locked picklock = spawn("LockedDoor", new Vector3(-60f, 0f, 0f)).GetComponent<Locked>();
		picklock.keyType = "";
		run(0.1f);
		menu(picklock.transform, "Lockpick");
		Assert.True(picklock.locked && said("Playermsg_noLockpick"));
		Core.Inventory.slots[1].createItem("lockpick", 2);
		menu(picklock.transform, "Lockpick");
		Assert.False(picklock.locked);
		Assert.Equal(1, Core.Inventory.haveItemAmountInPlayer("lockpick"));
		use(picklock);
		// The door swung 60 degrees the negative way: its hinge angle reads 300.
		picklock.GetComponent<Door>().body.localRotation = Quaternion.Euler(0f, 0f, -60f);

		foreach (Door d in new Door[] { door, metal, picklock.GetComponent<Door>() })
			Core.addToSaveable(d.gameObject, true);
		Core.saveManager.Save(true, true, false);
		loadGame();
		Door[] doors = Object.FindObjectsOfType<Door>();
		Assert.Equal(3, doors.Length);
		Assert.Equal(35, doors.Single(d => d.gameObject.name == "Door" && d.type == Door.Type.wooden).health);
		Assert.True(doors.Single(d => d.type == Door.Type.metal).destroyed);
		Door unlocked = doors.Single(d => d.opened);
		Assert.Equal("LockedDoor", unlocked.gameObject.name);
		Assert.False(unlocked.GetComponent<Locked>().locked);
		Assert.Equal(-60f, unlocked.rot, 0.01f);
	}

	[Fact]
	public void J18_theItemMenuRunsTheIconLetGoOn()
	{
		startGame();
		GameObject cupboard = spawn("Cupboard", new Vector3(60f, 0f, 0f));
		run(0.1f);
		menu(cupboard.transform, "Eye");
		Assert.True(said("cupboard_examine"));
		Assert.False(Core.Player.inItemMenu);
		runUntil(() => Core.ItemMenu.icons.Count == 0, 2f);
		menu(cupboard.transform, "Container");
		Assert.True(cupboard.GetComponent<Inventory>().open);
		// A typed cursor plays the hit clip of its type.
		tk2dSpriteAnimator cursor = Core.Player.cursor.GetComponent<tk2dSpriteAnimator>();
		cursor.Library = new GameObject("CursorClips").AddComponent<tk2dSpriteAnimation>();
		cursor.Library.clips = new[] { "HandOpen", "HandHit" }.Select(n => new tk2dSpriteAnimationClip { name = n, frames = new[] { new tk2dSpriteAnimationFrame() } }).ToArray();
		Core.Player.cursor.doAction("Open", "Hand");
		Core.Player.cursor.doAction("Hit");
		EngineLoop.Step();
		Assert.Equal("HandHit", cursor.CurrentClip.name);
	}

	[Fact]
	public void J20_aPadlockOpensOnlyOnTheCodeFromTheGamesRandomNumbers()
	{
		startGame();
		GameObject chest = spawn("PadlockedChest", new Vector3(-60f, 0f, 0f));
		run(0.1f);
		Padlock padlock = chest.GetComponent<Padlock>();
		var numbers = Core.randomNumberGenerator.numbersDict;
		Assert.Equal("" + numbers["padlock_shed_a"].number + numbers["padlock_shed_b"].number, padlock.combination);
		Assert.Equal(4, padlock.combination.Length);
		// 1000 is never the code: the second number has two digits.
		use(chest);
		Transform wheels = Core.UI.padlock.transform;
		click(wheels.Find("Number0").position, 0f);
		click(wheels.Find("Confirm").position);
		Assert.True(said("Playermsg_padlockFail"));
		Assert.True(Core.UI.padlock == null && padlock != null);
		Assert.Equal("0000", padlock.currentCombination);
		use(chest);
		wheels = Core.UI.padlock.transform;
		// A click above a wheel's middle turns it down, on or below the middle up.
		for (int i = 0; i < 4; i++) {
			int digit = padlock.combination[i] - '0';
			Vector3 wheel = wheels.Find("Number" + i).position + new Vector3(0f, 0f, digit > 5 ? 20f : 0f);
			for (int n = 0; n < (digit > 5 ? 10 - digit : digit); n++)
				click(wheel, 0f);
		}
		click(wheels.Find("Confirm").position);
		Assert.True(said("Playermsg_padlockSuccess"));
		Assert.True(padlock == null && Core.Player.itemInteractingWith == null);
		use(chest);
		Assert.True(chest.GetComponent<Inventory>().open);

		// Four icons, a custom one among them, sit apart; the custom one runs its action (an onActivate trigger giving a nail).
		GameObject crate = spawn("Cupboard", new Vector3(0f, 0f, -60f));
		crate.GetComponent<Item>().draggable = true;
		CustomCursorAction knock = crate.AddComponent<CustomCursorAction>();
		knock.cursorType = "Talk";
		knock.actionText = "Knock";
		GameEvents give = new GameObject("Give").AddComponent<GameEvents>();
		give.events.Add(new GameEvent { type = GameEvent.Type.addOrRemoveItem, amount = 1, activeModifier = true });
		give.events[0].prefabList.Add(Resources.Load("Items/nail"));
		EventTriggers triggers = crate.AddComponent<EventTriggers>();
		triggers.eventTriggers.Add(new EventTrigger { type = EventTrigger.Type.onActivate, gameEvents = give });
		run(0.1f);
		point(crate.transform.position);
		Input.SetMouseButton(0, true);
		runUntil(() => Core.Player.inItemMenu, 2f);
		Assert.Equal(new[] { -90f, -30f, 30f, 90f }, Core.ItemMenu.icons.Select(i => i.transform.localPosition.x));
		Transform talk = Core.ItemMenu.icons.Single(i => i.type == "Talk").transform;
		Input.mousePosition = new Vector3(talk.position.x, talk.position.z, 0f);
		run(0.1f);
		Input.SetMouseButton(0, false);
		run(0.4f);
		Assert.Equal(1, Core.Inventory.haveItemAmountInPlayer("nail"));

		// An interactive picture opens over the paused game; a click on it switches it, Escape closes it.
		InteractiveItem picture = crate.AddComponent<InteractiveItem>();
		picture.onTrigger = picture.offTrigger = triggers;
		picture.open();
		Transform shown = Core.UI.transform.Find("InteractiveItem");
		Assert.True(shown.gameObject.activeSelf && Time.timeScale == 0f);
		click(shown.position);
		Assert.True(picture.isOn);
		key(KeyCode.Escape);
		Assert.True(!shown.gameObject.activeSelf && Time.timeScale == 1f);
		// With no triggers it switches too, and shows the texture of its state.
		picture.onTrigger = picture.offTrigger = null;
		picture.textureOn = "lit";
		picture.textureOff = "dark";
		picture.open();
		click(shown.position);
		Assert.Equal("dark", shown.GetComponent<Renderer>().material.mainTexture.name);
		click(shown.position);
		Assert.Equal("lit", shown.GetComponent<Renderer>().material.mainTexture.name);
		key(KeyCode.Escape);
	}

	[Fact]
	public void J21_theConstructionMenuListsWhatAFeederNeedsAndBuildsItFromThoseItems()
	{
		startGame();
		Feeder feeder = spawn("Feeder", new Vector3(60f, 0f, 0f)).GetComponent<Feeder>();
		run(0.1f);
		Core.Inventory.slots[0].createItem("wood", 3);
		Core.Inventory.slots[1].createItem("nail", 10);
		use(feeder);
		Assert.True(Core.ConstructionMenu.open);
		ConstructionIcon icon = Core.ConstructionMenu.icons.Single();
		Input.mousePosition = new Vector3(icon.transform.position.x, icon.transform.position.z, 0f);
		run(0.1f);
		ConstructionPopupItem[] rows = Core.ConstructionPopup.items.ToArray();
		Assert.Equal(new[] { "needs: 2", "needs: 3" }, rows.Select(r => r.needResources.text));
		Assert.Equal("youHave: 3", rows[0].haveResources.text);
		click(icon.transform.position);
		Assert.True(Core.Player.constructing && Core.Player.progressBar != null);
		runUntil(() => !Core.Player.constructing, 5f);
		Assert.Null(feeder.GetComponent<Constructible>());
		Assert.True(feeder.isEnabled);
		Assert.Equal(1, Core.Inventory.haveItemAmountInPlayer("wood"));
		Assert.Equal(7, Core.Inventory.haveItemAmountInPlayer("nail"));

		// The pointer going straight from one icon onto the next shows only the next one's rows.
		Constructible two = spawn("Feeder", new Vector3(-60f, 0f, 0f)).GetComponent<Constructible>();
		two.options.Add(two.options[0]);
		run(0.1f);
		use(two);
		foreach (ConstructionIcon i in Core.ConstructionMenu.icons) {
			Input.mousePosition = new Vector3(i.transform.position.x, i.transform.position.z, 0f);
			run(0.1f);
		}
		Assert.Equal(2, Core.ConstructionPopup.items.Count);
	}

	/// <summary>Short of items nothing is built; barricading a door costs 3 wood and 7 nails and dismantling it gives back 40 %,
	/// rounded down; a door broken while open is rebuilt from 5 wood and 9 nails and opens at the first click.</summary>
	[Fact]
	public void constructionNeedsAllItsItems_aBarricadeGivesSomeBack_aBrokenDoorIsRebuilt()
	{
		startGame();
		Door door = spawn("Door", new Vector3(-60f, 0f, 0f)).GetComponent<Door>();
		Core.Inventory.slots[0].createItem("wood", 2);
		Core.Inventory.slots[1].createItem("nail", 7);
		run(0.1f);
		menu(door.transform, "Hammer");
		click(Core.ConstructionMenu.icons.Single().transform.position);
		Assert.True(said("Playermsg_noResources"));
		Assert.False(Core.Player.constructing);
		key(KeyCode.Escape);
		Assert.False(Core.ConstructionMenu.open);

		Core.Inventory.slots[2].createItem("wood", 1);
		menu(door.transform, "Hammer");
		click(Core.ConstructionMenu.icons.Single().transform.position);
		runUntil(() => door.barricaded, 5f);
		Assert.Equal(0, Core.Inventory.haveItemAmountInPlayer("wood") + Core.Inventory.haveItemAmountInPlayer("nail"));
		use(door);
		Assert.False(door.opened);
		Assert.Equal("dismantle", Core.ConstructionMenu.icons.Single().type);
		click(Core.ConstructionMenu.icons.Single().transform.position);
		runUntil(() => !door.barricaded, 5f);
		Assert.Equal(1, Core.Inventory.haveItemAmountInPlayer("wood"));
		Assert.Equal(2, Core.Inventory.haveItemAmountInPlayer("nail"));

		// A door broken while open is rebuilt from 5 wood and 9 nails and then opens at the first click.
		use(door);
		door.getHit(200, Core.Player.transform);
		Core.Inventory.slots[3].createItem("wood", 4);
		Core.Inventory.slots[4].createItem("nail", 7);
		use(door);
		Assert.Equal("door", Core.ConstructionMenu.icons.Single().type);
		click(Core.ConstructionMenu.icons.Single().transform.position);
		runUntil(() => !door.destroyed, 5f);
		Assert.Equal(0, Core.Inventory.haveItemAmountInPlayer("wood") + Core.Inventory.haveItemAmountInPlayer("nail"));
		use(door);
		Assert.True(door.opened);
	}

	[Fact]
	public void J22_fuelPowersTheGeneratorsLampWhichLightsThePathNodesUntilTheFuelRunsOutAndAFlareBurnsOut()
	{
		startGame();
		GameObject go = spawn("Generator", new Vector3(60f, 0f, 0f));
		Generator generator = go.GetComponent<Generator>();
		Item lamp = go.transform.Find("Lamp").GetComponent<Item>();
		Light2D light = lamp.itemLight.light;
		run(0.1f);
		use(go);
		Assert.False(generator.isOn || light.gameObject.activeSelf);
		uint unlit = node(lamp.transform.position).penalty;

		generator.addFuel(20.9f);
		Assert.Equal(20f, generator.fuel);
		use(go);
		Assert.True(generator.isOn && lamp.hasPower && light.gameObject.activeSelf);
		runUntil(() => node(lamp.transform.position).penalty >= unlit + light.litPenalty, 5f);
		// Under a tenth of the tank the lamp flickers on low power; empty, it fades out and its nodes are unlit.
		runUntil(() => generator.lowPower, 5f);
		Assert.True(lamp.itemLight.lowPower);
		runUntil(() => !generator.isOn, 5f);
		Assert.False(lamp.hasPower);
		runUntil(() => !light.gameObject.activeSelf, 5f);
		Assert.Equal(unlit, node(lamp.transform.position).penalty);
		// Fuelled and switched on again, the lamp shines again.
		generator.addFuel(20f);
		use(go);
		run(0.5f);
		Assert.True(light.gameObject.activeSelf && light.LightIntensity > 0f);

		Flare flare = spawn("Flare", new Vector3(0f, 0f, -60f)).GetComponent<Flare>();
		run(1f);
		Assert.Contains(flare.light2D, Core.Controller.logicLights);
		run(5f);
		Assert.True(flare.light2D == null && flare.lightFlare == null);
	}

	static Pathfinding.GraphNode node(Vector3 at)
	{
		foreach (Pathfinding.NavGraph graph in AstarPath.active.graphs) {
			Pathfinding.GridGraph grid = graph as Pathfinding.GridGraph;
			if (grid != null)
				foreach (Pathfinding.GraphNode n in grid.GetNodesInArea(new Bounds(at, new Vector3(40f, 40f, 40f))))
					return n;
		}
		return null;
	}

	[Fact]
	public void J23_aBuiltFeederServesOnceAFeedTimeAndALureIsPlacedFromTheHotbar()
	{
		startGame();
		Player player = Core.Player;
		Feeder feeder = spawn("Feeder", new Vector3(60f, 0f, 0f)).GetComponent<Feeder>();
		run(0.1f);
		// Built, it serves from the feed time before night, once.
		feeder.enable();
		use(feeder);
		Assert.True(said("Playermsg_feederInactive"));
		Core.Controller.CurrentTime = (int)Core.Controller.nightTime - 35;
		runUntil(() => feeder.Active, 5f);
		player.health = 20f;
		use(feeder);
		Assert.Equal(player.maxHealth, player.health);
		Assert.False(feeder.Active);
		Core.Controller.CurrentTime = 400;

		// Placing: the lure's preview follows the mouse and is green on clear ground within reach.
		Core.Hotbar.slots[1].createItem("lure_meat", 2);
		key(KeyCode.Alpha2);
		ProxyItem proxy = Object.FindObjectOfType<ProxyItem>();
		Vector3 spot = player.transform.position + new Vector3(-80f, 0f, 0f);
		point(spot);
		Assert.True(proxy.canPlace);
		use(spot, 1.5f);
		Lure placed = Object.FindObjectsOfType<Lure>().Single(l => l.GetComponent<ProxyItem>() == null);
		Assert.True(Vector3.Distance(spot, placed.transform.position) < 5f);
		Assert.Equal(1, Core.Hotbar.slots[1].invItem.amount);
	}

	/// <summary>A preview over a door is red and places nothing; a lure draws a creature that does not see the player and is eaten;
	/// a fire sets spilled liquid alight, which spreads to liquid within reach, weighs on the path nodes, sets the player
	/// walking into it on fire and dies down after 20 s.</summary>
	[Fact]
	public void nothingIsPlacedOverADoor_aLureIsEaten_burningLiquidSpreadsAndDiesDown()
	{
		startGame();
		Player player = Core.Player;
		Door door = spawn("Door", new Vector3(0f, 0f, 80f)).GetComponent<Door>();
		Core.Hotbar.slots[1].createItem("lure_meat", 2);
		key(KeyCode.Alpha2);
		ProxyItem proxy = Object.FindObjectOfType<ProxyItem>();
		point(door.transform.position);
		Assert.False(proxy.canPlace);
		use(door.transform.position, 1.5f);
		Assert.Null(Object.FindObjectsOfType<Lure>().FirstOrDefault(l => l.GetComponent<ProxyItem>() == null));

		// A lure draws a creature that does not see the player; it eats the lure up and goes on.
		Vector3 at = player.transform.position;
		Character pig = Core.AddPrefab("Characters/Pig", at + new Vector3(0f, 0f, -500f), Quaternion.Euler(90f, 180f, 0f)).GetComponent<Character>();
		GameObject lure = spawn("Lure", new Vector3(0f, 0f, -650f));

		// A fire touching spilled liquid sets it alight; the fire spreads to liquid within reach, weighs on the path nodes, and dies down after 20 s.
		Liquid near = spawn("Liquid", new Vector3(0f, 0f, 200f)).GetComponent<Liquid>();
		Liquid next = spawn("Liquid", new Vector3(50f, 0f, 200f)).GetComponent<Liquid>();
		Liquid far = spawn("Liquid", new Vector3(200f, 0f, 200f)).GetComponent<Liquid>();
		GameObject fire = new GameObject("fire");
		fire.transform.position = near.transform.position;
		fire.AddComponent<Rigidbody>();
		fire.AddComponent<BoxCollider>();
		fire.AddComponent<Burn>();
		runUntil(() => node(near.transform.position).penalty == 10000u, 2f);
		Assert.True(near.burning && next.burning && !far.burning);
		// The player walking into it catches fire.
		Input.SetKey(KeyCode.W, true);
		runUntil(() => player.effects.hasEffectType(CharacterEffectType.burn), 3f);
		Input.SetKey(KeyCode.W, false);
		runUntil(() => pig.eating, 15f);
		run(20f);
		Assert.False(next.burning);
		runUntil(() => node(near.transform.position).penalty == 1u, 2f);
		Assert.True(lure == null && !pig.eating);
	}
}
