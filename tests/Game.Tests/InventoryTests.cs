using UnityEngine;
using Xunit;

/// <summary>Inventory, pick-up and loot, item use and durability, crafting and trade, each from a new game.</summary>
public class InventoryTests : GameTest
{
	/// <summary>A new game, once the player has woken up at his spawn.</summary>
	static void startGame()
	{
		startNewGame();
		runUntil(() => !Core.Player.performingAction);
	}

	static void click(InvSlot slot, KeyCode held = KeyCode.None)
	{
		if (held != KeyCode.None)
			Input.SetKey(held, true);
		click(slot.UIInvSlot.transform.position);
		Input.SetKey(held, false);
	}

	static InvSlot slot(int i) => Core.Inventory.slots[i];
	static string type(InvSlot s) => InvItemClass.isNull(s.invItem) ? null : s.invItem.type;
	static int amount(InvSlot s) => InvItemClass.isNull(s.invItem) ? 0 : s.invItem.amount;
	static int have(string t) => Core.Inventory.haveItemAmountInPlayer(t);

	static Item dropped()
	{
		foreach (Item it in Object.FindObjectsOfType<Item>())
			if (it.isDroppedItem)
				return it;
		return null;
	}

	static bool said(string text)
	{
		foreach (CharacterMessage m in Core.Player.GetComponentsInChildren<CharacterMessage>())
			if (m.textMesh.text == text)
				return true;
		return false;
	}

	static void fillPlayer(string t, int n)
	{
		foreach (InvSlot s in Core.Inventory.getFreeSlotsInPlayer())
			s.createItem(t, n);
	}

	static GameObject spawn(string prefab) =>
		Core.AddPrefab(prefab, Core.Player.transform.position + new Vector3(40f, 0f, 0f), Quaternion.Euler(90f, 0f, 0f));

	[Fact]
	public void J12_theBackpackOpensAndClicksGrabStackSwapDropAndHoldItems()
	{
		startGame();
		slot(0).createItem("wood", 15);
		slot(1).createItem("wood", 8);
		slot(2).createItem("axe", 1);
		key(KeyCode.Tab);
		Assert.True(Core.Inventory.open && Core.Crafting.open && Core.Player.gotInventory);
		Input.mousePosition = new Vector3(slot(0).UIInvSlot.transform.position.x, slot(0).UIInvSlot.transform.position.z, 0f);
		run(0.1f);
		Assert.True(Core.inventoryController.itemPopup.gameObject.activeSelf);
		Assert.Contains("wood_name", Core.inventoryController.itemPopup.itemName);

		click(slot(1));
		Assert.Equal(8, Core.pickedUpItem.amount);
		Assert.Null(type(slot(1)));
		click(slot(0));
		Assert.Equal(20, amount(slot(0)));
		Assert.Equal(3, Core.pickedUpItem.amount);
		click(slot(3));
		Assert.Equal(3, amount(slot(3)));
		click(slot(2));
		click(slot(0));
		Assert.Equal("axe", type(slot(0)));
		Assert.Equal(20, amount(slot(2)));
		Assert.Null(Core.pickedUpItem);

		// Let go over nothing: the held wood falls to the ground as an object.
		click(slot(3));
		click(new Vector3(5f, 0f, 5f));
		Assert.Null(Core.pickedUpItem);
		Assert.Equal(3, amount(dropped().GetComponent<Inventory>().slots[0]));
		Assert.Equal(20, have("wood"));
		key(KeyCode.Tab);
		Assert.False(Core.Inventory.open || Core.Crafting.open);

		Core.Hotbar.slots[1].createItem("axe", 1);
		key(KeyCode.Alpha2);
		Assert.Equal("axe", Core.Player.currentItem.type);
		// Grabbing the item in hand from the closed hotbar leaves the hand empty, then placing it back holds it again.
		click(Core.Hotbar.slots[1]);
		Assert.Same(Core.Player.fists, Core.Player.currentItem);
		click(Core.Hotbar.slots[1]);
		Assert.Equal("axe", Core.Player.currentItem.type);
	}

	[Fact]
	public void J13_aChestFilledFromItsPresetIsLootedAndADroppedItemPickedUp()
	{
		startGame();
		Core.Player.spawnDroppedInvItemm(false, "nail", 4);
		Item nails = dropped();
		// Clicks land 10 units above the middle on screen, which a box sized in the sprite's plane takes;
		// the drop's yaw is random, so it is laid square to the screen.
		nails.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		run(0.1f);
		use(nails.transform.position + new Vector3(0f, 0f, 10f));
		Assert.Equal(4, have("nail"));
		Assert.True(nails == null);

		// The chest fills from its preset: wood always, and the lockpick as a recipe.
		Inventory chest = spawn("Objects/Chest").GetComponent<Inventory>();
		run(0.1f);
		Assert.Equal("wood", type(chest.slots[0]));
		Assert.True(chest.slots[1].invItem.isRecipe);
		int wood = amount(chest.slots[0]);
		use(chest.transform.position + new Vector3(0f, 0f, 10f));
		Assert.True(chest.open && Core.Player.openedItemInventory == chest);
		click(chest.slots[0], KeyCode.LeftShift);
		Assert.Equal(wood, have("wood"));
		Assert.Null(type(chest.slots[0]));
		key(KeyCode.Tab);
		click(Core.Inventory.slots.Find(s => type(s) == "wood"), KeyCode.LeftControl);
		Assert.Equal(wood - 1, have("wood"));
		Assert.Equal(1, amount(chest.slots[0]));
	}

	/// <summary>A full backpack and hotbar leave a dropped item on the ground; what is added and finds no room is dropped, not lost.</summary>
	[Fact]
	public void aFullBackpackLeavesAnItemOnTheGroundAndDropsWhatFindsNoRoom()
	{
		startGame();
		slot(0).createItem("nail", 48);
		fillPlayer("axe", 1);
		Core.Player.spawnDroppedInvItemm(false, "carrot", 2);
		Item carrot = dropped();
		run(0.1f);
		carrot.activate();
		run(0.1f);
		Assert.True(carrot != null && said("Playermsg_noFreeSlot"));
		Assert.Equal(0, have("carrot"));
		Object.Destroy(carrot.gameObject);
		run(0.1f);
		Core.Inventory.addItemTypeToPlayer("nail", 5);
		Assert.Equal(50, have("nail"));
		Assert.Equal(3, amount(dropped().GetComponent<Inventory>().slots[0]));
		Object.Destroy(dropped().gameObject);
		run(0.1f);
		Core.Inventory.addItemTypeToPlayer("wood", 3, true);
		Assert.Equal(3, amount(dropped().GetComponent<Inventory>().slots[0]));
	}

	/// <summary>Put onto a container's stack, one or all, an item tells the container's place trigger; a death drop is take-only.</summary>
	[Fact]
	public void itemsPutIntoAContainerTellItsPlaceTrigger_aDeathDropIsTakeOnly()
	{
		startGame();
		Inventory chest = spawn("Objects/Chest").GetComponent<Inventory>();
		run(0.1f);
		int wood = amount(chest.slots[0]);
		chest.GetComponent<Item>().activate();
		run(0.1f);
		key(KeyCode.Tab);
		EventTrigger placed = new EventTrigger { type = EventTrigger.Type.onPlaceItem, multipleFire = true, reactsToItemType = "" };
		chest.gameObject.AddComponent<EventTriggers>().eventTriggers.Add(placed);
		slot(0).createItem("wood", 3);
		click(slot(0), KeyCode.LeftControl);
		run(0.1f);
		Assert.True(placed.fired && amount(chest.slots[0]) == wood + 1);
		placed.fired = false;
		click(slot(0), KeyCode.LeftShift);
		run(0.1f);
		Assert.True(placed.fired && amount(chest.slots[0]) == wood + 3);

		// A death drop: neither a swap nor a place puts anything into it.
		GameObject dropGO = spawn("Objects/Chest");
		Inventory death = dropGO.GetComponent<Inventory>();
		death.invType = Inventory.InvType.deathDrop;
		run(0.1f);
		death.slots[3].removeItem();
		slot(4).createItem("nail", 1);
		dropGO.GetComponent<Item>().activate();
		run(0.1f);
		Assert.True(death.open && !chest.open);
		click(death.slots[0]);
		click(slot(4));
		Assert.Equal("wood", Core.pickedUpItem.type);
		Assert.Equal("nail", type(slot(4)));
		Assert.Null(type(death.slots[0]));
		click(death.slots[3]);
		Assert.Null(type(death.slots[3]));
		click(slot(5));
		Assert.Equal("wood", type(slot(5)));
	}

	[Fact]
	public void J14_foodAppliesItsEffectAndHeldItemsWearOutAndRegenerate()
	{
		startGame();
		slot(0).createItem("carrot", 2);
		Core.Player.health = 50f;
		slot(0).invItem.use();
		Assert.Equal(1, amount(slot(0)));
		Assert.Contains(Core.Player.effects.activeEffects, e => e.type == CharacterEffectType.heal);
		run(3f);
		Assert.True(Core.Player.health > 50f);

		Core.Hotbar.slots[1].createItem("flashlight", 1);
		InvItemClass light = Core.Hotbar.slots[1].invItem;
		key(KeyCode.Alpha2);
		run(1f);
		Assert.True(light.activated && light.durability < 10f);
		key(KeyCode.Alpha1);
		run(2.5f);
		Assert.False(light.activated);
		Assert.Equal(10f, light.durability);
		// Left on, it wears out: it breaks and leaves the hand empty.
		key(KeyCode.Alpha2);
		run(4f);
		Assert.Null(type(Core.Hotbar.slots[1]));
		Assert.True(said("Playermsg_brokeItem"));
	}

	/// <summary>A new game with nails in the backpack and the lockpick recipe learnt, the crafting open: its recipe slot.</summary>
	static InvSlot craftingWithTheLockpickRecipe(int nails)
	{
		startGame();
		slot(0).createItem("nail", nails);
		slot(1).createItem("lockpick", 1, 1, InvItem.ModifierQuality.none, true).learnRecipe();
		slot(1).removeItem();
		key(KeyCode.Tab);
		return Core.Crafting.slots[0];
	}

	[Fact]
	public void J15_aKnownRecipeCraftsFromTheBackpack()
	{
		InvSlot recipe = craftingWithTheLockpickRecipe(3);
		Assert.Equal("lockpick", type(recipe));
		Assert.Equal(1f, recipe.invItem.UIInvItem.ammoIndicator._clipBottomLeft.y);
		click(recipe);
		Assert.True(Core.Player.crafting && Core.Player.progressBar != null);
		run(2.5f);
		Assert.Equal(1, have("nail"));
		Assert.Equal(1, have("lockpick"));
		Assert.False(Core.Player.crafting);
		Assert.Equal(0f, recipe.invItem.UIInvItem.ammoIndicator._clipBottomLeft.y);
	}

	/// <summary>A known recipe crafts nothing one nail short, nor with every stack of its item full and no slot free.</summary>
	[Fact]
	public void craftingSpendsNothingWithoutIngredientsOrRoom()
	{
		InvSlot recipe = craftingWithTheLockpickRecipe(1);
		// One nail short: nothing starts.
		click(recipe);
		Assert.False(Core.Player.crafting);
		Assert.True(said("Playermsg_noResources"));
		// Enough nails, but every stack of lockpicks full and no slot free: refused, nothing spent.
		slot(0).invItem.amount = 3;
		fillPlayer("lockpick", 5);
		Core.Crafting.refreshRecipes();
		click(recipe);
		Assert.False(Core.Player.crafting);
		Assert.True(said("Playermsg_noFreeSlot"));
		Assert.Equal(3, have("nail"));
		// Nor when the recipe also wears down an axe in place of a stack: a worn tool frees no slot.
		slot(1).removeItem();
		slot(1).createItem("axe", 1);
		recipe.invItem.baseClass.GetComponent<CraftingRecipes>().recipes[0].requirements.Add(new CraftingRequirement { item = Core.itemDB.getItem("axe", false), durabilityAmount = 0.5f });
		Core.Crafting.refreshRecipes();
		click(recipe);
		Assert.False(Core.Player.crafting);
		Assert.Equal(100f, slot(1).invItem.durability);
	}

	/// <summary>A craft whose free slots fill up while it runs spends nothing.</summary>
	[Fact]
	public void aCraftThatLostItsRoomSpendsNothing()
	{
		InvSlot recipe = craftingWithTheLockpickRecipe(3);
		click(recipe);
		Assert.True(Core.Player.crafting);
		fillPlayer("wood", 1);
		run(2.5f);
		Assert.False(Core.Player.crafting);
		Assert.Equal(3, have("nail"));
		Assert.True(said("Playermsg_noFreeSlot"));
	}

	/// <summary>A new game with wood and an axe in the backpack, then the trader's shop opened through his dialogue's trade option.</summary>
	static NPC openTheTradersShop()
	{
		startGame();
		NPC npc = spawn("Characters/Trader").GetComponent<NPC>();
		npc.characterDialogue.dialogues[0].alreadyShown = true;  // met before: no welcome, the main options
		slot(0).createItem("wood", 2);
		slot(1).createItem("axe", 1);
		run(0.1f);
		npc.talkTo();
		DialogueWindow window = Core.UI.dialogueWindow;
		runUntil(() => window.opened && !Core.forbidInputs);
		foreach (tk2dTextMesh t in window.options.GetComponentsInChildren<tk2dTextMesh>())
			if (t.text == "trade")
				click(t.transform.position);
		runUntil(() => Core.Player.inShop && !Core.forbidInputs);
		run(0.1f);
		return npc;
	}

	[Fact]
	public void J16_theTradersDialogueOpensTheShopWhereSellingAndBuyingMoveItemsForReputation()
	{
		NPC npc = openTheTradersShop();
		Inventory shop = npc.inventory;
		Assert.True(Core.Player.inShop && shop.open && Core.Inventory.open);
		Assert.Equal("carrot", type(shop.slots[0]));
		click(slot(0));
		Assert.Equal(1, have("wood"));
		Assert.Equal(1, amount(shop.slots[2]));
		Assert.Equal(22, npc.reputation);
		click(shop.slots[0]);
		Assert.Equal(1, have("carrot"));
		Assert.Equal(2, amount(shop.slots[0]));
		Assert.Equal(17, npc.reputation);
	}

	/// <summary>The trader buys no weapons and gives nothing for too little reputation; a full stack is not overfilled, and
	/// a full trader pays nothing for what he cannot take.</summary>
	[Fact]
	public void theTraderRefusesWeaponsAndWhatCostsTooMuchOrFindsNoRoom()
	{
		NPC npc = openTheTradersShop();
		Inventory shop = npc.inventory;
		click(slot(1));
		Assert.Equal("axe", type(slot(1)));
		Assert.NotNull(shop.traderMessage);
		Assert.Equal(20, npc.reputation);
		click(shop.slots[1]);
		Assert.Equal(1, have("axe"));

		slot(2).createItem("carrot", 1);
		shop.slots[0].invItem.amount = 10;
		click(slot(2));
		Assert.Equal(10, amount(shop.slots[0]));
		Assert.Equal("carrot", type(shop.slots[2]));
		Assert.Equal(25, npc.reputation);
		slot(3).createItem("nail", 1);
		foreach (InvSlot s in shop.getFreeSlots())
			s.createItem("carrot", 10);
		click(slot(3));
		Assert.Equal(1, have("nail"));
		Assert.Equal(25, npc.reputation);
	}
}
