/*
 * Holds one inventory slot: its item stack (InvItemClass), its selection and hotbar state, and the
 * UI sprite and icon that show them. createItem is where an item is bound to the slot, and it
 * builds the icon only when the inventory UI is open. Drag moves go through the shared
 * Core.pickedUpItem: grabItem fills it, and placeItem, swapItems and addToItem consume it.
 * Transfer methods first top up non-full stacks of the same type in the player or the opened
 * container, then fall back to a free slot. Buying and selling with Core.Player.talkedToNPC move
 * one unit and shift that NPC's reputation by the item's sell value.
 */
using UnityEngine;
using System.Xml.Serialization;
using Object = UnityEngine.Object;

[System.Serializable]
public class InvSlot
{

	public string name;
	public bool inHotbar;
	/// <summary>
	/// The item stack in this slot. An empty slot is tested with InvItemClass.isNull rather than by
	/// a null reference, and the copy constructor gives an empty source a blank InvItemClass.
	/// </summary>
	public InvItemClass invItem;
	/// <summary>
	/// Drives the hotbar "selected" sprite and makes placeItem, swapItems and
	/// moveItemToFreeSlotInPlayer call select again so the player holds the new item.
	/// </summary>
	public bool selected;
	public Inventory inventory;
	public bool showMe;
	public UIInvSlot UIInvSlot;

	//Custom item settings
	public InvItem item;
	public int itemAmount;
	/// <summary>
	/// Defaults to 1, the same as createItem's durability default and the value clearCustomSettings
	/// restores.
	/// </summary>
	public float itemDurability = 1;
	public bool itemIsRecipe;
	public InvItem.ModifierQuality itemQuality;

	public InvSlot ()
	{
	}

	/// <summary>
	/// Copies name, hotbar flag, selection and inventory reference, and gives the copy its own item
	/// object instead of sharing the source's. UIInvSlot and the custom item settings are not
	/// copied.
	/// </summary>
	public InvSlot (InvSlot sourceSlot)
	{
		name = sourceSlot.name;
		inHotbar = sourceSlot.inHotbar;

		if (!InvItemClass.isNull (sourceSlot.invItem)) {
			invItem = new InvItemClass (sourceSlot.invItem);
		} else {
			invItem = new InvItemClass ();
		}

		// Points the item's back-reference at this new slot; without it the copied item would
		// still name sourceSlot as its slot.
		invItem.slot = this;
		selected = sourceSlot.selected;
		inventory = sourceSlot.inventory;
	}

	/// <summary>
	/// Restores durability, recipe flag and quality to their defaults. item and itemAmount are left
	/// as they are.
	/// </summary>
	public void clearCustomSettings ()
	{
		itemDurability = 1;
		itemIsRecipe = false;
		itemQuality = InvItem.ModifierQuality.none;
	}

	public void initializeItem ()
	{
		// Crafting inventories never turn the template into an item, so item stays set there.
		// Clearing item afterwards stops a second call from creating the item again.
		if (item != null && inventory.invType != Inventory.InvType.crafting) {
			createItem (item.type, itemAmount, itemDurability, itemQuality, itemIsRecipe);
			item = null;
		}
	}

	/// <summary>
	/// Does nothing unless the inventory is open and a UI slot exists. Build is called after
	/// SetSprite to apply the chosen sprite.
	/// </summary>
	public void switchTexture ()
	{
		if (inventory != null && inventory.open && UIInvSlot != null) {
			// In the leveling menu, hotbar styling is ignored and only full or empty is shown.
			if (Core.Player.inLevelingMenu) {

				if (!InvItemClass.isNull (invItem)) {
					UIInvSlot.sprite.SetSprite (Core.inventoryController.UISprites, "fullInv");
				} else {
					UIInvSlot.sprite.SetSprite (Core.inventoryController.UISprites, "emptyInv");
				}

			} else {
				if (inHotbar) {
					// In the hotbar, selection outranks the full and empty states, so a selected
					// empty slot still shows "itemSelectedSmall".
					if (selected) {
						UIInvSlot.sprite.SetSprite (Core.inventoryController.UISprites, "itemSelectedSmall");
					} else if (!InvItemClass.isNull (invItem)) {
						UIInvSlot.sprite.SetSprite (Core.inventoryController.UISprites, "fullHotbar");
					} else {
						UIInvSlot.sprite.SetSprite (Core.inventoryController.UISprites, "emptyHotBar");
					}
				} else if (!InvItemClass.isNull (invItem)) {
					UIInvSlot.sprite.SetSprite (Core.inventoryController.UISprites, "fullInv");
				} else {
					UIInvSlot.sprite.SetSprite (Core.inventoryController.UISprites, "emptyInv");
				}
			}

			UIInvSlot.sprite.Build ();
		}
	}

	public void createInvItemIcon ()
	{
		// The icon is parented to the inventory UI, placed at the UI's position plus this slot's
		// local offset, then raised one unit. placeItem and swapItems use the same (0, 1, 0)
		// offset.
		Transform UIInvItem =
			Core.AddPrefab ("UI/InvItem", inventory.thisUI.transform.position + UIInvSlot.transform.localPosition,
		                Quaternion.Euler (90, 0, 0), inventory.thisUI, true).transform;
		UIInvItem.transform.localPosition += new Vector3 (0, 1, 0);
		invItem.UIInvItem = UIInvItem.GetComponent <UIInvItem> ();
		invItem.UIInvItem.initialize ();
		invItem.setUISprite ();

		if (invItem.baseClass.rottenItem != null) {

			//Set the time when this item was seen the first time
			if (invItem.timeSeen == 0) {
				invItem.timeSeen = Core.Controller.totalTime;
			}

			else if (Core.Controller.totalTime > invItem.timeSeen + 100) {
			}
		}

		// The ammo and amount texts are children of the icon, so they move and despawn with it.
		if (invItem.baseClass.hasAmmo) {
			Transform ammoText =
				Core.AddPrefab ("UI/UIItemAmmo", UIInvItem.position + new Vector3 (0, -20, -5), Quaternion.Euler (90, 0, 0),
				                UIInvItem.gameObject, true).transform;
			invItem.UIInvItem.ammo = ammoText.GetComponent<tk2dTextMesh>();
		}

		if (invItem.baseClass.stackable) {
			Transform amountText =
				Core.AddPrefab ("UI/UIItemAmount", UIInvItem.position + new Vector3 (-25, 1, 8), Quaternion.Euler (90, 0, 0),
				                UIInvItem.gameObject, true).transform;
			invItem.UIInvItem.amount = amountText.GetComponent<tk2dTextMesh>();
		}

		
		// Runs after the ammo and amount text fields are assigned so that refresh can fill them.
		invItem.UIInvItem.refresh (invItem);
	}

	public InvItemClass createItem (string type, int amount, float durability = 1, InvItem.ModifierQuality modifierQuality = InvItem.ModifierQuality.none, bool isRecipe = false)
	{
		// The constructor takes durability before amount, the reverse of this method's parameter
		// order.
		var _invItem = new InvItemClass (type, durability, amount, modifierQuality, isRecipe);
		return createItem (_invItem);
	}

	/// <summary>
	/// Adopts _invItem itself rather than a copy and returns that same object. An amount of -1
	/// keeps the item's own amount; any other value overrides it. For example,
	/// moveItemToFreeSlotInPlayer(1) copies a 5-stack and passes 1, so the new slot holds 1.
	/// </summary>
	public InvItemClass createItem (InvItemClass _invItem, int amount = -1)
	{
		if (amount == -1) {
			amount = _invItem.amount;
		}

		_invItem.initialize (this);
		_invItem.onCreated ();

		invItem = _invItem;

		// Set after initialize and onCreated, so it replaces any amount those calls leave.
		invItem.amount = amount;

		if (inventory != null) {
			invItem.refresh ();

			//In runtime
			if (inventory.open && UIInvSlot != null && inventory.thisUI != null) {
				switchTexture ();
				createInvItemIcon ();
			}
		}

		return _invItem;
	}

	/// <summary>
	/// Deactivates the item, then copies it into Core.pickedUpItem before clearing this slot's
	/// item, so the cursor keeps the data. The slot's item object is cleared in place, not
	/// replaced.
	/// </summary>
	public void grabItem ()
	{
		Core.sendTriggerInfo (inventory.gameObject, EventTrigger.Type.onTakeItem, invItem.type);

		AudioController.Play ("UI_grabItem");
		Core.Player.cursor.hasItemMenu = false;

		invItem.switchActive (false);
		
		Core.pickedUpItem = new InvItemClass (invItem);
		
		invItem.refresh ();
		invItem.clear ();

		//Prevent backpack skill level from thinking that player still has backpack on if he grabs it without using it
		if (!Core.Player.gotInventory && selected) {
			Core.Player.interruptAllActions ();
			select ();
		}
		
		switchTexture ();
	}

	public void placeItem ()
	{
		// Death-drop inventories cannot receive items.
		if (inventory.invType == Inventory.InvType.deathDrop) {
			return;
		}

		AudioController.Play ("UI_placeItem");
		// Takes the picked-up object itself, moves its icon under this UI slot one unit up, and
		// empties the cursor.
		invItem = Core.pickedUpItem;

		Core.sendTriggerInfo (inventory.gameObject, EventTrigger.Type.onPlaceItem, invItem.type);

		invItem.UIInvItem.transform.parent = UIInvSlot.transform;
		invItem.UIInvItem.transform.position = UIInvSlot.transform.position + new Vector3 (0, 1, 0);
		invItem.slot = this;
		Core.pickedUpItem = null;
		
		inventory.RefreshingItems = true;
		invItem.refresh ();
		
		// Selecting again makes the player equip the item just placed in a selected slot.
		if (selected) {
			select ();
		}

		switchTexture ();
	}

	public void transferItem ()
	{
		// Moves a single unit. Containers and death drops send to the player; the player's
		// backpack and hotbar send to the opened container.
		inventory.RefreshingItems = true;
		
		if (Core.helpMessage != null) {
			Core.helpMessage.gameObject.SendMessage ("tryToDisable", HelpMessage.ActionToDisable.transferItem);
		}

		// Items in containers and death drops go to the player. Backpack and hotbar items go to the
		// opened container.
		if (inventory.invType == Inventory.InvType.itemInv || inventory.invType == Inventory.InvType.deathDrop) {
			transferItemToPlayer ();
		}
		
		if (inventory.invType == Inventory.InvType.playerInv || inventory.invType == Inventory.InvType.hotbar) {
			transferItemToOpenedInv ();
		}
		
		// Runs after the transfer so the cursor and popup reflect the slot's new contents.
		Core.Player.cursor.checkIfWantToShowPlus (this);
		
		Core.inventoryController.itemPopup.show (this, inventory.invType);
	}

	/// <summary>
	/// Moves the whole stack. Unlike transferItem, it neither sets RefreshingItems nor shows the
	/// item popup.
	/// </summary>
	public void transferItemAll ()
	{
		if (Core.helpMessage != null) {
			Core.helpMessage.gameObject.SendMessage ("tryToDisable", HelpMessage.ActionToDisable.transferItem);
		}
		
		if (inventory.invType == Inventory.InvType.itemInv || inventory.invType == Inventory.InvType.deathDrop) {
			transferItemAllToPlayer ();
		}
		
		if (inventory.invType == Inventory.InvType.playerInv || inventory.invType == Inventory.InvType.hotbar) {
			transferItemAllToOpenedInv ();
		}
		
		Core.Player.cursor.checkIfWantToShowPlus (this);
	}

	/// <summary>
	/// Returns true when the whole stack is merged or placed in a free slot, and false when no free
	/// slot was found. Non-stackable items go straight to a free slot with their full amount.
	/// </summary>
	public bool transferItemAllToPlayer ()
	{
		//If it is not stackable then just move it without any checks and iterations
		if (!invItem.baseClass.stackable) {
			return moveItemToFreeSlotInPlayer (invItem.amount);
		}

		var allItems = Core.Inventory.getAllItemsInPlayer (invItem.type);
		
		if (allItems.Count > 0) {
			// Example with maxAmount 10, player stacks of 7 and 9, and 5 to move. The first stack
			// takes 3 and reaches 10, leaving 2. The second takes 1, leaving 1, and
			// amountCanBeTransferred is 1. Since 1 < 5, the remaining 1 goes to a free slot.
			int amountCanBeTransferred = 0;
			int amountToBeTransferred = invItem.amount;

			//go through all stacks of particular item in player
			for (int i = 0; i < allItems.Count; i++) {
				var itemInv = allItems [i];
				
				if (!InvItemClass.isNull (itemInv) && itemInv.baseClass.stackable && itemInv.amount < itemInv.baseClass.maxAmount) {

					//planned amount is not going to exceed maxAmount
					if (itemInv.baseClass.maxAmount >= invItem.amount + itemInv.amount) {
						Core.sendTriggerInfo (inventory.gameObject, EventTrigger.Type.onTakeItem, invItem.type);
						itemInv.durability = InvItemClass.getStackedDurability (itemInv, invItem);
						itemInv.amount += invItem.amount;
						itemInv.refresh ();
						invItem.removeAmount (invItem.amount);
						AudioController.Play ("UI_placeItem");
						return true;
					}

					//or will anyway exceed
					else {
						Core.sendTriggerInfo (inventory.gameObject, EventTrigger.Type.onTakeItem, invItem.type);
						// The source shrinks by the free space in the target, which is then filled
						// to maxAmount.
						invItem.removeAmount (itemInv.baseClass.maxAmount - itemInv.amount);
						amountCanBeTransferred = itemInv.baseClass.maxAmount - itemInv.amount;
						itemInv.durability = InvItemClass.getStackedDurability (itemInv, invItem, amountCanBeTransferred);
						itemInv.amount = itemInv.baseClass.maxAmount;
						itemInv.refresh ();
						AudioController.Play ("UI_placeItem");
					}
				}
			}

			//If couldn't transfer all the items then find an empty slot
			if (amountCanBeTransferred < amountToBeTransferred) {
				return moveItemToFreeSlotInPlayer (invItem.amount);
			}
		} else {
			return moveItemToFreeSlotInPlayer (invItem.amount);
		}

		return false;
	}

	/// <summary>
	/// Puts one unit on the first non-full stack of the same type. Otherwise one unit goes to a
	/// free slot, or a "no free slot" message is shown.
	/// </summary>
	public void transferItemToPlayer ()
	{
		var allItems = Core.Inventory.getAllItemsInPlayer (invItem.type);

		if (allItems.Count > 0) {

			//go through all stacks of particular item in player
			for (int i = 0; i < allItems.Count; i++) {
				var itemInv = allItems [i];

				if (!InvItemClass.isNull (itemInv) && itemInv.baseClass.stackable && itemInv.amount < itemInv.baseClass.maxAmount) {
					Core.sendTriggerInfo (inventory.gameObject, EventTrigger.Type.onTakeItem, invItem.type);
					itemInv.durability = InvItemClass.getStackedDurability (itemInv, invItem, 1);
					itemInv.amount++;
					itemInv.refresh ();
					invItem.removeAmount (1);
					AudioController.Play ("UI_placeItem");
					return;
				}
			}

			moveItemToFreeSlotInPlayer (1);
		} else {
			moveItemToFreeSlotInPlayer (1);
		}
	}

	/// <summary>
	/// Same stack-filling as transferItemAllToPlayer but into the opened container, with no return
	/// value. It is a no-op when no container is open or the container is a death drop.
	/// </summary>
	public void transferItemAllToOpenedInv ()
	{
		if (Core.Player.openedItemInventory == null) {
			return;
		}

		if (Core.Player.openedItemInventory.invType == Inventory.InvType.deathDrop) {
			return;
		}

		var allItems = Core.Player.openedItemInventory.getAllItems (invItem.type);
		
		if (allItems.Count > 0) {
			int amountCanBeTransferred = 0;
			int amountToBeTransferred = invItem.amount;

			//go through all stacks of particular item
			for (int i = 0; i < allItems.Count; i++) {
				var itemInv = allItems [i];
				
				if (!InvItemClass.isNull (itemInv) && itemInv.baseClass.stackable && itemInv.amount < itemInv.baseClass.maxAmount) {

					//planned amount is not going to exceed maxAmount
					if (itemInv.baseClass.maxAmount >= invItem.amount + itemInv.amount) {
						Core.sendTriggerInfo (Core.Player.openedItemInventory.gameObject, EventTrigger.Type.onPlaceItem, invItem.type);
						itemInv.durability = InvItemClass.getStackedDurability (itemInv, invItem);
						itemInv.amount += invItem.amount;
						itemInv.refresh ();
						invItem.removeAmount (invItem.amount);
						AudioController.Play ("UI_placeItem");
						return;
					}

					//or will anyway exceed
					else {
						Core.sendTriggerInfo (Core.Player.openedItemInventory.gameObject, EventTrigger.Type.onPlaceItem, invItem.type);
						invItem.removeAmount (itemInv.baseClass.maxAmount - itemInv.amount);
						amountCanBeTransferred = itemInv.baseClass.maxAmount - itemInv.amount;
						itemInv.durability = InvItemClass.getStackedDurability (itemInv, invItem, amountCanBeTransferred);
						itemInv.amount = itemInv.baseClass.maxAmount;
						itemInv.refresh ();
						AudioController.Play ("UI_placeItem");
					}
				}
			}

			//If couldn't transfer all the items then find an empty slot
			if (amountCanBeTransferred < amountToBeTransferred) {
				moveItemToFreeSlotInOpenedInv (invItem.amount);
			}
		} else {
			moveItemToFreeSlotInOpenedInv (invItem.amount);
		}
	}

	/// <summary>
	/// Single-unit version for the opened container, with the same death-drop guard.
	/// </summary>
	public void transferItemToOpenedInv ()
	{
		if (Core.Player.openedItemInventory != null) {
			if (Core.Player.openedItemInventory.invType == Inventory.InvType.deathDrop) {
				return;
			}

			var allItems = Core.Player.openedItemInventory.getAllItems (invItem.type);

			if (allItems.Count > 0) {

				//go through all stacks of particular item
				for (int i = 0; i < allItems.Count; i++) {
					var itemInv = allItems [i];

					if (!InvItemClass.isNull (itemInv) && itemInv.baseClass.stackable && itemInv.amount < itemInv.baseClass.maxAmount) {
						Core.sendTriggerInfo (Core.Player.openedItemInventory.gameObject, EventTrigger.Type.onPlaceItem, invItem.type);
						itemInv.durability = InvItemClass.getStackedDurability (itemInv, invItem, 1);
						itemInv.amount++;
						itemInv.refresh ();
						invItem.removeAmount (1);
						AudioController.Play ("UI_placeItem");
						return;
					}
				}

				moveItemToFreeSlotInOpenedInv (1);
			} else {
				moveItemToFreeSlotInOpenedInv (1);
			}
		}
	}

	/// <summary>
	/// Copies the item into the free slot with destAmount as its amount, then removes destAmount
	/// from this slot. If the free slot is a selected hotbar slot, it is selected again so the
	/// player equips the new item.
	/// </summary>
	bool moveItemToFreeSlotInPlayer (int destAmount)
	{
		var freeSlot = Core.Inventory.getNextFreeSlotInPlayer ();

		if (freeSlot != null) {
			Core.sendTriggerInfo (inventory.gameObject, EventTrigger.Type.onTakeItem, invItem.type);
			freeSlot.createItem (new InvItemClass (invItem), destAmount);

			if (freeSlot.selected && freeSlot.inHotbar) {
				freeSlot.select ();
			}

			invItem.removeAmount (destAmount);
			AudioController.Play ("UI_placeItem");
			return true;
		}
		
		Core.Player.displayMessage (Language.Get ("Playermsg_noFreeSlot", "UI"));
		return false;
	}

	/// <summary>
	/// Same as the player version, but the trigger fires after the item is created and no reselect
	/// happens.
	/// </summary>
	void moveItemToFreeSlotInOpenedInv (int destAmount)
	{
		var freeSlot = Core.Player.openedItemInventory.getNextFreeSlot ();
		
		if (freeSlot != null) {
			freeSlot.createItem (new InvItemClass (invItem), destAmount);
			Core.sendTriggerInfo (Core.Player.openedItemInventory.gameObject, EventTrigger.Type.onPlaceItem, invItem.type);
			
			invItem.removeAmount (destAmount);
			AudioController.Play ("UI_placeItem");
		} else {
			Core.Player.displayMessage (Language.Get ("Playermsg_noFreeSlotContainer", "UI"));
		}
	}

	/// <summary>
	/// Before charging, it checks that one unit can fit. With no free slots, the purchase only goes
	/// ahead for a stackable item that already has a non-full stack in the player.
	/// </summary>
	public void buyItem ()
	{
		//If player's inv is full
		if (Core.Inventory.getFreeSlotsInPlayer ().Count == 0) {
			//If item is stackable
			if (invItem.baseClass.stackable) {
				//If player doesn't have that item
				var items = Core.Inventory.getAllItemsInPlayer (invItem.type);
				
				if (items.Count == 0) {
					return;
				}
				
				//else if player hasn't got a notfull stack of that item
				if (Core.Inventory.getNextStackableFreeItem (invItem.type) == null) {
					return;
				}
			} else {
				return;
			}
		}

		// Reputation is deducted before transferItemToPlayer runs.
		Core.Player.talkedToNPC.reputation -= invItem.getSellValue ();
		inventory.refreshReputation ();

		transferItemToPlayer ();
	}

	/// <summary>
	/// True when the trader's categories and the item's categories share any entry. An empty slot
	/// returns false.
	/// </summary>
	public bool wantToSellItem ()
	{
		if (!InvItemClass.isNull (invItem)) {
			for (int i = 0; i < Core.Player.talkedToNPC.itemCategories.Count; i++) {
				for (int j = 0; j < invItem.baseClass.categories.Count; j++) {
					if (Core.Player.talkedToNPC.itemCategories[i] == invItem.baseClass.categories[j]) {
						return true;
					}
				}
			}
		}

		return false;
	}

	public void sellItem ()
	{
		//If npc doesn't need that item
		if (!wantToSellItem ()) {
			// Only one trader message exists at a time; any previous one is destroyed first.
			if (Core.Player.talkedToNPC.inventory.traderMessage != null) {
				Object.Destroy (Core.Player.talkedToNPC.inventory.traderMessage.gameObject);
			}

			// The message sits below the trader's current row. For example, row 2 gives z = -2*60
			// - 80 = -200.
			var message =
				Core.AddPrefab ("UI/TraderMessage",
			                new Vector3 (-25, 0, -Core.Player.talkedToNPC.inventory.currentRow * 60 - 80),
			                Quaternion.Euler (90, 0, 0), Core.Player.talkedToNPC.inventory.thisUI, false).GetComponent <CharacterMessage> ();
			message.destWriteText =
				Language.Get (Core.Player.talkedToNPC.name.ToLower () + "_dontWantToBuy", "Dialogue");
			message.longevity = 2;
			message.initialize ();

			Core.Player.talkedToNPC.inventory.traderMessage = message;
			return;
		}
		
		// The trader's reputation rises by the sell value once one unit has moved (checked at the end).
		int value = invItem.getSellValue ();
		// Reputation changes only if the amount actually dropped. When the trader has no room,
		// nothing is removed and reputation stays the same.
		int amountBefore = invItem.amount;

		//If trader already got that item in his inventory
		if (Core.Player.talkedToNPC.inventory.getItem (invItem.type) != null) {
			var _item = Core.Player.talkedToNPC.inventory.getItem (invItem.type);

			//If it is stackable and not full then just add one
			if (_item.baseClass.stackable && _item.amount < _item.baseClass.maxAmount) {
				_item.amount++;
				_item.refresh ();
				invItem.removeAmount (1);
			}

				//if free slot is available then add as a new one
			else {
				if (Core.Player.talkedToNPC.inventory.getNextFreeSlot () != null) {
					Core.Player.talkedToNPC.inventory.getNextFreeSlot ().createItem (invItem.type, 1);
					invItem.removeAmount (1);
				}
			}

			AudioController.Play ("UI_placeItem");
		}

		//if trader doesn't got that item in his inventory then just find a free slot and place it there
		else if (Core.Player.talkedToNPC.inventory.getNextFreeSlot () != null) {
			Core.Player.talkedToNPC.inventory.getNextFreeSlot ().createItem (invItem.type, 1);
			invItem.removeAmount (1);
			AudioController.Play ("UI_placeItem");
		}

		if (invItem.amount < amountBefore) {
			Core.Player.talkedToNPC.reputation += value;
			Core.Player.talkedToNPC.inventory.refreshReputation ();
		}
	}

	/// <summary>
	/// Despawns the icon, clears the item and refreshes the sprite. The item template is cleared
	/// even when the slot is already empty.
	/// </summary>
	public void removeItem ()
	{
		if (!InvItemClass.isNull (invItem)) {
			if (invItem.UIInvItem != null) {
				invItem.UIInvItem.despawn ();
			}

			invItem.clear ();
			
			if (UIInvSlot != null) {
				switchTexture ();
			}
		}
		
		item = null;
	}

	public void addToItem (int amount)
	{
		// Durability is blended before the amount grows, so it is computed from the old amount.
		// Any picked-up item's icon is despawned and the cursor emptied.
		invItem.durability = InvItemClass.getStackedDurability (invItem, amount);
		invItem.amount += amount;

		if (!InvItemClass.isNull (Core.pickedUpItem)) {
			Core.pickedUpItem.UIInvItem.despawn ();
			Core.pickedUpItem = null;
		}
		
		invItem.refresh ();
	}

	public void addToItem (InvItemClass _item)
	{
		// Merges another item's amount and durability into this stack, then discards the cursor
		// item the same way.
		invItem.durability = InvItemClass.getStackedDurability (invItem, _item);
		invItem.amount += _item.amount;

		if (!InvItemClass.isNull (Core.pickedUpItem)) {
			Core.pickedUpItem.UIInvItem.despawn ();
			Core.pickedUpItem = null;
		}
		
		invItem.refresh ();
	}

	/// <summary>
	/// Exchanges this slot's item with the picked-up item. The slot recorded in
	/// Core.pickedUpItem.slot receives this slot's item, and this slot receives a copy of the
	/// picked-up item.
	/// </summary>
	public void swapItems ()
	{
		//If destination or origin inventory is death drop inv then stop
		if (inventory.invType == Inventory.InvType.deathDrop || Core.pickedUpItem.slot.inventory.invType == Inventory.InvType.deathDrop) {
			return;
		}

		var rootInvSlot = Core.pickedUpItem.slot;
		// Both item icons are re-parented and their slot back-references reset, so each item and
		// its icon follow the slot that now holds it.
		rootInvSlot.invItem = invItem;
		rootInvSlot.invItem.UIInvItem.transform.parent = rootInvSlot.UIInvSlot.transform;
		rootInvSlot.invItem.UIInvItem.transform.position = rootInvSlot.UIInvSlot.transform.position + new Vector3 (0, 1, 0);
		rootInvSlot.invItem.slot = rootInvSlot;

		rootInvSlot.invItem.refresh ();
		rootInvSlot.invItem.slot.switchTexture ();

		invItem = new InvItemClass (Core.pickedUpItem);
		invItem.UIInvItem.transform.parent = UIInvSlot.transform;
		invItem.UIInvItem.transform.position = UIInvSlot.transform.position + new Vector3 (0, 1, 0);
		invItem.slot = this;
		Core.pickedUpItem = null;

		if (selected) {
			select ();
		}

		invItem.refresh ();

		rootInvSlot.invItem.refresh ();

		invItem.slot.switchTexture ();

		inventory.RefreshingItems = true;
		AudioController.Play ("UI_placeItem");
		
		Core.Player.cursor.checkIfWantToShowPlus (this);
		
		Core.inventoryController.itemPopup.show (this, inventory.invType);

		// The trigger reports the item that went to the origin slot.
		Core.sendTriggerInfo (inventory.gameObject, EventTrigger.Type.onTakeItem, rootInvSlot.invItem.type);

	}

	/// <summary>
	/// noiseless skips the sound. An empty slot equips fists. Other slots are not deselected here.
	/// </summary>
	public void select (bool noiseless = false)
	{
		selected = true;
		Core.Player.interruptProgressBar ();

		if (!noiseless) {
			AudioController.Play ("UI_selectItem");
		}

		if (!InvItemClass.isNull (invItem)) {
			invItem.shouldBeActive = true;
			Core.Player.switchToItem (invItem, true);
		} else {
			Core.Player.switchToItem (Core.Player.fists, true);
		}

		switchTexture ();
	}

	/// <summary>
	/// Turns off the held item before the sprite is switched back to the unselected state.
	/// </summary>
	public void deselect ()
	{
		if (!InvItemClass.isNull (invItem)) {
			invItem.switchActive (false);
		}

		selected = false;
		switchTexture ();
	}

	/// <summary>
	/// Returns the icon, hotbar number and slot UI to the pool. The item data is left as it is.
	/// </summary>
	public void despawn ()
	{
		if (!InvItemClass.isNull (invItem) && invItem.UIInvItem != null) {
			invItem.UIInvItem.despawn ();
		}

		if (UIInvSlot != null) {
			if (UIInvSlot.UIHotbarNumber != null) {
				Core.RemovePooledPrefab ("UI", UIInvSlot.UIHotbarNumber);
			}
			if (UIInvSlot.transform != null) {
				
				Core.RemovePooledPrefab ("UI", UIInvSlot.transform);
			}
		}
	}
}
