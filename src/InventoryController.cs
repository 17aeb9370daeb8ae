/*
 * Turns mouse input over the inventory UI into item actions. Each frame, Update casts a ray from
 * the UI camera at the cursor and records the hovered slot in UIslot and the hovered effect icon.
 * It then shows or hides the item popup and cursor hints to match. Start subscribes the click
 * handlers to input events. A short click acts on whichever slot Update last recorded, and stacks,
 * swaps, places, sells, buys, crafts or drops the item held in Core.pickedUpItem. A long click on
 * an eligible slot opens the item menu.
 */
using UnityEngine;

public class InventoryController : MonoBehaviour
{
	/// <summary>
	/// Start overwrites this with the ItemPopup found under the UI root's ItemPopup child, so a
	/// value set in the Inspector does not last.
	/// </summary>
	public ItemPopup itemPopup;

	private RaycastHit hit;

	public tk2dSpriteCollectionData invSprites;

	public tk2dSpriteCollectionData UISprites;

	/// <summary>
	/// The slot under the cursor. Update sets it and clears it when the ray hits nothing; when it
	/// is null, onShortClick drops the held item instead.
	/// </summary>
	public UIInvSlot UIslot;

	/// <summary>
	/// The effect icon under the cursor, compared each frame so the popup changes only when the
	/// hovered icon changes.
	/// </summary>
	private UIEffectIcon effectIcon;

	private void Awake()
	{
	}

	private void Start()
	{
		itemPopup = Core.UI.transform.Find("ItemPopup").GetComponent<ItemPopup>();
		// Instant and ctrl clicks are subscribed, but their handlers are empty.
		Core.InputScript.onInstantClick += onInstantClick;
		Core.InputScript.onShortClick += onShortClick;
		Core.InputScript.onLongClick += onLongClick;
		Core.InputScript.onCtrlClick += onCtrlClick;
	}

	private void onInstantClick()
	{
	}

	private void onCtrlClick()
	{
	}

	/// <summary>
	/// Checks in priority order: blocked input and open dialogues or menus do nothing, a running
	/// craft is interrupted, and otherwise the result depends on the hovered slot's inventory type
	/// and on whether an item is held.
	/// </summary>
	private void onShortClick()
	{
		if (Core.mainMenu || Core.forbidInputs)
		{
			return;
		}
		// An open dialogue blocks clicks unless it is the shop, where clicks sell and buy.
		if (Core.UI.dialogueWindow.opened && !Core.Player.inShop)
		{
			return;
		}
		// While crafting, a click only cancels the progress bar.
		if (Core.Player.crafting)
		{
			Core.Player.interruptProgressBar();
			return;
		}
		if (Core.SkillsMenu.opened || Core.SkillPointsMenu.opened || Core.Player.performingNonInventoryAction())
		{
			return;
		}
		if (UIslot != null)
		{
			if (UIslot.GetComponent<UIInvSlot>())
			{
				// Only these four inventory types stack, swap, sell or grab; crafting and shop
				// slots go on to their own checks further down.
				if (UIslot.slot.inventory.invType == Inventory.InvType.hotbar || UIslot.slot.inventory.invType == Inventory.InvType.playerInv || UIslot.slot.inventory.invType == Inventory.InvType.itemInv || UIslot.slot.inventory.invType == Inventory.InvType.deathDrop)
				{
					InvItemClass invItem = UIslot.slot.invItem;
					if (!InvItemClass.isNull(invItem))
					{
						if (Core.pickedUpItem != null)
						{
							// The held stack goes onto the slot when the types match, the held
							// item is stackable and the slot is below its cap; otherwise the two
							// items swap.
							if (invItem.type == Core.pickedUpItem.type && Core.pickedUpItem.baseClass.stackable && invItem.amount < invItem.baseClass.maxAmount)
							{
								// Overflow case: with maxAmount 20, a slot holding 15 and 10 held,
								// the held stack falls by 5 to 5 and the slot fills to 20, so an
								// item stays picked up.
								if (invItem.amount + Core.pickedUpItem.amount > invItem.baseClass.maxAmount)
								{
									Core.pickedUpItem.amount -= invItem.baseClass.maxAmount - invItem.amount;
									invItem.amount = invItem.baseClass.maxAmount;
									invItem.refresh();
									Core.pickedUpItem.UIInvItem.refresh(Core.pickedUpItem);
								}
								else
								{
									// The whole held stack fits, so addToItem merges it in.
									UIslot.slot.addToItem(Core.pickedUpItem);
								}
							}
							else
							{
								UIslot.slot.swapItems();
							}
						}
						else if (Core.Player.inLevelingMenu)
						{
							// In the leveling menu, only experience items react, by giving up
							// their experience.
							if (invItem.baseClass.isExpItem)
							{
								invItem.consumeExp();
							}
						}
						else if (Core.Player.inShop)
						{
							UIslot.slot.sellItem();
						}
						else
						{
							// With nothing held, notes, keys and quest items are picked up through
							// their reference component and then removed from the inventory, maps
							// are used in place, and any other item is moved.
							bool pickedUpReference = false;
							JournalNoteReference noteReference = invItem.baseClass.GetComponent<JournalNoteReference>();
							KeyReference keyReference = invItem.baseClass.GetComponent<KeyReference>();
							QuestItemReference questItemReference = invItem.baseClass.GetComponent<QuestItemReference>();
							if (noteReference != null)
							{
								Core.Player.cursor.doAction("Close");
								noteReference.pickup();
								pickedUpReference = true;
							}
							else if (keyReference != null)
							{
								Core.Player.cursor.doAction("Close");
								keyReference.pickup();
								pickedUpReference = true;
							}
							else if (questItemReference != null)
							{
								Core.Player.cursor.doAction("Close");
								questItemReference.pickup();
								pickedUpReference = true;
							}
							else if (invItem.baseClass.isMap)
							{
								Core.Player.cursor.doAction("Close");
								invItem.use();
							}
							// Run calls transferItemAll, Dodge calls transferItem, and no modifier
							// calls grabItem.
							if (!InvItemClass.isNull(invItem) && keyReference == null && noteReference == null && questItemReference == null && !invItem.baseClass.isMap)
							{
								if (cInput.GetKey("Run"))
								{
									UIslot.slot.transferItemAll();
								}
								else if (cInput.GetKey("Dodge"))
								{
									UIslot.slot.transferItem();
								}
								else
								{
									UIslot.slot.grabItem();
								}
							}
							// Reads the slot again instead of invItem, because the action above
							// may have emptied or replaced it.
							if (InvItemClass.isNull(UIslot.slot.invItem))
							{
								itemPopup.hide();
							}
							if (pickedUpReference)
							{
								// The reference item leaves the inventory entirely. Clearing
								// UIslot skips the crafting and shop checks below and makes the
								// next Update read the hovered slot again.
								invItem.removeAmount(invItem.amount);
								UIslot = null;
								return;
							}
						}
					}
					else if (Core.pickedUpItem != null)
					{
						// Empty slot with an item held: the item is placed, then the plus hint and
						// popup are refreshed for the new contents.
						UIslot.slot.placeItem();
						Core.Player.cursor.checkIfWantToShowPlus(UIslot.slot);
						itemPopup.show(UIslot.slot, UIslot.slot.inventory.invType);
					}
				}
				// The slot item's usedRecipe indexes into its CraftingRecipes list.
				if (UIslot.slot.inventory.invType == Inventory.InvType.crafting && !InvItemClass.isNull(UIslot.slot.invItem) && Core.pickedUpItem == null)
				{
					CraftingRecipes craftingRecipes = UIslot.slot.invItem.baseClass.GetComponent<CraftingRecipes>();
					CraftingRecipes.Recipe recipe = craftingRecipes.recipes[UIslot.slot.invItem.usedRecipe];
					// Resources are checked first and free space second; each failure shows its
					// own localized message.
					if (recipe.requirementsMet())
					{
						if (craftingRecipes.canCraft(recipe))
						{
							Core.Player.craftInvItem(craftingRecipes, recipe);
						}
						else
						{
							Core.Player.displayMessage(Language.Get("Playermsg_noFreeSlot", "UI"));
						}
					}
					else
					{
						Core.Player.displayMessage(Language.Get("Playermsg_noResources", "UI"));
					}
				}
				// Only shop slots carry on past this point.
				if (UIslot.slot.inventory.invType != Inventory.InvType.shop)
				{
					return;
				}
				if (!InvItemClass.isNull(UIslot.slot.invItem))
				{
					if (Core.pickedUpItem != null)
					{
						return;
					}
					// Buying needs nothing held and the talked-to NPC's reputation at or above the
					// item's sell value.
					if (Core.Player.talkedToNPC.reputation >= UIslot.slot.invItem.getSellValue())
					{
						UIslot.slot.buyItem();
					}
				}
			}
		}
		else
		{
			// The cursor is off every slot, so a held item is dropped into the world.
			if (Core.pickedUpItem == null)
			{
				return;
			}
			Core.Player.spawnDroppedInvItem(Core.pickedUpItem);
		}
	}

	/// <summary>
	/// Opens the item menu on a long click when nothing is held; hotbar slots qualify only while
	/// the player inventory or an item inventory is open.
	/// </summary>
	private void onLongClick()
	{
		if (UIslot == null || Core.pickedUpItem != null)
		{
			return;
		}
		if (UIslot.slot.inventory.invType == Inventory.InvType.playerInv || UIslot.slot.inventory.invType == Inventory.InvType.itemInv || (UIslot.slot.inventory.invType == Inventory.InvType.hotbar && (Core.Player.gotInventory || Core.Player.openedItemInventory != null)))
		{
			Core.ItemMenu.initialize(UIslot.transform);
		}
	}

	private void Update()
	{
		// The same blocks as for clicks, plus the skill points menu; while blocked, UIslot keeps
		// its last value.
		if (Core.mainMenu || Core.forbidInputs || (Core.UI.dialogueWindow.opened && !Core.Player.inShop) || Core.SkillPointsMenu.opened)
		{
			return;
		}
		if (Physics.Raycast(Core.CamUI.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition), out hit, 2000f))
		{
			// Slot handling runs only when the hovered slot changes, so popups and hints are set
			// once on entry. A hit object that has no UIInvSlot and is not tagged Selectable
			// leaves UIslot as it was.
			if (UIslot != hit.transform.gameObject.GetComponent<UIInvSlot>())
			{
				if (Core.SkillsMenu.thisUI.activeInHierarchy)
				{
					return;
				}
				Transform hitTransform = hit.transform;
				if (hitTransform.tag == "Selectable")
				{
					if (Core.Player.cursor.actionText.gameObject.activeInHierarchy)
					{
						Core.Player.cursor.activateActionText(dest: false);
					}
					UIslot = hitTransform.gameObject.GetComponent<UIInvSlot>();
					InvItemClass invItem = UIslot.slot.invItem;
					if (!InvItemClass.isNull(invItem))
					{
						// Hints appear only when nothing is held and an inventory is open. Notes
						// and maps get the Examine eye, keys and quest items the PickUp hand,
						// matching what a short click does to each.
						if (Core.pickedUpItem == null && (Core.Player.gotInventory || Core.Player.openedItemInventory != null))
						{
							Core.Player.cursor.checkIfWantToShowPlus(UIslot.slot);
							Core.Player.cursor.doAction("Close");
							if (!Core.Player.inShop && !Core.Player.inLevelingMenu)
							{
								if (invItem.baseClass.GetComponent<JournalNoteReference>() || invItem.baseClass.isMap)
								{
									Core.Player.cursor.doAction("Open", "Eye");
									Core.Player.cursor.actionText.text = Language.Get("Examine", "UI");
								}
								if (invItem.baseClass.GetComponent<KeyReference>() || invItem.baseClass.GetComponent<QuestItemReference>())
								{
									Core.Player.cursor.doAction("Open", "Hand");
									Core.Player.cursor.actionText.text = Language.Get("PickUp", "UI");
								}
							}
						}
						itemPopup.show(UIslot.slot, UIslot.slot.inventory.invType);
					}
					else
					{
						// Empty slot: the item-menu flag, popup and cursor action are all cleared.
						Core.Player.cursor.hasItemMenu = false;
						itemPopup.hide();
						Core.Player.cursor.doAction("Close");
					}
				}
			}
			// Effect icons are tracked apart from slots, so the icon popup follows its own enter
			// and leave changes.
			if (effectIcon != hit.transform.GetComponent<UIEffectIcon>())
			{
				effectIcon = hit.transform.GetComponent<UIEffectIcon>();
				if (effectIcon != null)
				{
					itemPopup.show(effectIcon);
				}
				else
				{
					itemPopup.hide();
				}
			}
		}
		else
		{
			// The ray missed all UI, so hover state is cleared, and a held item gets the Drop hint
			// because a click now drops it.
			if (UIslot != null)
			{
				Core.Player.cursor.hasItemMenu = false;
				itemPopup.hide();
			}
			if (effectIcon != null)
			{
				itemPopup.hide();
			}
			UIslot = null;
			effectIcon = null;
			if (Core.pickedUpItem != null && !Core.Player.cursor.actionText.gameObject.activeInHierarchy)
			{
				Core.Player.cursor.activateActionText(dest: true);
				Core.Player.cursor.actionText.text = Language.Get("Drop", "UI");
			}
		}
		if (Core.pickedUpItem != null && Core.pickedUpItem.UIInvItem != null)
		{
			// Screen x and y go into world x and z, with the height held fixed, so the held item
			// follows the cursor.
			Core.pickedUpItem.UIInvItem.transform.position = new Vector3(Input.mousePosition.x, 1910f, Input.mousePosition.y);
		}
	}

	/// <summary>
	/// Redoes the plus hint and popup for the hovered slot; Update by itself does this only when
	/// the hovered slot changes.
	/// </summary>
	public void refreshCurrentUISlot()
	{
		if (UIslot != null)
		{
			Core.Player.cursor.checkIfWantToShowPlus(UIslot.slot);
			itemPopup.show(UIslot.slot, UIslot.slot.inventory.invType);
		}
	}
}
