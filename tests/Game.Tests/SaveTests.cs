using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>Saving a game and loading it back after a restart, and a damaged save refused.</summary>
public class SaveTests : GameTest
{
	string sav => Path.Combine(dataPath, "prof1", "sav.dat");

	/// <summary>The saved world JSON, decrypted, objects in id order (the load rebuilds them in reverse).</summary>
	string savedWorld()
	{
		JObject save = JObject.Parse(new SimpleAES().Decrypt(File.ReadAllText(sav)));
		save["savedObjs"] = new JArray(save["savedObjs"].OrderBy(o => (int)o["ID"]));
		return save.ToString();
	}

	/// <summary>Every object registered by id: its name, its parent's id and where it is.</summary>
	static string registered() => string.Join("\n", Core.saveManager.uniqueIdDict.Where(kv => kv.Value != null).OrderBy(kv => kv.Key)
		.Select(kv => kv.Key + " " + kv.Value.name + " " + Core.getIDFrom(kv.Value.parent) + " " + Mathf.Round(kv.Value.position.x) + "," + Mathf.Round(kv.Value.position.z)));

	static StringWriter captureLog()
	{
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		return log;
	}

	/// <summary>A save turns the profile active with its day and writes the world: every saved object by an id of its own, the dynamic ones with the dropped carrots in sav.dat.</summary>
	[Fact]
	public void J6_aSaveTurnsTheProfileActiveAndWritesEverySavedObjectByItsOwnId()
	{
		startNewGame();
		Assert.False(Core.saveManager.loadGameProfiles().profiles[0].Active);
		Core.Player.spawnDroppedInvItemm(false, "carrot", 2);
		new GameObject("Camp").AddComponent<Location>();
		run(0.5f);
		Core.saveManager.Save(true, true, false);
		GameProfile profile = Core.saveManager.loadGameProfiles().profiles[0];
		Assert.True(profile.Active && profile.day == 1);
		Transform[] saved = Core.saveManager.staticObjects.Concat(Core.saveManager.dynamicObjects).Where(t => t != null).ToArray();
		Assert.Equal(saved.Length, saved.Select(t => t.GetComponent<SaveableObject>().uniqueId).Where(id => id > 0).Distinct().Count());
		JToken objs = JObject.Parse(savedWorld())["savedObjs"];
		Assert.Equal(Core.saveManager.dynamicObjects.Select(t => t.GetComponent<SaveableObject>().uniqueId).OrderBy(id => id), objs.Select(o => (int)o["ID"]));
		Assert.Contains(objs, o => (string)o["Name"] == "DroppedItem");
		// A location with no collider is saved too.
		Assert.Contains(objs, o => (string)o["Name"] == "Camp" && o["lS"] != null);
		Assert.True(File.Exists(sav.Replace("sav.dat", "savs.dat")));
	}

	[Fact]
	public void J7_aGamePlayedToAChangeComesBackWhenItsProfileIsPlayedAfterARestart()
	{
		TextWriter console = Console.Out;
		try {
			startNewGame();
			runUntil(() => !Core.Player.performingAction);
			Vector3 spawn = Core.Player.transform.position;
			int start = Core.Controller.CurrentTime;

			// Played to a change: a walk, a hit, some experience and a meal, nails picked up, carrots dropped, the clock on.
			// The walk goes south, towards the start chunk's respawn tent: walking away from it, the view trigger can leave
			// it while its grid nodes stay entered, and the load, which enters every location in the grid's range, differs.
			Input.SetKey(KeyCode.S, true);
			run(1f);
			Input.SetKey(KeyCode.S, false);
			Core.Player.getHit(25f);
			Core.Player.gainExp(40);
			Core.Player.fedToday = true;
			Core.Player.spawnDroppedInvItemm(false, "nail", 4);
			run(0.1f);
			UnityEngine.Object.FindObjectsOfType<Item>().Single(i => i.isDroppedItem).activate();
			Core.Player.spawnDroppedInvItemm(false, "carrot", 2);
			// The world grid catches up with the walk before the save, as the load's refresh does at once: a poll comes
			// within 0.6 s and its pass enters one node in range a frame (40 to 54 frames here, under 0.9 s).
			run(2f);
			Vector3 pos = Core.Player.transform.position;
			int time = Core.Controller.CurrentTime;
			Assert.True(Core.trueDistance(spawn, pos) > 50f && time > start);

			Core.saveManager.Save(true, true, false);
			string world = registered();
			string save = savedWorld();
			byte[] bytes = File.ReadAllBytes(sav);

			StringWriter log = captureLog();
			loadGame();
			Assert.DoesNotContain("Exception:", log.ToString());
			Assert.DoesNotContain("Error:", log.ToString());
			Assert.Equal(bytes, File.ReadAllBytes(sav));  // no save while loading
			Assert.Equal(world, registered());
			Assert.Equal(pos, Core.Player.transform.position);
			Assert.Equal(time, Core.Controller.CurrentTime);
			Assert.Equal(4, Core.Inventory.haveItemAmountInPlayer("nail"));
			Assert.Equal("carrot", UnityEngine.Object.FindObjectsOfType<Item>().Single(i => i.isDroppedItem).GetComponent<Inventory>().slots[0].invItem.type);
			// Saved again at once, every part is as it was: player, inventory, clock, weather, flags, journal, objects...
			Core.saveManager.Save(true, true, false);
			Assert.Equal(save, savedWorld());
			// The loaded carrots are picked up like any others.
			UnityEngine.Object.FindObjectsOfType<Item>().Single(i => i.isDroppedItem).activate();
			Assert.Equal(2, Core.Inventory.haveItemAmountInPlayer("carrot"));
		} finally {
			Console.SetOut(console);
		}
	}

	/// <summary>
	/// At night only a forced save writes. A save that decrypts but lacks its parts is reported as corrupted, one that
	/// does not decrypt fails at the decrypt: either way the load stops before any object is built and the files stay as they are.
	/// </summary>
	[Fact]
	public void aSaveAtNightWritesOnlyWhenForced_aDamagedSaveIsReportedAndNothingOfItIsLoaded()
	{
		startNewGame();
		byte[] firstSave = File.ReadAllBytes(sav);
		Core.Controller.CurrentTime = (int)Core.Controller.nightTime;
		Core.saveManager.Save(true, true, false);
		Assert.Equal(firstSave, File.ReadAllBytes(sav));
		Core.saveManager.Save(true, true, true);
		Assert.NotEqual(firstSave, File.ReadAllBytes(sav));

		SimpleAES aes = new SimpleAES();
		File.WriteAllText(Path.Combine(dataPath, "profs.dat"), aes.Encrypt("{\"majorVersion\":" + Core.majorVersion + ",\"minorVersion\":" + Core.minorVersion + ",\"profiles\":[{\"id\":1,\"Active\":true,\"day\":3}]}"));
		Directory.CreateDirectory(Path.GetDirectoryName(sav));
		File.WriteAllText(sav.Replace("sav.dat", "savs.dat"), aes.Encrypt(""));
		TextWriter console = Console.Out;
		foreach (var (damaged, reported) in new[] { (aes.Encrypt("{\"savedObjs\":[{\"Name\":\"Chest\",\"ID\":5,\"pID\":-1,\"Active\":true,\"p\":[0,0,0],\"r\":[0,0,0,1],\"s\":[1,1,1]}]}"), "SAVE FILE CORRUPTED!"), ("damaged", "FormatException") }) {
			File.WriteAllText(sav, damaged);
			StringWriter log = captureLog();
			try {
				restart();
				startMenu();
				MainMenu menu = Core.UI.mainMenu;
				press(menu.playBtn);
				press(menu.profilesMenu.GetComponentInChildren<GameProfileBtn>().gameObject);
				press(menu.gameProfileAdvanced.transform.Find("Play").gameObject);
				run(4f);
			} finally {
				Console.SetOut(console);
			}
			Assert.Contains(reported, log.ToString());
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<WorldChunk>(true));
			Assert.Empty(Core.saveManager.uniqueIdDict);
			Assert.Equal(damaged, File.ReadAllText(sav));
		}
	}
}
