using UnityEngine;
using Xunit;

/// <summary>Dialogue, scripted events, journal, dreams, world flags, the delivery quest, locations and the map.</summary>
public class StoryTests : GameTest
{
	static void click(Vector3 screen)
	{
		Input.mousePosition = screen;
		Input.SetMouseButton(0, true);
		EngineLoop.Step();
		Input.SetMouseButton(0, false);
		EngineLoop.Step();
	}

	static void clickAt(Transform t) => click(new Vector3(t.position.x, t.position.z, 0f));

	/// <summary>The option button showing that text (keys read as themselves without a language sheet).</summary>
	static Transform option(Transform panel, string text)
	{
		foreach (tk2dTextMesh t in panel.GetComponentsInChildren<tk2dTextMesh>())
			if (t.text == text)
				return t.transform;
		return null;
	}

	static NPC spawnTrader() =>
		Core.AddPrefab("Characters/Trader", Core.Player.transform.position + new Vector3(40f, 0f, 0f), Quaternion.Euler(90f, 0f, 0f)).GetComponent<NPC>();

	[Fact]
	public void J28_talkingToTheTraderPlaysItsBoardsAndOutcomesThenClosesBackIntoTheGame()
	{
		startNewGame();
		DialogueWindow window = Core.UI.dialogueWindow;
		NPC npc = spawnTrader();
		int reputation = npc.reputation;
		run(0.1f);
		npc.talkTo();
		runUntil(() => window.displayingDialogue);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("welcome_opening", window.currentDialogue.fullName);
		runUntil(() => window.boardFinished && !Core.forbidInputs);
		Assert.Equal("forest_welcome_opening_1_1", window.dialogue.GetChild(0).GetComponent<tk2dTextMesh>().text);
		click(Vector3.zero);
		runUntil(() => window.boardFinished);
		Assert.True(window.needsDecision);
		foreach (DialogueButton b in window.dialogue.GetComponentsInChildren<DialogueButton>())
			if (b.destDialogueName == "work")
				clickAt(b.transform);
		Assert.Equal("work", window.currentDialogue.fullName);
		Assert.True(Core.flags.isFlagTrue("player_metWolf"));
		Assert.True(Core.flags.isFlagTrue("wolf_favours", 1));
		Assert.Equal(1, Core.Inventory.haveItemAmountInPlayer("carrot"));
		Assert.True(Core.UI.journal.journalEntriesDict.ContainsKey("entry_metWolf"));
		Assert.Equal(reputation + 5, npc.reputation);
		runUntil(() => window.boardFinished);
		click(Vector3.zero);
		// Main options: the gossip whose requirement is met plays, never the one whose requirement is not.
		clickAt(option(window.options, "gossip"));
		Assert.Equal("gossip_rumour", window.currentDialogue.fullName);
		runUntil(() => window.boardFinished);
		click(Vector3.zero);
		// Each special option plays its own dialogue: the second one says goodbye and closes the window.
		clickAt(option(window.options, "option_goodbye"));
		Assert.True(npc.characterDialogue.getDialogue("bye").alreadyShown);
		Assert.False(npc.characterDialogue.getDialogue("favour").alreadyShown);
		runUntil(() => !window.opened && !Core.Player.inDialogue);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Core.CamMain.gameObject.activeSelf);
	}

	static Vector3 nearPlayer(float x) => Core.Player.transform.position + new Vector3(x, 0f, 0f);

	[Fact]
	public void J29_enteringTheAreaRunsItsEventsInOrderOnce()
	{
		startNewGame();
		GameObject trigger = Core.AddPrefab("Events/NoiseTrigger", nearPlayer(0f), Quaternion.identity);
		Transform lantern = trigger.transform.Find("Lantern");
		run(0.1f);
		trigger.SendMessage("OnTriggerEnter", Core.Player.GetComponent<Collider>());
		run(0.2f);
		// The flag the database does not know is not created; the events after it still run.
		Assert.False(Core.flags.flagsDict.ContainsKey("player_heardNoise"));
		Assert.True(Core.flags.isFlagTrue("player_metWolf"));
		Assert.Equal(2, Core.Inventory.haveItemAmountInPlayer("wood"));
		Assert.False(lantern.gameObject.activeSelf);
		run(1f);
		Assert.True(lantern.gameObject.activeSelf);
		trigger.SendMessage("OnTriggerEnter", Core.Player.GetComponent<Collider>());
		run(0.2f);
		Assert.Equal(2, Core.Inventory.haveItemAmountInPlayer("wood"));
	}

	static GameEvents giveEvents(GameObject parent, string item)
	{
		GameObject go = new GameObject(item);
		go.transform.parent = parent.transform;
		GameEvents events = go.AddComponent<GameEvents>();
		events.events.Add(new GameEvent { type = GameEvent.Type.addOrRemoveItem, amount = 1, activeModifier = true });
		events.events[0].prefabList.Add(Resources.Load("Items/" + item));
		return events;
	}

	static EventTrigger onTime(int time, GameEvents events, bool multipleFire)
	{
		events.multipleFire = multipleFire;
		return new EventTrigger { type = EventTrigger.Type.onTime, gameEvents = events, multipleFire = multipleFire,
			timeAndDay = new TimeAndDay(time, -1), timeOfDay = new TimeOfDay(Daytime.none, 0) };
	}

	[Fact]
	public void J29_timedEventsAndTimeTriggersFireOnceAtTheirOwnMinute_aFailedSpawnStopsNoOtherSpawn()
	{
		startNewGame();
		int now = Core.Controller.CurrentTime;
		GameObject go = new GameObject("Clockwork");
		go.SetActive(false);
		EventTriggers triggers = go.AddComponent<EventTriggers>();
		triggers.eventTriggers.Add(onTime((now + 30) % 1440, giveEvents(go, "nail"), false));
		triggers.eventTriggers.Add(onTime((now + 60) % 1440, giveEvents(go, "wood"), true));
		go.SetActive(true);
		GameEvents timed = giveEvents(go, "carrot");
		timed.isTimedEvent = true;
		timed.timeToFire = new TimeAndDay((now + 45) % 1440, -1);
		timed.fire();
		Assert.Equal(0, Core.Inventory.haveItemAmountInPlayer("carrot"));
		run(1.5f);
		Assert.Equal(1, Core.Inventory.haveItemAmountInPlayer("nail"));
		Assert.Equal(1, Core.Inventory.haveItemAmountInPlayer("wood"));
		Assert.Equal(1, Core.Inventory.haveItemAmountInPlayer("carrot"));

		GameEvent spawn = new GameEvent { type = GameEvent.Type.spawnCharacter, amount = 2, spawnRangeMin = 1e6f, spawnRangeMax = 1e6f };
		spawn.targetGameObjects.Add(Core.Player.gameObject);
		System.IO.TextWriter console = System.Console.Out;
		System.IO.StringWriter log = new System.IO.StringWriter();
		System.Console.SetOut(log);
		Core.Controller.StartCoroutine(spawn.fire(go));
		run(0.1f);
		System.Console.SetOut(console);
		Assert.Equal(2, log.ToString().Split("Aborting character spawn").Length - 1);
		Assert.DoesNotContain("Exception", log.ToString());
	}

	static void key(KeyCode k)
	{
		Input.SetKey(k, true);
		EngineLoop.Step();
		Input.SetKey(k, false);
		EngineLoop.Step();
	}

	static bool shows(Transform page, string text) =>
		System.Array.Exists(page.GetComponentsInChildren<tk2dTextMesh>(), t => t.text == text);

	[Fact]
	public void J30_aPickedUpNoteGoesIntoTheJournalThatOpensOnItsKeyWithTheDaysEntries()
	{
		startNewGame();
		Journal journal = Core.UI.journal;
		// An item the database does not know shows no popup and holds up none after it.
		journal.showJournalInfoPopup("InvItem", "no_such_item");
		Item note = Core.AddPrefab("Objects/note_firstDay", nearPlayer(20f), Quaternion.Euler(90f, 0f, 0f)).GetComponent<Item>();
		run(0.1f);
		note.activate();
		Assert.True(journal.note.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("JournalPopup_foundNote", Core.UI.JournalInfoPopup.Find("Title").GetComponent<tk2dTextMesh>().text);
		Assert.True(shows(journal.note.transform, "note_firstDay_text1"));
		Assert.True(journal.notesDict.ContainsKey("note_firstDay"));
		run(0.5f);
		clickAt(Core.UI.transform.Find("CloseBtn"));
		Assert.False(journal.note.activeSelf);
		Assert.Equal(1f, Time.timeScale);

		int day = Core.Controller.day;
		Core.Inventory.addJournalItem("entry_tutorialDream", false);
		Core.Controller.setDay(day + 2);
		Core.Inventory.addJournalItem("entry_metWolf", false);
		key(KeyCode.J);
		Assert.True(journal.opened);
		clickAt(journal.transform.Find("JournalBtn"));
		Assert.True(shows(journal.journalEntries, "entry_metWolf_name"));
		Assert.True(shows(journal.journalEntries, "Day " + (day + 2)));
		clickAt(journal.transform.Find("NotesBtn"));
		clickAt(journal.notes.Find("JournalNoteTitle"));
		Assert.True(journal.note.activeSelf);
		key(KeyCode.Escape);
		Assert.False(journal.note.activeSelf);
		key(KeyCode.Escape);
		Assert.False(journal.opened);
		Assert.Equal(1f, Time.timeScale);
		saveAndLoad();
		Assert.True(Core.UI.journal.notesDict.ContainsKey("note_firstDay"));
		Assert.Equal(day + 2, Core.UI.journal.journalEntriesDict["entry_metWolf"].day);
	}

	static void fire(GameEvent e) => Core.Controller.StartCoroutine(e.fire(null));

	/// <summary>
	/// Ends the running dream as its events do, through its transition (2 s of video); the outcome
	/// named is not in the preset, so its "default" outcome applies.
	/// </summary>
	static void endDream()
	{
		fire(new GameEvent { type = GameEvent.Type.endDream, Value = "woke_up" });
		run(1f);
		Assert.True(Core.dreams.dreaming);
		runUntil(() => !Core.dreams.dreaming);
	}

	[Fact]
	public void J31_theTutorialDreamOfANewProfileAndANightDreamTakeThePlayerInAndBack()
	{
		startNewGame(false);
		Dreams dreams = Core.dreams;
		Assert.True(dreams.dreaming);
		Assert.Equal(dreams.dreamLocation.playerSpawn.transform.position, Core.Player.transform.position);
		Assert.Equal(1200, Core.Controller.CurrentTime);
		Assert.Equal(50f, Core.Player.health);
		Assert.True(Core.CamMain.GetComponent<PP_Wiggle>().enabled);
		endDream();
		Assert.False(Core.Player.firstPlay);
		Assert.Equal(Core.WorldGenerator.playerBase.transform.Find("PlayerSpawn").position, Core.Player.transform.position);
		Assert.Equal("World", Core.WorldGrid.currentGrid.name);
		Assert.Equal(420, Core.Controller.CurrentTime);
		Assert.Equal(2, Core.Inventory.haveItemAmountInPlayer("carrot"));
		Assert.True(Core.UI.journal.journalEntriesDict.ContainsKey("entry_tutorialDream"));

		// A night dream keeps the inventory aside and gives it back.
		Core.Inventory.addItemTypeToPlayer("wood", 3);
		Vector3 bed = Core.Player.transform.position;
		fire(new GameEvent { type = GameEvent.Type.startDream, Value = "dream_tutorial_00" });
		runUntil(() => dreams.dreaming);
		Assert.Equal(0, Core.Inventory.haveItemAmountInPlayer("wood"));
		endDream();
		Assert.Equal(bed, Core.Player.transform.position);
		Assert.Equal(3, Core.Inventory.haveItemAmountInPlayer("wood"));
		Assert.Equal(4, Core.Inventory.haveItemAmountInPlayer("carrot"));
	}

	/// <summary>Saves, goes back to the main menu through the pause menu and plays the saved profile again.</summary>
	static void saveAndLoad()
	{
		Core.saveManager.Save(true, true, false);
		MainMenu menu = Core.UI.mainMenu;
		key(KeyCode.Escape);
		press(menu.mainMenuBtn);
		press(menu.confirmBox.transform.Find("Yes").gameObject);
		runUntil(() => Core.mainMenu && Core.UI != null && Core.UI.mainMenu.gameObject.activeInHierarchy && !Core.forbidInputs);
		menu = Core.UI.mainMenu;
		press(menu.playBtn);
		press(menu.profilesMenu.GetComponentInChildren<GameProfileBtn>().gameObject);
		press(menu.gameProfileAdvanced.transform.Find("Play").gameObject);
		runUntil(() => Core.WorldGenerator != null && Core.WorldGenerator.finished && !Core.loadingGame && !Core.forbidInputs, 60f);
	}

	[Fact]
	public void J32_flagsTheDatabaseKnowsHoldBoolsAndAmountsAndSurviveSaveAndLoad()
	{
		startNewGame();
		Flags flags = Core.flags;
		flags.setFlag("player_metWolf", true);
		flags.setFlag("wolf_favours", 2);
		flags.setFlag("no_such_flag", true);
		Assert.True(flags.isFlagTrue("player_metWolf"));
		Assert.False(flags.isFlagTrue("no_such_flag"));
		Assert.False(flags.flagsDict.ContainsKey("no_such_flag"));
		Assert.True(flags.isFlagTrue("wolf_favours", 2));
		Assert.False(flags.isFlagTrue("wolf_favours", 3));
		Assert.False(flags.isFlagTrue("wolf_favours"));
		flags.setFlag("wolf_favours", 2);
		Assert.True(flags.isFlagTrue("wolf_favours", 4));
		int karma = flags.karmaPoints;
		Core.Controller.startBeforeDay();
		Assert.Equal(karma + 20, flags.karmaPoints);
		saveAndLoad();
		Assert.True(Core.flags.isFlagTrue("player_metWolf"));
		Assert.True(Core.flags.isFlagTrue("wolf_favours", 4));
		Assert.Equal(karma + 20, Core.flags.karmaPoints);
	}

	static InvSlot slotWith(Inventory inv, string type) => inv.slots.Find(slot => !InvItemClass.isNull(slot.invItem) && slot.invItem.type == type);

	[Fact]
	public void J35_theDeliveryBoxAsksForItemsAndRewardsADeliveryTheNextDay()
	{
		startNewGame();
		GameObject box = Core.AddPrefab("Objects/DeliveryBox", nearPlayer(40f), Quaternion.Euler(90f, 0f, 0f));
		QuestRandomizer quest = box.GetComponent<QuestRandomizer>();
		Inventory boxInventory = box.GetComponent<Inventory>();
		run(0.1f);
		box.transform.Find("Area").SendMessage("OnTriggerEnter", Core.Player.GetComponent<Collider>());
		run(0.2f);
		Assert.Contains(quest.itemType, new[] { "wood", "nail" });
		Assert.InRange(quest.itemAmount, 2, 3);
		Assert.Contains(Object.FindObjectsOfType<CharacterMessage>(), m => m.parentTransform == box.transform);

		// One short of the amount does not complete it when the box is closed; the rest does.
		Core.Inventory.addItemTypeToPlayer(quest.itemType, quest.itemAmount - 1);
		box.GetComponent<Item>().activate();
		Assert.Equal(boxInventory, Core.Player.openedItemInventory);
		slotWith(Core.Inventory, quest.itemType).transferItemAll();
		boxInventory.hide();
		run(0.2f);
		Assert.False(quest.questComplete);
		Core.Inventory.addItemTypeToPlayer(quest.itemType, 1);
		box.GetComponent<Item>().activate();
		slotWith(Core.Inventory, quest.itemType).transferItemAll();
		boxInventory.hide();
		run(0.2f);
		Assert.True(quest.questComplete);

		Core.Controller.onNewDay();
		Assert.Equal(0, boxInventory.haveItemAmount(quest.itemType));
		Assert.Equal(1, boxInventory.haveItemAmount("weapon_rifle_01_boltAction"));
		Assert.Equal(5, boxInventory.haveItemAmount("ammo_single_mediumCal"));
		Assert.False(box.transform.Find("OnEnter").GetComponent<GameEvents>().fired);
	}

	[Fact]
	public void J36_aLocationIsEnteredAndLeft_answersEvents_namesItsDirection_andTheMapShowsItOnceRevealed()
	{
		startNewGame();
		Location hut = Core.WorldGenerator.getLocation("forest_hut_01");
		Assert.False(hut.entered);
		Core.Player.teleportTo(hut.playerSpawn.transform.position);
		runUntil(() => hut.initialized);
		Assert.True(hut.entered);
		Assert.Equal(hut, Core.Player.whereAmI.bigLocation);

		// An event outside any location asks the player's location for its root and marks it on the map.
		GameEvent mark = new GameEvent { type = GameEvent.Type.runFunction, Value = "markOnMap" };
		mark.locationObjects.Add(new Location.GetObject { type = Location.GetObject.Type.root, getAll = true });
		Core.Controller.StartCoroutine(mark.fire(Core.Player.gameObject));
		run(0.1f);
		Assert.True(Core.Map.elements.Find(e => e.elementName == "forest_hut_01").shown);

		// The journal names the hut's direction from the middle of its biome.
		Vector3 d = hut.transform.position - Helpers.getCentroid(Core.WorldGenerator.getChunksOfBiome(Biome.getBiomeAtPos(hut.transform.position).type));
		string[] compass = { "north", "northEast", "east", "southEast", "south", "southWest", "west", "northWest" };
		string direction = compass[(int)Mathf.Repeat(Mathf.Round(Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg / 45f), 8f)];
		Core.Inventory.addJournalItem("entry_metWolf", false);
		key(KeyCode.J);
		clickAt(Core.UI.journal.transform.Find("JournalBtn"));
		Assert.True(shows(Core.UI.journal.journalEntries, "The trader's hut lies " + direction + "_od, in the forest_od."));
		key(KeyCode.J);

		int leftAt = Core.Controller.CurrentTime;
		Core.Player.teleportTo(Core.WorldGenerator.playerBase.GetComponent<Location>().playerSpawn.transform.position);
		runUntil(() => !hut.entered);
		Assert.InRange(hut.timeLeft.time, leftAt, Core.Controller.CurrentTime);

		// Revealing a name no map element has changes nothing shown.
		Core.Map.showElement("no_such_place");
		key(KeyCode.M);
		Assert.True(Core.Map.opened);
		Assert.Equal(0f, Time.timeScale);
		key(KeyCode.M);
		Assert.False(Core.Map.opened);
		Assert.Equal(1f, Time.timeScale);
	}
}
