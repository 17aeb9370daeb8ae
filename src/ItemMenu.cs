/*
 * Builds and runs a right-click style menu of action icons for a door, a world item or an
 * inventory slot. initialize inspects the selection's components and calls addIcon for each action
 * that applies, and only when at least one icon was added does it open the menu at the mouse, flag
 * the player as in the menu and lay the icons out with positionIcons. While not closing, Update
 * raycasts from the UI camera to highlight the hovered Cursor icon. A coroutine started in Start
 * clears the selection flag on any other icon every 0.1 seconds. close plays each icon's close
 * action and blocks hovering for 0.3 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ItemMenu : MonoBehaviour
{
    /// <summary>
    /// While true, Update skips hover raycasting; set by close, cleared by waitToStopClosing after
    /// 0.3 seconds or by initialize when a menu opens.
    /// </summary>
    public bool closing;

	public List<Cursor> icons;

	private RaycastHit hit;

	public Cursor selectedIcon;

	public Transform selectedObject;

	/// <summary>
	/// Counts icons added in the current initialize call; positionIcons places only the first this
	/// many entries of icons.
	/// </summary>
	private int numberofIcons;

	private void Start ()
	{
		StartCoroutine(waitToDeselectIcons());
	}

	public void initialize(Transform SelectedObject)
	{
		numberofIcons = 0;
		Core.UI.cursor.hasCycle = false;
		// A door found from the selection is later stored as selectedObject in place of the
		// clicked transform; door icons appear only if it is not destroyed, barricaded or opened.
		Door doorScript = Door.getDoorScript(SelectedObject);
		if (doorScript != null && !doorScript.destroyed)
		{
			if (!doorScript.barricaded && !doorScript.opened)
			{
				addIcon("Hammer", "Barricade");
				numberofIcons++;
				Locked doorLock = doorScript.GetComponent<Locked>();
				if (doorLock != null && doorLock.locked)
				{
					// A locked door needing a named key offers UseKey, a lock without a key type
					// offers UseLockpick, and an unlocked door offers Open.
					if (doorLock.keyType != string.Empty)
					{
						addIcon("Key", "UseKey");
						numberofIcons++;
					}
					else
					{
						addIcon("Lockpick", "UseLockpick");
						numberofIcons++;
					}
				}
				else
				{
					addIcon("Door", "Open");
					numberofIcons++;
				}
			}
		}
		// The item checks are independent, so one item can add several icons; a switchable
		// container with Examinable gives Light, Container and Eye, three icons.
		Item item = SelectedObject.GetComponent<Item>();
		if (item != null)
		{
			if (item.switchable)
			{
				addIcon("Light", "Switch");
				numberofIcons++;
			}
			if (item.hasInventory)
			{
				addIcon("Container", "Open");
				numberofIcons++;
			}
			if (item.draggable)
			{
				addIcon("Hand", "Drag");
				numberofIcons++;
			}
			if (item.GetComponent<Examinable>())
			{
				addIcon("Eye", "Examine");
				numberofIcons++;
			}
			Constructible constructible = item.GetComponent<Constructible>();
			if (constructible != null)
			{
				addIcon("Hammer", "Build");
				numberofIcons++;
			}
			CustomCursorAction customAction = item.GetComponent<CustomCursorAction>();
			if (customAction != null)
			{
				addIcon(customAction.cursorType, customAction.actionText);
				numberofIcons++;
			}
			Locked itemLock = item.GetComponent<Locked>();
			if (itemLock != null && itemLock.locked)
			{
				if (itemLock.keyType != string.Empty)
				{
					addIcon("Key", "UseKey");
					numberofIcons++;
				}
				else
				{
					addIcon("Lockpick", "UseLockpick");
					numberofIcons++;
				}
			}
		}
		UIInvSlot invSlot = SelectedObject.GetComponent<UIInvSlot>();
		if (invSlot != null)
		{
			// Slot actions need both an item in the slot and an open inventory; a recipe offers
			// only Learn.
			if (!InvItemClass.isNull(invSlot.slot.invItem) && Core.Inventory.open)
			{
				InvItemClass invItemClass = invSlot.slot.invItem;
				if (invItemClass.isRecipe)
				{
					addIcon("Hand", "Learn");
					numberofIcons++;
				}
				else
				{
					if (invItemClass.baseClass.useable)
					{
						// Both bandage types show the Healing icon instead of Hand, but still
						// count as one icon.
						if (invItemClass.type == "bandages" || invItemClass.type == "bandages_alcohol")
						{
							addIcon("Healing", "Use");
						}
						else
						{
							addIcon("Hand", "Use");
						}
						numberofIcons++;
					}
					if (invItemClass.baseClass.examinable)
					{
						addIcon("Eye", "LookAt");
						numberofIcons++;
					}
					if (invItemClass.baseClass.repairable)
					{
						addIcon("Hammer", "Repair");
						numberofIcons++;
					}
					if (invItemClass.baseClass.GetComponent<JournalNote>())
					{
						addIcon("Eye", "Read");
						numberofIcons++;
					}
				}
			}
			// Once a slot has produced icons, the hover popup and the cursor's action text are
			// hidden.
			if (numberofIcons > 0)
			{
				Core.inventoryController.itemPopup.hide();
				Core.Player.cursor.activateActionText(false);
			}
		}
		// With no icons the menu does not open, inItemMenu is left unchanged and nothing is
		// positioned.
		if (numberofIcons > 0)
		{
			Core.Player.cursor.doAction("Close");
			this.closing = false;
			if (doorScript != null)
			{
				this.selectedObject = doorScript.transform;
			}
			else
			{
				this.selectedObject = SelectedObject;
			}
			Core.Player.inItemMenu = true;
			base.transform.position = Core.mousePosition(Core.UI.transform.position.y + 10f);
			positionIcons(numberofIcons);
			if (Core.helpMessage != null)
			{
				Core.helpMessage.gameObject.SendMessage("tryToDisable", HelpMessage.ActionToDisable.openContextMenu);
			}
		}
	}

	public void close()
	{
		this.closing = true;
		// The player stays flagged as in a menu while the construction menu is open.
		if (!Core.ConstructionMenu.open)
		{
			Core.Player.inItemMenu = false;
		}
		for (int i = 0; i < this.icons.Count; i++)
		{
			if (this.icons[i] != null)
			{
				this.icons[i].doAction("Close");
				this.icons[i].closing = true;
			}
		}
		StartCoroutine(this.waitToStopClosing());
	}

	private IEnumerator waitToStopClosing()
	{
		yield return new WaitForSeconds(0.3f);
		this.closing = false;
	}

	private void addIcon(string type, string actionText)
	{
		// Each icon is a new ItemIcon prefab parented to the menu and appended to icons; the type
		// passed to its Open action selects the icon picture.
		Cursor icon = Core.AddPrefab("UI/ItemIcon", Vector3.zero, Quaternion.Euler(90f, 0f, 0f), base.gameObject, false).GetComponent<Cursor>();
		icon.actionText.text = Language.Get(actionText, "UI");
		this.icons.Add(icon);
		icon.doAction("Open", type);
	}

	/// <summary>
	/// The icons are laid out 60 units apart in a row centred on the menu.
	/// </summary>
	private void positionIcons(int iconCount)
	{
		for (int i = 0; i < iconCount; i++)
		{
			// Centres the row on the menu: 3 icons sit at -60, 0 and 60, and 2 icons at -30 and
			// 30.
			this.icons[i].transform.localPosition = new Vector3((i - (iconCount - 1) / 2f) * 60f, 0f, 0f);
		}
	}

	/// <summary>
	/// Runs for the component's whole life, polling ten times a second.
	/// </summary>
	private IEnumerator waitToDeselectIcons()
	{
		while (true)
		{
			yield return new WaitForSeconds(0.1f);
			for (int i = 0; i < this.icons.Count; i++)
			{
				if (this.icons[i].selected && this.selectedIcon != this.icons[i])
				{
					this.icons[i].deselect();
				}
			}
		}
	}

	private void Update()
	{
		if (!closing)
		{
			if (Physics.Raycast(Core.CamUI.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition), out hit, 2000))
			{
				if (hit.transform.GetComponent<Cursor>())
				{
					selectedIcon = hit.transform.GetComponent<Cursor>();
					// The selected flag makes Rollon play once per hover instead of every frame.
					if (!selectedIcon.selected)
					{
						selectedIcon.doAction("Rollon");
						selectedIcon.activateActionText(true);
						selectedIcon.selected = true;
					}
				}
				else
				{
					// Hovering anything that is not an icon, or nothing, drops the current
					// highlight.
					deselectIcon();
				}
			}
			else
			{
				deselectIcon();
			}
		}
	}

	private void deselectIcon()
	{
		if (this.selectedIcon != null)
		{
			this.selectedIcon.doAction("Rollout");
			this.selectedIcon.activateActionText(false);
			this.selectedIcon.selected = false;
			this.selectedIcon = null;
		}
	}
}
