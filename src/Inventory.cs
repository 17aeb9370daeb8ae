/*
 * Manages a grid of item slots for one container (player bag, hotbar, shop, crafting list,
 * leveling menu, loose container or death drop) and the UI built for it. Start sets the column
 * count and screen position by type, binds each slot to this inventory, and leaves
 * currentColumn/currentRow on the next grid cell, which addSlot and removeSlot then advance or
 * rewind. show builds a parent object with one slot prefab per slot, hide tears it down, and open
 * records which of the two last ran. Per-inventory item queries work on this object's slots, while
 * the InPlayer variants combine Core.Inventory and Core.Hotbar, searching Core.Inventory first.
 * SaveState stores the slot count plus each item with its slot index and rebuilds them on load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[AddComponentMenu("Darkwood/Inventory")]
public class Inventory : MonoBehaviour
{
	/// <summary>
	/// Number of slots per row, set by Start or create; the layout loops wrap to a new row when a
	/// column counter reaches it.
	/// </summary>
	int maxColumns;
	/// <summary>
	/// Grid cursor for the next slot to be added: column index, reset to 0 when it reaches
	/// maxColumns.
	/// </summary>
	public int currentColumn;
	/// <summary>
	/// Grid cursor row, raised each time currentColumn wraps; addSlot uses both to place a new
	/// slot's UI.
	/// </summary>
	public int currentRow;
	/// <summary>
	/// Spacing in world units between neighbouring slot prefabs, both across and down.
	/// </summary>
	int slotSize = 60;
	public InvType invType;
	[HideInInspector]
	public bool open;
	/// <summary>
	/// Local position given to the UI parent in show; x and z also become the PositionMe offset.
	/// </summary>
	public Vector3 position;
	[HideInInspector]
	public GameObject thisUI;
	[HideInInspector]
	public tk2dTextMesh reputationText;
	/// <summary>
	/// Backing flag for RefreshingItems; the refresh coroutine keeps looping only while it is true.
	/// </summary>
	bool refreshingItems;
	public List<InvSlot> slots = new List<InvSlot>();
	public CharacterMessage traderMessage;

	public bool dontInitialize;
	public bool ignoreSlotSettings;

	public enum InvType
	{
		playerInv,
		hotbar,
		itemInv,
		shop,
		crafting,
		leveling,
		deathDrop
	}

	/// <summary>
	/// Setting this to true starts the refreshItems coroutine only when it was false, so repeated
	/// true writes never start a second loop; setting false lets the running loop end after its
	/// current wait.
	/// </summary>
	public bool RefreshingItems {
		get {
			return refreshingItems;
		}
		set {
			if (!refreshingItems && value) {
				refreshingItems = true;
				StartCoroutine (refreshItems ());
			}
			refreshingItems = value;
		}
	}


	/// <summary>
	/// Skipped entirely when dontInitialize is set, leaving slots unbound and maxColumns unchanged.
	/// The slot loop below walks the same grid as show, so after it the cursor points past the last
	/// slot: with 2 columns and 5 slots it ends at column 1, row 2.
	/// </summary>
	void Start ()
	{
		if (dontInitialize) {
			return;
		}
		currentRow = 0;
		currentColumn = 0;
		if (isHotbar ()) {
			maxColumns = 1;
			position = new Vector3 (30, 0, -145);
			open = true;
		} else if (invType == InvType.playerInv) {
			maxColumns = 2;
			position = new Vector3 (90, 0, -145);
		} else if (invType == InvType.crafting) {
			maxColumns = 4;
			position = new Vector3 (370, 0, -145);
        }
        else if (invType == InvType.shop)
        {
            maxColumns = 6;
            position = new Vector3(200, 0, -145);
        }
        else if (invType == InvType.itemInv)
        {
			maxColumns = 4;
			// Loose containers and death drops open at the mouse position, though show later
			// re-anchors them to the screen centre.
			position =Core.mousePosition();
		} else if (invType == InvType.deathDrop) {
			maxColumns = 4;
			position =Core.mousePosition();
		} else if (invType == InvType.leveling) {
			maxColumns = 4;
			position = new Vector3 (270, 50, -145);
		}

		for (int a=0; a<slots.Count; a++) {
			InvSlot slot = slots [a];	
			if (isHotbar ()) {
				slot.inHotbar = true;
			}
			// Slot names are 1-based, so the first slot becomes "Slot1".
			slot.name = "Slot" + (a + 1);
			currentColumn++;
			if (currentColumn == maxColumns) {
				currentRow++;
				currentColumn = 0;
			}
			slot.inventory = this;
			// initializeItem runs after slot.inventory is set, so the slot is bound to this
			// inventory by the time its item is set up.
			slot.initializeItem ();
		}

		if (Core.startWithEmptyInventory) {
			if (isHotbar () || invType == InvType.playerInv) {
				clear ();
			}
		}

		// Only the inventory that Core.Hotbar refers to opens itself here; others wait for show or
		// showHide.
		if (this == Core.Hotbar) {
			show ();
		}

		if (invType == InvType.playerInv || invType == InvType.hotbar) {
			checkForActiveSwitches ();
		}
	}

	/// <summary>
	/// Adds one item per recipe variant of every known recipe not yet flagged initialized, each
	/// into the next free slot, with the variant's produceAmount and its index kept in usedRecipe.
	/// The flag is set before the items are made, so reopening the crafting view does not add them
	/// again.
	/// </summary>
	void populateCraftingMenu ()
	{
		List<CraftingRecipes> knownRecipes = Core.Player.recipes;

		for (int a = 0; a < knownRecipes.Count; a++) {
			if (knownRecipes [a] != null) {
				if (!knownRecipes [a].initialized) {
					knownRecipes [a].initialized = true;
					for (int b = 0; b < knownRecipes [a].recipes.Count; b++) {
						// getNextFreeSlot returns null when every slot is taken, so a full
						// crafting inventory leaves nothing to call createItem on here.
						InvItemClass item = getNextFreeSlot ().createItem (knownRecipes [a].GetComponent <InvItem> ().type, knownRecipes [a].recipes [b].produceAmount, 1, InvItem.ModifierQuality.none);
						item.usedRecipe = b;
					}
				}
			}
		}
	}

    /// <summary>
    /// Drains the given absolute amount only from items whose base class is flagged to take damage
    /// on a player hit; compare damageAllItems, which scales by max durability.
    /// </summary>
    public void damageArmorItems(float _damage)
    {
        for (int a = 0; a < slots.Count; a++)
        {
            if (!InvItemClass.isNull(slots[a].invItem) && slots[a].invItem.baseClass.takesDamageOnPlayerHit)
            {
                slots[a].invItem.drainDurability(_damage);
            }
        }
    }

    public void deactivateSwitches(string _type, bool all = false)
    {
        for (int a = 0; a < slots.Count; a++)
        {
            if (!InvItemClass.isNull(slots[a].invItem))
            {
                slots[a].invItem.deactivateSwitches(_type, all);
            }
        }
    }

    /// <summary>
    /// Runs the same two steps as opening the crafting view, for when recipes change while it is
    /// already built.
    /// </summary>
    public void forceRepopulateCraftingMenu() {
		populateCraftingMenu ();
		refreshRecipes ();
	}

    /// <summary>
    /// Each item's base class is expected to carry a CraftingRecipes component; that component is
    /// refreshed before the item so the item redraws from updated recipe data.
    /// </summary>
    public void refreshRecipes()
    {
        for (int a = 0; a < slots.Count; a++)
        {
            if (!InvItemClass.isNull(slots[a].invItem))
            {
                slots[a].invItem.baseClass.GetComponent<CraftingRecipes>().refresh();
                slots[a].invItem.refresh();
            }
        }
    }

    /// <summary>
    /// Needs reputationText, created in show for shops, and Core.Player.talkedToNPC, which hide
    /// clears for shops.
    /// </summary>
    public void refreshReputation()
    {
        reputationText.text = Language.Get("Reputation", "UI") + ": " + Core.Player.talkedToNPC.reputation;
        reputationText.Commit();
    }

    /// <summary>
    /// Adds a slot at the end of the list; when the inventory is open, its UI is placed at the
    /// current grid cursor before the cursor advances, so the new prefab lands right after the
    /// existing ones.
    /// </summary>
    public void addSlot()
    {
		InvSlot slot = new InvSlot ();
		slot.name = "Slot" + (slots.Count + 1);
		slot.inventory = this;

		if (isHotbar ()) {
			slot.inHotbar = true;
		}

		slots.Add (slot);

		if (open) {
			Transform slotTransform = Core.AddPrefab ("UI/InvSlot", thisUI.transform.position + new Vector3 (currentColumn * slotSize, 0, -currentRow * slotSize), Quaternion.Euler (90, 0, 0), thisUI, true).transform;
			slot.UIInvSlot = slotTransform.GetComponent <UIInvSlot> ();
			slot.UIInvSlot.slot = slot;
			slot.UIInvSlot.initialize ();

			if (isHotbar ()) {
				slot.UIInvSlot.UIHotbarNumber = Core.AddPrefab ("UI/UIHotbarNumber", slot.UIInvSlot.transform.position + new Vector3 (16, 1, -26), Quaternion.Euler (90, 0, 0), slot.UIInvSlot.gameObject, true).transform;
				// The label is read after the Add, so it is the new slot's 1-based position: a
				// fourth slot shows "4".
				slot.UIInvSlot.UIHotbarNumber.GetComponent <tk2dTextMesh> ().text = slots.Count.ToString ();
			}
			slot.switchTexture ();
		}

		currentColumn++;
		if (currentColumn == maxColumns) {
			currentRow++;
			currentColumn = 0;
		}
	}

	/// <summary>
	/// Removes a given slot from anywhere in the list without moving the grid cursor, so later
	/// addSlot placement is unchanged.
	/// </summary>
	public void removeSlot (InvSlot slot)
	{
		slot.despawn ();
		slots.Remove (slot);
	}

	/// <summary>
	/// Removes the last slot, destroying its item icon and UI first when open, then steps the
	/// cursor back one cell: with 4 columns, a cursor at column 0, row 2 becomes column 3, row 1.
	/// </summary>
	public void removeSlot ()
	{
		if (open) {
			InvSlot slot = slots [slots.Count - 1];
			InvItemClass invItem = slot.invItem;
			if (!InvItemClass.isNull (invItem)) {
				if (invItem.UIInvItem != null) {
					invItem.UIInvItem.despawn ();
				}
			}
			if (slot.UIInvSlot != null) {
				if (slot.UIInvSlot.gameObject != null) {
					Destroy (slot.UIInvSlot.gameObject);
				}
			}
		}

		// Called on an empty slot list this index is -1.
		slots.RemoveAt (slots.Count - 1);
		currentColumn--;
		if (currentColumn < 0) {
			currentRow--;
			currentColumn = maxColumns - 1;
		}
	}

	public void checkForActiveSwitches ()
	{
		for (int i=0; i<slots.Count; i++) {
			if (!InvItemClass.isNull (slots [i].invItem)) {
				slots [i].invItem.checkForActiveSwitches ();
			}
		}
	}

	/// <summary>
	/// Every 0.3 seconds, activated items lose their base durabilityDrain, and inactive items that
	/// regenerate gain durabilityRegeneration each tick once at least one second has passed since
	/// timeDeactivated, until full. An item still inside that one-second window also counts as
	/// pending, so the loop keeps running to reach it.
	/// </summary>
	IEnumerator refreshItems ()
	{
		while (RefreshingItems) {
			yield return new WaitForSeconds (.3f);
			int itemsToRefresh = 0;
			for (int i=0; i<slots.Count; i++) {
				if (!InvItemClass.isNull (slots [i].invItem)) {
					InvItemClass item = slots [i].invItem;
					if (item.activated) {
						itemsToRefresh++;
						item.drainDurability (item.baseClass.durabilityDrain);
					}
					// The second null check re-tests the item after drainDurability, since
					// draining may have emptied it.
					if (!InvItemClass.isNull (item) && !item.activated) {
						if (item.baseClass.regeneratesWhenInactive) {
							if (item.timeDeactivated < Time.time - 1) {
								if (item.durability < item.baseClass.maxDurability) {
									itemsToRefresh++;
									item.durability += item.baseClass.durabilityRegeneration;
									item.refresh ();
								}
							} else {
								itemsToRefresh++;
							}
						}
					}
				}
			}
			// Stopping through the property clears the flag, so a later true write starts a fresh
			// coroutine.
			if (itemsToRefresh == 0) {
				RefreshingItems = false;
			}
		}
	}

	public void refresh ()
	{
		for (int a=0; a<slots.Count; a++) {
			// switchTexture runs on every slot before the item refresh, including empty ones.
			slots [a].switchTexture ();
			if (slots [a] != null) {
				if (!InvItemClass.isNull (slots [a].invItem)) {
					slots [a].invItem.refresh ();
				}
			}
		}
	}

	/// <summary>
	/// Builds the UI tree: a new parent with a PositionMe component, type-specific extras, then one
	/// slot prefab per slot laid out left to right and wrapping at maxColumns. Slot i sits at
	/// column i % maxColumns and row i / maxColumns; with 2 columns, slot 3 is offset (60, 0, -60).
	/// </summary>
	public void show ()
	{
		open = true;
		GameObject InvParent = new GameObject ();
		PositionMe positionMe = InvParent.AddComponent <PositionMe> ();
		positionMe.offset = new Vector2 (position.x, position.z);
		positionMe.disableInLevelingMenu = true;
		switch (invType) {
		case InvType.playerInv:
			InvParent.name = "PlayerInv";
			break;
		case InvType.hotbar:
			InvParent.name = "Hotbar";
			break;
        case InvType.shop:
            InvParent.name = "Shop";
            // The reputation label sits above the grid at (-25, 0, 70) from the parent.
            reputationText = Core.AddPrefab("tk2dTextMesh", InvParent.transform.position + new Vector3(-25, 0, 70), Quaternion.Euler(90, 0, 0), InvParent, true).GetComponent<tk2dTextMesh>();
            refreshReputation();
            break;
		case InvType.crafting:
			InvParent.name = "Crafting";
			Core.AddPrefab ("UI/CraftingButton", new Vector3 (45, 0, 45), Quaternion.Euler (90, 0, 0), InvParent.gameObject, false);
			populateCraftingMenu ();
			refreshRecipes ();
			break;
		case InvType.itemInv:
			InvParent.name = "ItemInv";
			break;
        case InvType.deathDrop:
            InvParent.name = "DeathDrop";
            break;
		}

		if (invType == InvType.itemInv || invType == InvType.deathDrop) {
			Core.sendTriggerInfo (gameObject, EventTrigger.Type.onOpenContainer);
		}
		InvParent.transform.parent = Core.UI.transform;
		thisUI = InvParent;
		// Local counters repeat the grid walk of Start; the shared cursor fields are not touched
		// here.
		int columns = 0;
		int rows = 0;
		for (int i=0; i<slots.Count; i++) {
			Transform slotTransform = Core.AddPrefab ("UI/InvSlot", InvParent.transform.position + new Vector3 (columns * slotSize, 0, -rows * slotSize), Quaternion.Euler (90, 0, 0), InvParent, true).transform;
			InvSlot slot = slots [i];
			slot.UIInvSlot = slotTransform.GetComponent <UIInvSlot> ();
			slot.UIInvSlot.slot = slot;
			slot.UIInvSlot.initialize ();
			if (isHotbar ()) {
				slot.UIInvSlot.UIHotbarNumber = Core.AddPrefab ("UI/UIHotbarNumber", slot.UIInvSlot.transform.position + new Vector3 (16, 1, -26), Quaternion.Euler (90, 0, 0), slot.UIInvSlot.gameObject, true).transform;
				// Hotbar labels are 1-based slot positions, matching the numbers addSlot assigns.
				slot.UIInvSlot.UIHotbarNumber.GetComponent <tk2dTextMesh> ().text = (i + 1).ToString ();
			}

			slot.switchTexture ();
			if (!InvItemClass.isNull (slot.invItem)) {
				// An icon is made only when the slot holds an item.
				slot.createInvItemIcon ();
			}
			columns++;
			if (columns == maxColumns) {
				rows++;
				columns = 0;
			}
		}
		// Loose containers and death drops are re-anchored to the screen centre and shifted back
		// by half the grid. rows counts only completed rows: 4 columns and 8 slots give an offset
		// of (-120, 60), while 9 slots still give rows 2.
		if (invType == InvType.itemInv || invType == InvType.deathDrop) {
			positionMe.screenAnchor = ScreenAnchor.MiddleCenter;
			positionMe.offset = new Vector2 (-maxColumns * slotSize / 2, rows * slotSize / 2);
		}

        if (invType == InvType.shop)
        {
            // The "buys" text sits 40 units below the last completed row, using the same rows
            // counter as the centring above.
            tk2dTextMesh itBuys = Core.AddPrefab("tk2dTextMesh", InvParent.transform.position + new Vector3(-25, 0, -rows * slotSize - 40), Quaternion.Euler(90, 0, 0), InvParent, true).GetComponent<tk2dTextMesh>();
            itBuys.text = Language.Get(Core.Player.talkedToNPC.name.ToLower() + "_buys", "Dialogue");
        }

		InvParent.transform.localPosition = position;

		// Opening the hotbar always selects its first slot when it has any.
		if (isHotbar ()) {
			if (slots.Count > 0) {
				slots [0].select (true);
			}
		}
	}

	void onScreenSizeChanged ()
	{
		if (thisUI != null && !Core.Player.inLevelingMenu) {
		}
	}

	/// <summary>
	/// Does nothing unless open. Slot objects are despawned before the parent is destroyed, and
	/// player references to the open container or trader are cleared by type.
	/// </summary>
	public void hide ()
	{
		if (open) {
			for (int i=0; i<slots.Count; i++) {
				slots [i].despawn ();
			}
			Destroy (thisUI);
			open = false;
            if (invType == InvType.itemInv || invType == InvType.shop || invType == InvType.deathDrop)
            {
				Core.Player.openedItemInventory = null;
			}
			if (invType == InvType.shop) {
				Core.Player.talkedToNPC = null;
			}
			Core.sendTriggerInfo (gameObject, EventTrigger.Type.onCloseContainer);

			if (traderMessage != null) {
				Destroy (traderMessage.gameObject);
			}

			// An emptied death drop removes its own game object once closed, so it never reopens
			// empty.
			if (invType == InvType.deathDrop) {
				List<InvItemClass> items = getAllItems ();
				if (items.Count == 0) {
					Destroy (gameObject);
				}
			}
		}
	}

	public void showHide ()
	{
		if (open) {
			hide ();
		} else {
			show ();
		}
	}

	/// <summary>
	/// slotNr is a 0-based index; values at or past the slot count are ignored. Deselection runs
	/// over every slot of Core.Hotbar, not of this inventory, and only when the target is not
	/// already selected; force skips the canSwitchItem check.
	/// </summary>
	public void selectSlot (int slotNr, bool noiseless = false, bool force = false)
	{
		if (slotNr < slots.Count) {
			if (Core.Player.canSwitchItem () || force) {
				InvSlot slot = slots [slotNr];

				if (!slot.selected) {
					for (int i = 0; i < Core.Hotbar.slots.Count; i++) {
						Core.Hotbar.slots [i].deselect ();
					}
					slot.select (noiseless);
				}
			}
		}
	}

	public bool isHotbar ()
	{
		if (invType == InvType.hotbar) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Sets type, position and column count and then toggles visibility through showHide, so
	/// calling it on an already open inventory hides it. MaxSlots is not read.
	/// </summary>
	public void create (InvType Type, Vector3 Position, int MaxSlots, int MaxColumns)
	{
		invType = Type;
		switch (invType) {
		case InvType.playerInv:
			break;
		case InvType.hotbar:

			break;
		case InvType.itemInv:

			break;
		}
		position = Position;
		maxColumns = MaxColumns;
		showHide ();
	}

	/// <summary>
	/// Empties every slot while keeping the slot list; clearSlots also empties the list itself.
	/// </summary>
	public void clear ()
	{
		for (int a = 0; a < slots.Count; a++) {
			slots [a].removeItem ();
		}
	}

	public void clearSlots ()
	{
		clear ();
		slots.Clear ();
	}

	/// <summary>
	/// Returns new InvSlot objects built from each slot, so changes to the returned list do not add
	/// or remove slots here.
	/// </summary>
	public List<InvSlot> slotsCopy ()
	{
		List<InvSlot> copies = new List<InvSlot> ();
		for (int i = 0; i < slots.Count; i++) {
			copies.Add (new InvSlot(slots[i]));
		}

		return copies;
	}

	/// <summary>
	/// Fills destSlots with new slots built from the source before the source items are removed;
	/// doing the removal first would build the copies from already emptied slots. destSlots loses
	/// whatever it held before.
	/// </summary>
	public static void moveSlots (List<InvSlot> sourceSlots, List<InvSlot> destSlots)
	{
		destSlots.Clear ();
		for (int i = 0; i < sourceSlots.Count; i++) {
			destSlots.Add (new InvSlot (sourceSlots[i]));
		}
		for (int i = 0; i < sourceSlots.Count; i++) {
			sourceSlots [i].removeItem ();
		}
	}

	/// <summary>
	/// Replaces this inventory's slots with new ones built from sourceSlots, after removing items
	/// from the old slots.
	/// </summary>
	public void copyInv (List<InvSlot> sourceSlots)
	{
		clearSlots ();
		for (int i = 0; i < sourceSlots.Count; i++) {
			slots.Add (new InvSlot (sourceSlots [i]));
		}
	}

	/// <summary>
	/// Checks, in order, for a quest item, journal note or key on the item database entry, and
	/// hands the pickup to the first one found. If none applies, or the type is not in the item
	/// database, the type is tried as a journal entry id instead.
	/// </summary>
	public void addJournalItem (string type, bool showImmediately, bool noPopup = false)
	{
		if (Core.itemDB.hasItem (type)) {
			InvItem invItem = Core.itemDB.getItem (type, false);
			if (invItem != null) {
				QuestItemReference questItem = invItem.GetComponent <QuestItemReference> ();
				if (questItem != null) {
					questItem.pickup (showImmediately, noPopup);
					return;
				}
				JournalNoteReference noteItem = invItem.GetComponent <JournalNoteReference> ();
				if (noteItem != null) {
					noteItem.pickup (showImmediately, noPopup);
					return;
				}
				KeyReference keyItem = invItem.GetComponent <KeyReference> ();
				if (keyItem != null) {
					keyItem.pickup (showImmediately, noPopup);
					return;
				}
			}
		}
		JournalEntry journalEntry = Core.journalDB.getJournalEntry (type);
		if (journalEntry != null) {
			Core.UI.journal.addJournalEntry (type, noPopup);
		}
	}

	/// <summary>
	/// The free slot is chosen before stacking. Stackable items fill existing stacks in slot order
	/// and the rest goes to the free slot: with maxAmount 10, stacks of 7 and 10, adding 5 tops the
	/// first to 10, skips the full one, and creates a stack of 2. A non-stackable item is created
	/// in the free slot with the full amount. Returns null when no free slot is available.
	/// </summary>
	public InvItemClass addItemType (string type, int amount)
	{
		List<InvItemClass> allItems = getAllItems (type);
		InvSlot slot = getNextFreeSlot ();
		int amountLeft = amount;

		if (allItems.Count > 0) {
			for (int a = 0; a < allItems.Count; a++) {
				InvItemClass invItem = allItems [a];
				if (!InvItemClass.isNull (invItem)) {
					if (invItem.baseClass.stackable) {
						if (invItem.amount < invItem.baseClass.maxAmount) {
							// Fits entirely: the whole remaining amount joins this stack and the
							// method returns at once.
							if (invItem.baseClass.maxAmount >= (amountLeft + invItem.amount)) {
								invItem.amount += amountLeft;
								invItem.refresh ();
								return invItem;
							} else {
								amountLeft -= (invItem.baseClass.maxAmount - invItem.amount);
								invItem.amount = invItem.baseClass.maxAmount;
								invItem.refresh ();
							}
						}
					} else {
						if (slot != null) {
							slot.createItem (type, amount, 1, InvItem.ModifierQuality.none);
                            return invItem;
                        } else {
 						    return null;
						}
					}
				}
			}
			if (amountLeft > 0) {
				if (slot != null) {
					return slot.createItem (type, amountLeft, 1, InvItem.ModifierQuality.none);
				} else {
					return null;
				}
			}
		} else {
			if (slot != null) {
				return slot.createItem (type, amount, 1, InvItem.ModifierQuality.none);
			} else {
				return null;
			}
		}
		return null;
	}

	/// <summary>
	/// Same stacking walk as addItemType but over Core.Inventory and Core.Hotbar, with a placement
	/// sound per stack filled and a player message when nothing fits. Each merge blends durability
	/// through getStackedDurability before amount changes, since the helper is handed the stack's
	/// amount as it stands.
	/// </summary>
	public InvItemClass addItemTypeToPlayer (string type, int amount, bool dropIfNoRoom = false)
	{
		List<InvItemClass> allItems = getAllItemsInPlayer (type);
		InvSlot slot = getNextFreeSlotInPlayer ();
		int amountLeft = amount;

		if (allItems.Count > 0) {
			for (int a = 0; a < allItems.Count; a++) {
				InvItemClass invItem = allItems [a];
				if (!InvItemClass.isNull (invItem)) {
					if (invItem.baseClass.stackable) {

						if (invItem.amount < invItem.baseClass.maxAmount) {
							if (invItem.baseClass.maxAmount >= (amountLeft + invItem.amount)) {
								// Durability is updated while amount still holds the old count,
								// together with the number being added.
								invItem.durability = InvItemClass.getStackedDurability (invItem, amountLeft);
								invItem.amount += amountLeft;
								invItem.refresh ();
								AudioController.Play ("UI_placeItem");
								return invItem;
							} else {
								amountLeft -= (invItem.baseClass.maxAmount - invItem.amount);
								// The added count here is the room left in the stack, read before
								// amount is raised to the maximum.
								invItem.durability = InvItemClass.getStackedDurability (invItem, invItem.baseClass.maxAmount - invItem.amount);
								invItem.amount = invItem.baseClass.maxAmount;
								invItem.refresh ();
								AudioController.Play ("UI_placeItem");
							}
						}
					} else {
						if (slot != null) {
							slot.createItem (type, amount, 1, InvItem.ModifierQuality.none);
							return invItem;
						} else {
							Core.Player.displayMessage (Language.Get ("Playermsg_noFreeSlot", "UI"));
							return null;
						}
					}
				}
			}
			if (amountLeft > 0) {
				if (slot != null) {
					return slot.createItem (type, amountLeft, 1, InvItem.ModifierQuality.none);
				} else {
					// When no slot is free, the amountLeft that failed to fit is dropped.
					Core.Player.spawnDroppedInvItemm (false, type, amountLeft);
					Core.Player.displayMessage (Language.Get ("Playermsg_droppedExtraItem", "UI"));
					return null;
				}
			}
		} else {
			if (slot != null) {
				return slot.createItem (type, amount, 1, InvItem.ModifierQuality.none);
			} else {
				// dropIfNoRoom is only consulted when the player holds none of the type.
				if (dropIfNoRoom) {
					Core.Player.spawnDroppedInvItemm (false, type, amount);
					Core.Player.displayMessage (Language.Get ("Playermsg_droppedExtraItem", "UI"));
				} else {
					Core.Player.displayMessage (Language.Get ("Playermsg_noFreeSlot", "UI"));
				}
				return null;
			}
		}
		return null;
	}

	/// <summary>
	/// True when any matching stack in Core.Inventory or Core.Hotbar has room, or when either has a
	/// free slot; the count itself is only compared with zero.
	/// </summary>
	public bool canStackItemTypeToPlayer (string type)
	{
		List<InvItemClass> allItems = getAllItemsInPlayer (type);
		int space = 0;
		if (allItems.Count > 0) {
			for (int a = 0; a < allItems.Count; a++) {
				InvItemClass invItem = allItems [a];
				// Unlike addItemTypeToPlayer, stackability is not checked here, only the gap
				// between amount and maxAmount.
				if (invItem.amount < invItem.baseClass.maxAmount) {
					space += invItem.baseClass.maxAmount - invItem.amount;
				}
			}
		}
		List<InvSlot> freeSlots = getFreeSlotsInPlayer ();
		if (freeSlots.Count > 0) {
			space += 1;
		}
		if (space > 0) {
			return true;
		} else {
			return false;
		}
	}

	public InvSlot getSelectedSlot ()
	{
		for (int i=0; i<slots.Count; i++) {
			if (slots [i].selected) {
				return slots [i];
			}
		}
		return null;
	}

	/// <summary>
	/// The int overload of Random.Range excludes its maximum, so the index stays below slots.Count.
	/// </summary>
	public InvSlot getRandomSlot ()
	{
		int random = UnityEngine.Random.Range (0, slots.Count);
		return slots [random];
	}

	public InvSlot getRandomEmptySlot ()
	{
		List<InvSlot> freeSlots = getFreeSlots ();
		if (freeSlots.Count > 0) {
			int random = UnityEngine.Random.Range (0, freeSlots.Count);
			return freeSlots [random];
		} else {
			return null;
		}
	}


	/// <summary>
	/// Returns the lowest-index free slot, or null when every slot is taken.
	/// </summary>
	public InvSlot getNextFreeSlot ()
	{
		List<InvSlot> freeSlots = getFreeSlots ();
		if (freeSlots.Count > 0) {
			return freeSlots [0];
		} else {
			return null;
		}
	}

	/// <summary>
	/// Prefers Core.Inventory; Core.Hotbar is only searched when the bag is full.
	/// </summary>
	public InvSlot getNextFreeSlotInPlayer ()
	{
		List<InvSlot> freeInvSlots = Core.Inventory.getFreeSlots ();
		if (freeInvSlots.Count > 0) {
			return freeInvSlots [0];
		}
		List<InvSlot> freeHotbarSlots = Core.Hotbar.getFreeSlots ();
		if (freeHotbarSlots.Count > 0) {
			return freeHotbarSlots [0];
		}
		return null;
	}

	public bool hasFreeSlots ()
	{
		if (getFreeSlots ().Count > 0) {
			return true;
		} else {
			return false;
		}
	}

	public List<InvSlot> getFreeSlots ()
	{
		List<InvSlot> freeSlots = new List<InvSlot> ();
		for (int i = 0; i < slots.Count; i++) {
			// A slot counts as free when it has no item object or its item has no base class.
			if (slots [i].invItem == null || slots [i].invItem.baseClass == null) {
				freeSlots.Add (slots [i]);
			}
		}
		return freeSlots;
	}

	public List<InvSlot> getFreeSlotsInPlayer ()
	{
		List<InvSlot> freeSlots = new List<InvSlot> ();
		freeSlots.AddRange (Core.Inventory.getFreeSlots ());
		freeSlots.AddRange (Core.Hotbar.getFreeSlots ());
		return freeSlots;
	}

	/// <summary>
	/// Returns 0 both for a selected first slot and when nothing is selected.
	/// </summary>
	public int getSelectedSlotId ()
	{
		for (int i=0; i<slots.Count; i++) {
			if (slots [i].selected) {
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// minDurability is a fraction of max durability: with minDurability 0.5, an item at 30 of 100
	/// is skipped and the search moves on. Items without durability always match.
	/// </summary>
	public InvItemClass getItem (string type, float minDurability = 0)
	{
		for (int i = 0; i < slots.Count; i++) {
			InvItemClass invItem = slots [i].invItem;
			if (!InvItemClass.isNull (invItem)) {
				if (invItem.type == type) {
					if (!invItem.baseClass.hasDurability || (invItem.baseClass.hasDurability && (invItem.durability/ invItem.baseClass.maxDurability) >= minDurability)) {
						return invItem;
					}
				}
			}
		}
		return null;
	}

	public InvItemClass getItemInPlayer (string type, float minDurability = 0)
	{
		// Searches Core.Inventory first and falls back to Core.Hotbar only when nothing matching
		// is found there.
		InvItemClass item = Core.Inventory.getItem (type, minDurability);
		if (!InvItemClass.isNull (item)) {
			return item;
		}
		return Core.Hotbar.getItem (type, minDurability);
	}

	public InvItemClass getRepairKitInPlayer ()
	{
		for (int i = 0; i < Core.Inventory.slots.Count; i++) {
			InvItemClass invItem = Core.Inventory.slots [i].invItem;
			if (!InvItemClass.isNull (invItem)) {
				if (invItem.baseClass.isRepairKit) {
					return invItem;
				}
			}
		}
		for (int i = 0; i < Core.Hotbar.slots.Count; i++) {
			InvItemClass invItem = Core.Hotbar.slots [i].invItem;
			if (!InvItemClass.isNull (invItem)) {
				if (invItem.baseClass.isRepairKit) {
					return invItem;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first matching stack that is not full, bag slots before hotbar slots.
	/// </summary>
	public InvItemClass getNextStackableFreeItem (string type)
	{
		for (int i = 0; i < Core.Inventory.slots.Count; i++) {
			InvItemClass invItem = Core.Inventory.slots [i].invItem;
			if (!InvItemClass.isNull (invItem)) {
				if (invItem.type == type) {
					if (invItem.amount < invItem.baseClass.maxAmount) {
						return invItem;
					}
				}
			}
		}
		for (int i = 0; i < Core.Hotbar.slots.Count; i++) {
			InvItemClass invItem = Core.Hotbar.slots [i].invItem;
			if (!InvItemClass.isNull (invItem)) {
				if (invItem.type == type) {
					if (invItem.amount < invItem.baseClass.maxAmount) {
						return invItem;
					}
				}
			}
		}
		return null;
	}

	public List<InvItemClass> getAllItems ()
	{
		List<InvItemClass> returnItems = new List<InvItemClass> ();
		for (int i = 0; i < slots.Count; i++) {
			InvItemClass invItem = slots [i].invItem;
			if (!InvItemClass.isNull (invItem)) {
				returnItems.Add (invItem); 
			}
		}
		return returnItems;
	}

	public List<InvItemClass> getAllItemsInPlayer ()
	{
		List<InvItemClass> returnItems = new List<InvItemClass> ();
		returnItems.AddRange (Core.Inventory.getAllItems ());
		returnItems.AddRange (Core.Hotbar.getAllItems ());
		return returnItems;
	}

	public List<InvItemClass> getAllItems (string type)
	{
		List<InvItemClass> returnItems = new List<InvItemClass> ();
		for (int i = 0; i < slots.Count; i++) {
			InvItemClass invItem = slots [i].invItem;
			if (!InvItemClass.isNull (invItem)) {
				if (invItem.type == type) {
					returnItems.Add (invItem);
				}
			}
		}
		return returnItems;
	}

	public List<InvItemClass> getAllItemsInPlayer (string type)
	{
		List<InvItemClass> returnItems = new List<InvItemClass> ();
		returnItems.AddRange (Core.Inventory.getAllItems (type));
		returnItems.AddRange (Core.Hotbar.getAllItems (type));
		return returnItems;
	}

	public List<InvItemClass> getAllExpItems ()
	{
		List<InvItemClass> expItems = new List<InvItemClass> ();
		for (int i = 0; i < Core.Inventory.slots.Count; i++) {
			InvItemClass invItem = Core.Inventory.slots [i].invItem;
			if (!InvItemClass.isNull (invItem)) {
				if (invItem.baseClass.isExpItem) {
					expItems.Add (invItem);
				}
			}
		}
		for (int i = 0; i < Core.Hotbar.slots.Count; i++) {
			InvItemClass invItem = Core.Hotbar.slots [i].invItem;
			if (!InvItemClass.isNull (invItem)) {
				if (invItem.baseClass.isExpItem) {
					expItems.Add (invItem);
				}
			}
		}
		return expItems;
	}

	/// <summary>
	/// Sums the amount of every matching stack in this inventory's slots.
	/// </summary>
	public int haveItemAmount (string type)
	{
		int amount = 0;
		for (int i = 0; i < slots.Count; i++) {
			InvItemClass invItem = slots [i].invItem;
			if (!InvItemClass.isNull (invItem)) {
				if (invItem.type == type) {
					amount += invItem.amount;
				}
			}
		}
		return amount;
	}

	public int haveItemAmountInPlayer (string type)
	{
		int amount = Core.Inventory.haveItemAmount (type);
		amount += Core.Hotbar.haveItemAmount (type);
		return amount;
	}

	/// <summary>
	/// Takes from matching stacks in slot order and returns what could not be removed. With stacks
	/// of 3 and 5, removing 6 empties the first, takes 3 from the second and returns 0; with no
	/// matching item the full request comes back.
	/// </summary>
	public int removeItemAmount (string type, int removeAmount)
	{
		for (int i = 0; i < slots.Count; i++) {
			InvItemClass invItem = slots [i].invItem;
			if (!InvItemClass.isNull (invItem)) {
				if (invItem.type == type) {
					if (invItem.amount > removeAmount) {
						invItem.removeAmount (removeAmount);
						return 0;
					} else if (invItem.amount == removeAmount) {
						invItem.removeAmount (invItem.amount);
						return 0;
					} else {
						removeAmount -= invItem.amount;
						invItem.slot.removeItem ();
						invItem.removeAmount (invItem.amount);
					}
				}
			}
		}
		return removeAmount;
	}

	/// <summary>
	/// The bag is drained first; only its leftover count is asked of the hotbar.
	/// </summary>
	public void removeItemAmountFromPlayer (string type, int removeAmount)
	{
		removeAmount = Core.Inventory.removeItemAmount (type, removeAmount);
		if (removeAmount > 0) {
			Core.Hotbar.removeItemAmount (type, removeAmount);
		}
	}

	public void damageAllItemsInPlayer (float _damage)
	{
		Core.Inventory.damageAllItems (_damage);
		Core.Hotbar.damageAllItems (_damage);
	}

	/// <summary>
	/// _damage is a fraction of each item's max durability: 0.1 on an item with max 200 drains 20.
	/// </summary>
	public void damageAllItems (float _damage)
	{
		for (int a = 0; a < slots.Count; a++) {
			InvItemClass invItem = slots [a].invItem;
			if (!InvItemClass.isNull (invItem)) {
				if (invItem.baseClass.hasDurability) {
					invItem.drainDurability (invItem.baseClass.maxDurability * _damage);
				}
			}
		}
	}


	void OnDrawGizmos ()
	{
	}

	/// <summary>
	/// Serializable snapshot of one inventory: its slot count and one saved item per occupied slot,
	/// tagged with that slot's index.
	/// </summary>
	[Serializable]
	public class SaveState
	{
		public int slotCount;
		public List<InvItemClass.SaveState> invItems = new List<InvItemClass.SaveState>();

		public SaveState ()
		{
		}

		/// <summary>
		/// Slots that hold an item but were never bound to an inventory are bound and initialized
		/// first, so their items count as present when saved.
		/// </summary>
		public SaveState (Inventory inv)
		{
			slotCount = inv.slots.Count;

			for (int i = 0; i < inv.slots.Count; i++) {
				if (inv.slots [i].item != null && inv.slots [i].inventory == null) {
					inv.slots [i].inventory = inv;
					inv.slots [i].initializeItem ();
				}
				if (!InvItemClass.isNull (inv.slots [i].invItem)) {
					invItems.Add (new InvItemClass.SaveState (inv.slots [i].invItem, i));
				}
			}
		}

		/// <summary>
		/// Empties the inventory, resizes the slot list to slotCount, then recreates each saved
		/// item in the slot whose index was stored; loading after resizing keeps those indices
		/// inside the list.
		/// </summary>
		public void loadValues (Inventory inv)
		{
			inv.clear ();
			if (slotCount != inv.slots.Count) {
				if (slotCount > inv.slots.Count) {
					// Adds a slot whenever the count is below the loop index: growing from 3 to 5
					// adds one at a = 4 and one at a = 5. New slots are bound here but not named
					// or initialized.
					for (int a = 0; a <= slotCount; a++) {
						if (inv.slots.Count < a) {
							InvSlot slot = new InvSlot ();
							slot.inventory = inv;
							inv.slots.Add (slot);
						}
					}
				}
				if (slotCount < inv.slots.Count) {
					// Shrinking drops the slots from slotCount onward, keeping the leading slots.
					inv.slots.RemoveRange (slotCount, inv.slots.Count - slotCount);
				}
			}

			for (int i = 0; i < invItems.Count; i++) {
				InvItemClass invItem = new InvItemClass ();
				invItems [i].loadValues (invItem);

				inv.slots [invItems [i].slotId].createItem (invItem, invItem.amount);
			}
		}
	}
}
