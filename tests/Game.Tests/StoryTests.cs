using UnityEngine;
using Xunit;

/// <summary>Dialogue, scripted events, journal, dreams, world flags, the delivery quest, locations and the map.</summary>
public class StoryTests : GameTest
{
	static void clickAt(Transform t) => click(t.position);

	/// <summary>The text mesh under root showing that text (keys read as themselves without a language sheet).</summary>
	static Transform shown(Transform root, string text) =>
		System.Array.Find(root.GetComponentsInChildren<tk2dTextMesh>(), t => t.text == text)?.transform;

	static GameObject spawn(string prefab, float x) =>
		Core.AddPrefab(prefab, Core.Player.transform.position + new Vector3(x, 0f, 0f), Quaternion.Euler(90f, 0f, 0f));

	/// <summary>The player walks along x (D held, or A for a negative distance) until he has come that far.</summary>
	static void walk(float dx)
	{
		KeyCode k = dx > 0f ? KeyCode.D : KeyCode.A;
		float to = Core.Player.transform.position.x + dx;
		Input.SetKey(k, true);
		runUntil(() => dx > 0f ? Core.Player.transform.position.x >= to : Core.Player.transform.position.x <= to, 10f);
		Input.SetKey(k, false);
		EngineLoop.Step();
	}

	static void fire(GameEvent e, GameObject owner = null) => Core.Controller.StartCoroutine(e.fire(owner));

	/// <summary>Saves, goes back to the main menu through the pause menu and plays the saved profile again.</summary>
	static void saveAndLoad()
	{
		Core.saveManager.Save(true, true, false);
		key(KeyCode.Escape);
		press(Core.UI.mainMenu.mainMenuBtn);
		press(Core.UI.mainMenu.confirmBox.transform.Find("Yes").gameObject);
		runUntil(() => Core.mainMenu && Core.UI != null && Core.UI.mainMenu.gameObject.activeInHierarchy && !Core.forbidInputs);
		playSavedGame();
	}

	[Fact]
	public void J28_talkingToTheTraderPlaysItsBoardsAndOutcomesThenClosesBackIntoTheGame()
	{
		startNewGame();
		DialogueWindow window = Core.UI.dialogueWindow;
		NPC npc = spawn("Characters/Trader", 40f).GetComponent<NPC>();
		int reputation = npc.reputation;
		runUntil(() => !Core.Player.performingAction);
		point(npc.transform.position);
		Assert.Same(npc.transform, Core.Player.selectedObject);
		use(npc.transform.position, 0f);
		runUntil(() => window.displayingDialogue);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("welcome_opening", window.currentDialogue.fullName);
		runUntil(() => window.boardFinished && !Core.forbidInputs);
		Assert.NotNull(shown(window.dialogue, "forest_welcome_opening_1_1"));
		click(Vector3.zero);
		runUntil(() => window.boardFinished);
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
		// Each special option plays its own dialogue: the second one says goodbye and closes the window.
		clickAt(shown(window.options, "option_goodbye"));
		Assert.True(npc.characterDialogue.getDialogue("bye").alreadyShown);
		Assert.False(npc.characterDialogue.getDialogue("favour").alreadyShown);
		runUntil(() => !window.opened && !Core.Player.inDialogue);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Core.CamMain.gameObject.activeSelf);
	}

	/// <summary>Of the trader's gossips the one whose requirement is met plays, never the one whose requirement is not.</summary>
	[Fact]
	public void aGossipPlaysOnlyWhenItsRequirementIsMet()
	{
		startNewGame();
		NPC npc = spawn("Characters/Trader", 40f).GetComponent<NPC>();
		npc.characterDialogue.dialogues[0].alreadyShown = true;  // met before: no welcome, the main options
		Core.flags.setFlag("player_metWolf", true);
		run(0.1f);
		npc.talkTo();
		DialogueWindow window = Core.UI.dialogueWindow;
		runUntil(() => window.opened && !Core.forbidInputs);
		clickAt(shown(window.options, "gossip"));
		Assert.Equal("gossip_rumour", window.currentDialogue.fullName);
	}

	static void addOutcome(NPC npc, string dialogue, CharacterDialogue.Dialogue.Board.Outcome.Type type, string value = "") =>
		npc.characterDialogue.getDialogue(dialogue).boards[0].outcomes.Add(new CharacterDialogue.Dialogue.Board.Outcome { type = type, Value = value });

	/// <summary>A board that switches to another dialogue writes the new one's text to the end; an outcome listed after
	/// the one that closes the window is harmless.</summary>
	[Fact]
	public void aSwitchedDialogueWritesItsBoard_anOutcomeAfterTheExitIsHarmless()
	{
		startNewGame();
		NPC npc = spawn("Characters/Trader", 40f).GetComponent<NPC>();
		npc.characterDialogue.dialogues[0].alreadyShown = true;
		npc.characterDialogue.getDialogue("work").boards[0].hasOutcome = false;
		addOutcome(npc, "favour", CharacterDialogue.Dialogue.Board.Outcome.Type.switchToDialogue, "work");
		addOutcome(npc, "bye", CharacterDialogue.Dialogue.Board.Outcome.Type.markOnMap, "forest_hut_01");
		run(0.1f);
		npc.characterDialogue.specialOptions.Add(new CharacterDialogue.SpecialOption("option_favour", "favour"));
		npc.characterDialogue.specialOptions.Add(new CharacterDialogue.SpecialOption("option_goodbye", "bye"));
		npc.talkTo();
		DialogueWindow window = Core.UI.dialogueWindow;
		runUntil(() => window.opened && !Core.forbidInputs);
		clickAt(shown(window.options, "option_favour"));
		runUntil(() => window.boardFinished, 5f);
		Assert.Equal("work", window.currentDialogue.fullName);
		Assert.NotNull(shown(window.dialogue, "forest_work_1_1"));
		click(Vector3.zero);
		string log = logOf(() => {
			clickAt(shown(window.options, "option_goodbye"));
			runUntil(() => !window.opened);
		});
		Assert.DoesNotContain("Exception", log);
	}

	static GameEvents giveEvents(GameObject parent, string item, bool multipleFire = false)
	{
		GameEvents events = new GameObject(item).AddComponent<GameEvents>();
		events.transform.parent = parent.transform;
		events.multipleFire = multipleFire;
		events.events.Add(new GameEvent { type = GameEvent.Type.addOrRemoveItem, amount = 1, activeModifier = true });
		events.events[0].prefabList.Add(Resources.Load("Items/" + item));
		return events;
	}

	static EventTrigger onTime(int time, GameEvents events) =>
		new EventTrigger { type = EventTrigger.Type.onTime, gameEvents = events, multipleFire = events.multipleFire,
			timeAndDay = new TimeAndDay(time % 1440, -1), timeOfDay = new TimeOfDay(Daytime.none, 0) };

	[Fact]
	public void J29_walkingIntoATriggerRunsItsEventsInOrderOnce()
	{
		startNewGame();
		GameObject trigger = spawn("Events/NoiseTrigger", 300f);
		GameObject lantern = trigger.transform.Find("Lantern").gameObject;
		run(0.1f);
		Assert.False(Core.flags.isFlagTrue("player_metWolf"));
		walk(200f);
		run(0.2f);
		// The flag the database does not know is not created; the events after it still run.
		Assert.False(Core.flags.flagsDict.ContainsKey("player_heardNoise"));
		Assert.True(Core.flags.isFlagTrue("player_metWolf"));
		Assert.Equal(2, Core.Inventory.haveItemAmountInPlayer("wood"));
		Assert.False(lantern.activeSelf);
		run(1f);
		Assert.True(lantern.activeSelf);
		walk(-300f);
		walk(300f);
		run(0.2f);
		Assert.Equal(2, Core.Inventory.haveItemAmountInPlayer("wood"));
	}

	/// <summary>Time triggers fire at their own minute, once unless they may fire again, and so does a timed event; targets
	/// taken from a parent count once per fire; a spawn that finds no place stops no other spawn.</summary>
	[Fact]
	public void timedTriggersAndEventsFireAtTheirMinute_parentTargetsCountOnce_aFailedSpawnStopsNoOther()
	{
		startNewGame();
		// Two time triggers on one object (the second may fire again) and a timed event without multipleFire.
		int now = Core.Controller.CurrentTime;
		GameObject go = new GameObject("Clockwork");
		go.SetActive(false);
		EventTriggers triggers = go.AddComponent<EventTriggers>();
		triggers.eventTriggers.Add(onTime(now + 30, giveEvents(go, "nail")));
		triggers.eventTriggers.Add(onTime(now + 60, giveEvents(go, "carrot", true)));
		go.SetActive(true);
		GameEvents timed = giveEvents(go, "axe");
		timed.isTimedEvent = true;
		timed.timeToFire = new TimeAndDay((now + 45) % 1440, -1);
		timed.fire();
		Assert.Equal(0, Core.Inventory.haveItemAmountInPlayer("axe"));
		run(1.5f);
		Assert.Equal(1, Core.Inventory.haveItemAmountInPlayer("nail"));
		Assert.Equal(1, Core.Inventory.haveItemAmountInPlayer("carrot"));
		Assert.Equal(1, Core.Inventory.haveItemAmountInPlayer("axe"));

		// A destroyed object's time trigger and armed timed event fire no more.
		now = Core.Controller.CurrentTime;
		GameObject gone = new GameObject("Gone");
		gone.SetActive(false);
		gone.AddComponent<EventTriggers>().eventTriggers.Add(onTime(now + 30, giveEvents(go, "nail")));
		gone.SetActive(true);
		GameEvents goneTimed = giveEvents(gone, "axe");
		goneTimed.isTimedEvent = true;
		goneTimed.timeToFire = new TimeAndDay((now + 30) % 1440, -1);
		goneTimed.fire();
		Object.Destroy(gone);
		run(1f);
		Assert.Equal(1, Core.Inventory.haveItemAmountInPlayer("nail"));
		Assert.Equal(1, Core.Inventory.haveItemAmountInPlayer("axe"));

		// Targets taken from a parent count once per fire, however often the event fires.
		GameEvent exp = new GameEvent { type = GameEvent.Type.modifyComponent, Value = "Player", Value2 = "experience",
			activeModifier = true, intValue = 10, getTargetGameObjectsFromParent = true };
		exp.targetParents.Add(Core.Player.transform);
		float experience = Core.Player.experience;
		fire(exp);
		fire(exp);
		run(0.1f);
		Assert.Equal(experience + 20f, Core.Player.experience);

		GameEvent spawnFar = new GameEvent { type = GameEvent.Type.spawnCharacter, amount = 2, spawnRangeMin = 1e6f, spawnRangeMax = 1e6f };
		spawnFar.targetGameObjects.Add(Core.Player.gameObject);
		string log = logOf(() => {
			fire(spawnFar, go);
			run(0.1f);
		});
		Assert.Equal(2, log.Split("Aborting character spawn").Length - 1);
		Assert.DoesNotContain("Exception", log);
	}

	[Fact]
	public void J30_aPickedUpNoteGoesIntoTheJournalThatOpensOnItsKeyWithTheDaysEntriesAndIsSaved()
	{
		startNewGame();
		Journal journal = Core.UI.journal;
		Item note = spawn("Objects/note_firstDay", 20f).GetComponent<Item>();
		run(0.1f);
		note.activate();
		Assert.True(journal.note.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		Assert.NotNull(shown(Core.UI.JournalInfoPopup, "JournalPopup_foundNote"));
		Assert.NotNull(shown(journal.note.transform, "note_firstDay_text1"));
		Assert.True(journal.notesDict.ContainsKey("note_firstDay"));
		run(0.5f);
		clickAt(Core.UI.transform.Find("CloseBtn"));
		Assert.False(journal.note.activeSelf);
		Assert.Equal(1f, Time.timeScale);

		int day = Core.Controller.day;
		Core.Inventory.addJournalItem("entry_tutorialDream", false);
		key(KeyCode.J);
		clickAt(journal.transform.Find("JournalBtn"));
		key(KeyCode.Escape);
		Core.Controller.setDay(day + 2);
		Core.Inventory.addJournalItem("entry_metWolf", false);
		// Reopened on the entries tab, the journal shows the entry added since.
		key(KeyCode.J);
		Assert.True(journal.opened);
		Assert.NotNull(shown(journal.journalEntries, "entry_metWolf_name"));
		Assert.NotNull(shown(journal.journalEntries, "Day " + (day + 2)));
		key(KeyCode.Escape);
		Assert.False(journal.opened);
		Assert.Equal(1f, Time.timeScale);
		saveAndLoad();
		Assert.True(Core.UI.journal.notesDict.ContainsKey("note_firstDay"));
		Assert.Equal(day + 2, Core.UI.journal.journalEntriesDict["entry_metWolf"].day);
	}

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
		Assert.True(dreams.dreaming && Core.Player.firstPlay);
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

	[Fact]
	public void J32_flagsTheDatabaseKnowsHoldBoolsAndAmountsAndSurviveSaveAndLoad()
	{
		startNewGame();
		Flags flags = Core.flags;
		flags.setFlag("player_metWolf", true);
		flags.setFlag("wolf_favours", 2);
		flags.setFlag("no_such_flag", true);
		Assert.False(flags.flagsDict.ContainsKey("no_such_flag"));
		Assert.True(flags.isFlagTrue("player_metWolf"));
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

	/// <summary>Opens the box, moves the player's stack of the type into it and closes it.</summary>
	static void deliver(GameObject box, string type, int amount)
	{
		Core.Inventory.addItemTypeToPlayer(type, amount);
		box.GetComponent<Item>().activate();
		Core.Inventory.slots.Find(s => !InvItemClass.isNull(s.invItem) && s.invItem.type == type).transferItemAll();
		box.GetComponent<Inventory>().hide();
		run(0.2f);
	}

	[Fact]
	public void J35_theDeliveryBoxAsksForItemsAndRewardsADeliveryTheNextDay()
	{
		startNewGame();
		GameObject box = spawn("Objects/DeliveryBox", 400f);
		QuestRandomizer quest = box.GetComponent<QuestRandomizer>();
		run(0.1f);
		Assert.DoesNotContain(Object.FindObjectsOfType<CharacterMessage>(), m => m.parentTransform == box.transform);
		walk(360f);
		run(0.2f);
		Assert.Contains(quest.itemType, new[] { "wood", "nail" });
		Assert.InRange(quest.itemAmount, 2, 3);
		Assert.Contains(Object.FindObjectsOfType<CharacterMessage>(), m => m.parentTransform == box.transform);
		// One short of the amount does not complete it; the rest does.
		deliver(box, quest.itemType, quest.itemAmount - 1);
		Assert.False(quest.questComplete);
		deliver(box, quest.itemType, 1);
		Assert.True(quest.questComplete);

		Core.Controller.onNewDay();
		Inventory inventory = box.GetComponent<Inventory>();
		Assert.Equal(0, inventory.haveItemAmount(quest.itemType));
		Assert.Equal(1, inventory.haveItemAmount("weapon_rifle_01_boltAction"));
		Assert.Equal(5, inventory.haveItemAmount("ammo_single_mediumCal"));
		Assert.False(box.transform.Find("OnEnter").GetComponent<GameEvents>().fired);
		// The reward comes once; the next day's box is empty and a new delivery can complete the quest again.
		Core.Controller.onNewDay();
		Assert.Equal(0, inventory.haveItemAmount("weapon_rifle_01_boltAction"));
		deliver(box, quest.itemType, quest.itemAmount);
		Assert.True(quest.questComplete);
	}

	[Fact]
	public void J36_aLocationIsEnteredAndLeft_anEventMarksItOnTheMap_andTheMapOpens()
	{
		startNewGame();
		Location hut = Core.WorldGenerator.getLocation("forest_hut_01");
		Bounds area = hut.GetComponent<Collider>().bounds;
		Core.Player.teleportTo(new Vector3(area.min.x - 1500f, 0f, area.center.z));
		run(0.5f);
		Assert.False(hut.entered);
		walk(600f);
		Assert.True(hut.entered);
		Core.Player.teleportTo(hut.playerSpawn.transform.position);
		runUntil(() => hut.initialized);
		Assert.Equal(hut, Core.Player.whereAmI.bigLocation);

		// An event outside any location asks the player's location for its root and marks it on the map.
		GameEvent mark = new GameEvent { type = GameEvent.Type.runFunction, Value = "markOnMap" };
		mark.locationObjects.Add(new Location.GetObject { type = Location.GetObject.Type.root, getAll = true });
		fire(mark, Core.Player.gameObject);
		run(0.1f);
		Assert.True(Core.Map.elements.Find(e => e.elementName == "forest_hut_01").shown);

		int leftAt = Core.Controller.CurrentTime;
		Core.Player.teleportTo(Core.WorldGenerator.playerBase.GetComponent<Location>().playerSpawn.transform.position);
		runUntil(() => !hut.entered);
		Assert.InRange(hut.timeLeft.time, leftAt, Core.Controller.CurrentTime);

		key(KeyCode.M);
		Assert.True(Core.Map.opened);
		Assert.Equal(0f, Time.timeScale);
		key(KeyCode.M);
		Assert.False(Core.Map.opened);
		Assert.Equal(1f, Time.timeScale);

		// Triggers on both entering and leaving are listed once.
		EventTriggers both = new GameObject("Both").AddComponent<EventTriggers>();
		both.transform.parent = hut.transform;
		both.eventTriggers.Add(new EventTrigger { type = EventTrigger.Type.onEnterLocation });
		both.eventTriggers.Add(new EventTrigger { type = EventTrigger.Type.onExitLocation });
		hut.initializeStuff();
		Assert.Single(hut.events, e => e == both);
	}

	/// <summary>An item the database does not know shows no popup and holds up none after it; a used key goes into the
	/// journal's keys; each note's title opens its own note; an entry names a location's direction from the middle of its
	/// biome; revealing a name no map element has is harmless.</summary>
	[Fact]
	public void theJournalListsKeysAndNotesAndNamesALocationsDirection_unknownNamesAreHarmless()
	{
		startNewGame();
		runUntil(() => !Core.Player.performingAction);
		Journal journal = Core.UI.journal;
		journal.showJournalInfoPopup("InvItem", "no_such_item");
		Core.Inventory.slots[0].createItem("key_shed", 1);
		key(KeyCode.Tab);
		click(Core.Inventory.slots[0].UIInvSlot.transform.position);
		key(KeyCode.Tab);
		Assert.NotNull(shown(Core.UI.JournalInfoPopup, "JournalPopup_foundKey"));
		key(KeyCode.J);
		clickAt(journal.transform.Find("KeysBtn"));
		Assert.NotNull(shown(journal.keys, "key_shed_name"));
		// Each note's title has its own line: the second opens the second note.
		journal.addNote(new Journal.Note { type = "note_firstDay" });
		journal.addNote(new Journal.Note { type = "note_wolfLetter" });
		clickAt(journal.transform.Find("NotesBtn"));
		clickAt(journal.notes.GetChild(1));
		Assert.NotNull(shown(journal.note.transform, "note_wolfLetter_text1"));
		key(KeyCode.Escape);
		Assert.False(journal.note.activeSelf);
		key(KeyCode.J);

		Location hut = Core.WorldGenerator.getLocation("forest_hut_01");
		// The journal names the hut's direction from the middle of its biome.
		Vector3 d = hut.transform.position - Helpers.getCentroid(Core.WorldGenerator.getChunksOfBiome(Biome.getBiomeAtPos(hut.transform.position).type));
		string[] compass = { "north", "northEast", "east", "southEast", "south", "southWest", "west", "northWest" };
		string direction = compass[(int)Mathf.Repeat(Mathf.Round(Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg / 45f), 8f)];
		Core.Inventory.addJournalItem("entry_metWolf", false);
		key(KeyCode.J);
		clickAt(Core.UI.journal.transform.Find("JournalBtn"));
		Assert.NotNull(shown(Core.UI.journal.journalEntries, "The trader's hut lies " + direction + "_od, in the forest_od."));
		key(KeyCode.J);
		Core.Map.showElement("no_such_place");
		key(KeyCode.M);
		Assert.True(Core.Map.opened);
	}
}
