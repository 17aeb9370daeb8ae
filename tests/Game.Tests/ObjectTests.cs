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
	}

	static GameObject spawn(string prefab, Vector3 offset, float yaw = 0f) =>
		Core.AddPrefab("Objects/" + prefab, Core.Player.transform.position + offset, Quaternion.Euler(90f, yaw, 0f));

	/// <summary>The mouse over a world point (the main camera looks straight down), kept there while the camera leans toward it.</summary>
	static void point(Vector3 world)
	{
		Camera cam = Core.CamMain.GetComponent<Camera>();
		float aspect = (float)Screen.width / Screen.height;
		for (int i = 0; i < 30; i++) {
			Vector3 local = Quaternion.Inverse(cam.transform.rotation) * (world - cam.transform.position);
			Input.mousePosition = new Vector3((local.x / (cam.orthographicSize * aspect) + 1f) / 2f * Screen.width, (local.y / cam.orthographicSize + 1f) / 2f * Screen.height, 0f);
			EngineLoop.Step();
		}
	}

	/// <summary>A click at a UI point (screen x, y are UI world x, z).</summary>
	static void click(Vector3 ui)
	{
		Input.mousePosition = new Vector3(ui.x, ui.z, 0f);
		EngineLoop.Step();
		Input.SetMouseButton(0, true);
		EngineLoop.Step();
		Input.SetMouseButton(0, false);
		run(0.4f);
	}

	/// <summary>A short click on a world object.</summary>
	static void use(Transform target)
	{
		point(target.position);
		Input.SetMouseButton(0, true);
		EngineLoop.Step();
		Input.SetMouseButton(0, false);
		run(0.4f);
	}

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

	static void key(KeyCode k)
	{
		Input.SetKey(k, true);
		EngineLoop.Step();
		Input.SetKey(k, false);
		run(0.3f);
	}

	static bool said(string text) =>
		Core.Player.GetComponentsInChildren<CharacterMessage>().Any(m => m.textMesh.text == text);

	[Fact]
	public void J18_theItemMenuShowsTheObjectsIconsAndRunsTheOneLetGoOn()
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
	}

	[Fact]
	public void J19_doorsOpenCloseBreakAndUnlockWithTheirKeyOrALockpickAndKeepTheirStateThroughALoad()
	{
		startGame();
		Door door = spawn("Door", new Vector3(0f, 0f, 80f)).GetComponent<Door>();
		Door metal = spawn("Door", new Vector3(0f, 0f, -300f)).GetComponent<Door>();
		metal.type = Door.Type.metal;
		run(0.1f);
		Assert.Equal(7, door.graphUpdateScene.setTag);
		use(door.transform);
		Assert.True(door.opened);
		Assert.Equal(0, door.graphUpdateScene.setTag);
		use(door.transform);
		Assert.False(door.opened);
		Assert.Equal(7, door.graphUpdateScene.setTag);

		// Blows take a door's health until it breaks into a doorway; a metal one shrugs off what may not damage metal.
		door.getHit(60, Core.Player.transform);
		Assert.Equal(40, door.health);
		metal.getHit(60, Core.Player.transform);
		Assert.Equal(100, metal.health);
		metal.getHit(60, Core.Player.transform, true, true);
		metal.getHit(60, Core.Player.transform, true, true);
		Assert.True(metal.destroyed && !metal.sprite1.gameObject.activeSelf);
		Assert.Equal(0, metal.graphUpdateScene.setTag);

		// Locked: a click only says so; the key icon needs the key in the journal, a lock without key type takes a lockpick.
		Door locked = spawn("LockedDoor", new Vector3(60f, 0f, 0f)).GetComponent<Door>();
		run(0.1f);
		use(locked.transform);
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
		use(locked.transform);
		Assert.True(locked.opened);

		Locked picklock = spawn("LockedDoor", new Vector3(-60f, 0f, 0f)).GetComponent<Locked>();
		picklock.keyType = "";
		run(0.1f);
		menu(picklock.transform, "Lockpick");
		Assert.True(picklock.locked && said("Playermsg_noLockpick"));
		Core.Inventory.slots[1].createItem("lockpick", 2);
		menu(picklock.transform, "Lockpick");
		Assert.False(picklock.locked);
		Assert.Equal(1, Core.Inventory.haveItemAmountInPlayer("lockpick"));

		foreach (Door d in new Door[] { door, metal, locked, picklock.GetComponent<Door>() })
			Core.addToSaveable(d.gameObject, true);
		Core.saveManager.Save(true, true, false);
		loadGame();
		Door[] doors = Object.FindObjectsOfType<Door>();
		Assert.Equal(4, doors.Length);
		Assert.Equal(40, doors.Single(d => d.gameObject.name == "Door" && d.type == Door.Type.wooden).health);
		Assert.True(doors.Single(d => d.type == Door.Type.metal).destroyed);
		Door unlocked = doors.Single(d => d.opened);
		Assert.Equal("LockedDoor", unlocked.gameObject.name);
		Assert.False(unlocked.GetComponent<Locked>().locked);
	}
}
