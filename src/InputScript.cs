/*
 * Reads player input each frame through cInput bindings registered in Awake and sends it to the
 * game systems reached through Core. Escape runs a fixed priority chain in onPressEsc that closes
 * the topmost open screen before falling back to the pause menu. Primary-action presses are timed
 * in real time and turned into instant, short and long click callbacks. Releasing the button while
 * the item menu has a selected icon runs that icon's action on the selected object. Map, journal,
 * skill, debug and hotbar keys are then checked in that order, and several branches return early,
 * skipping the rest of that frame's checks.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Darkwood/InputScript")]
public class InputScript : MonoBehaviour
{
    /// <summary>
    /// Time.realtimeSinceStartup at the last primary-action press. It ignores Time.timeScale, so
    /// click timing keeps working while the game is paused.
    /// </summary>
    public float clickedTime;
    /// <summary>
    /// True from a press until the long click fires or the button is released. It makes the
    /// long-click callback run at most once per press.
    /// </summary>
    public bool clicked;
    public bool lmbDown;
    /// <summary>
    /// Invoked on the press frame, before it is known whether the press will become a short or a
    /// long click.
    /// </summary>
    public clickDelegate onInstantClick;
    public clickDelegate onCtrlClick;
    public clickDelegate onShortClick;
    public clickDelegate onLongClick;
    /// <summary>
    /// Set from outside, for example by InteractiveItem.open, so that the release of the current
    /// click does not also fire onShortClick. LateUpdate clears it once longClickTime + 0.1 s have
    /// passed since the press.
    /// </summary>
    public bool didInstantAction;
    /// <summary>
    /// Seconds a press must last to count as long. With 0.2, a release 0.15 s after the press is a
    /// short click, and holding past 0.2 s fires onLongClick.
    /// </summary>
    public float longClickTime = 0.2f;
    public List<InvSlot> inventorySlotsCopy = new List<InvSlot>();

    /// <summary>
    /// Registers the bindings on every Awake. Any rebinding made before this component wakes is
    /// replaced by these defaults.
    /// </summary>
    private void Awake()
    {
        this.setDefaults();
    }

    private void setDefaults()
    {
        // Each action gets a name and one or more key names. Later lookups such as
        // cInput.GetKeyDown("Map") use these action names, so renaming one here requires the same
        // change at every call site.
        cInput.SetKey("Up", new string[] { "W", "UpArrow" });
        cInput.SetKey("Left", new string[] { "A", "LeftArrow" });
        cInput.SetKey("Down", new string[] { "S", "DownArrow" });
        cInput.SetKey("Right", new string[] { "D", "RightArrow" });
        cInput.SetKey("Run", new string[] { "LeftShift" });
        cInput.SetKey("Jump", new string[] { "Space" });
        cInput.SetKey("Dodge", new string[] { "LeftControl", "RightControl" });
        cInput.SetKey("Cycle", new string[] { "E" });
        cInput.SetKey("Reload", new string[] { "R" });
        cInput.SetKey("Inventory", new string[] { "Tab", "Keypad0" });
        cInput.SetKey("PrimaryAction", new string[] { "Mouse0" });
        cInput.SetKey("Aim", new string[] { "Mouse1" });
        cInput.SetKey("SpecialAttack", new string[] { "Mouse2" });
        cInput.SetKey("Journal", new string[] { "J" });
        cInput.SetKey("Map", new string[] { "M" });
        cInput.SetKey("Hotbar1", new string[] { "Alpha1" });
        cInput.SetKey("Hotbar2", new string[] { "Alpha2" });
        cInput.SetKey("Hotbar3", new string[] { "Alpha3" });
        cInput.SetKey("Hotbar4", new string[] { "Alpha4" });
        cInput.SetKey("Hotbar5", new string[] { "Alpha5" });
        cInput.SetKey("Hotbar6", new string[] { "Alpha6" });
        cInput.SetKey("Hotbar7", new string[] { "Alpha7" });
        cInput.SetKey("Hotbar8", new string[] { "Alpha8" });
        cInput.SetKey("Hotbar9", new string[] { "Alpha9" });
        cInput.SetKey("Skill1", new string[] { "F1" });
        cInput.SetKey("Skill2", new string[] { "F2" });
        cInput.SetKey("Skill3", new string[] { "F3" });
        // The axes are built from the actions above, negative action first: Left/Down give
        // negative values and Right/Up give positive ones.
        cInput.SetAxis("Horizontal", new string[] { "Left", "Right" });
        cInput.SetAxis("Vertical", new string[] { "Down", "Up" });
        // Escape is kept out of the bindable keys, so it stays reserved for onPressEsc, which
        // LateUpdate reads as a raw KeyCode.
        cInput.ForbidKey("Escape");
    }

    /// <summary>
    /// Handles one Escape press by closing exactly one thing, found by a fixed priority order, and
    /// returning. The last step, skipping a movie, sits outside both guards. It therefore runs
    /// whenever inputs are forbidden, even while cInput is scanning.
    /// </summary>
    public void onPressEsc()
    {
        if (!cInput.scanning)
        {
            if (!Core.forbidInputs)
            {
                // Escape does nothing while a dream transition is playing or outside locations are
                // loading, so no menu can open mid-transition.
                if (Core.dreams != null && Core.dreams.currentTransition != null && Core.dreams.currentTransition.isPlaying)
                {
                    return;
                }
                if (Core.outsideLocations != null && Core.outsideLocations.loading)
                {
                    return;
                }
                // While the main menu is showing, nested dialogs close first. The settings prompt
                // reverts any unapplied options instead of keeping them.
                if (Core.UI.mainMenu.gameObject.activeInHierarchy)
                {
                    if (Core.UI.mainMenu.applySettingsBox.activeInHierarchy)
                    {
                        Core.UI.revertOptionsSettings();
                        Core.UI.mainMenu.hideApplySettingsBox();
                        return;
                    }
                    if (Core.UI.mainMenu.OptionsMenu.activeInHierarchy)
                    {
                        Core.UI.mainMenu.returnToMenuFromOptions();
                        return;
                    }
                    if (Core.UI.mainMenu.gammaBox.activeInHierarchy)
                    {
                        Core.UI.mainMenu.hideGammaBox();
                        return;
                    }
                    // The profiles menu, the advanced profile and the new-version box do not
                    // return after closing. One Escape can therefore close several of them and
                    // then also reach the confirm box check or the pause toggle below.
                    if (Core.UI.mainMenu.profilesMenu.activeInHierarchy)
                    {
                        Core.UI.mainMenu.hideProfilesMenu();
                    }
                    if (Core.UI.mainMenu.gameProfileAdvanced.activeInHierarchy)
                    {
                        Core.UI.mainMenu.hideAdvancedProfile();
                    }
                    if (Core.UI.mainMenu.newVerBox.activeInHierarchy)
                    {
                        Core.UI.mainMenu.hideNewVerBox();
                    }
                    if (Core.UI.mainMenu.confirmBox.activeInHierarchy)
                    {
                        Core.UI.mainMenu.confirmBoxNo();
                        return;
                    }
                    // From the main menu, Escape toggles the pause menu only once world generation
                    // has finished, or in debug mode.
                    if ((Core.WorldGenerator != null && Core.WorldGenerator.finished) || Core.debugMode)
                    {
                        Core.showHidePauseMenu();
                    }
                    return;
                }

                // ----- DIALOGUE ------
                if (Core.Player != null)
                {
                    // Escape routes to the dialogue window unless a journal note is open on top of
                    // it; in that case the note branch further down closes the note first.
                    if (Core.Player.inDialogue && !Core.UI.journal.note.activeInHierarchy)
                    {
                        Core.UI.dialogueWindow.escPress();
                        return;
                    }

                    if (Core.ConstructionMenu.open)
                    {
                        Core.ConstructionMenu.close();
                        return;
                    }
                }
                // ------ INTERACTIVE ITEM ------
                if (Core.UI.currentInteractiveItem != null)
                {
                    Core.UI.currentInteractiveItem.close();
                    return;
                }
                // ------ JOURNAL -----
                if (Core.UI.journal.note.activeInHierarchy)
                {
                    Core.UI.journal.hideNote();
                    return;
                }
                if (Core.UI.journal.opened)
                {
                    Core.UI.journal.close();
                    return;
                }
                if (Core.Map.opened)
                {
                    Core.Map.close();
                    return;
                }
                // ------ PADLOCK -----
                if ((Core.UI.padlock != null) && Core.UI.padlock.activeInHierarchy)
                {
                    // The Padlock component is taken from the object the player is interacting
                    // with, not from the padlock UI object. Escape returns here even if no Padlock
                    // is found.
                    Padlock padlock = Core.Player.itemInteractingWith.GetComponent<Padlock>();
                    if (padlock)
                    {
                        padlock.deactivate();
                    }
                    return;
                }
                // While the skills menu is open, Escape is ignored entirely.
                if (Core.UI.skillsMenu.gameObject.activeInHierarchy)
                {
                    return;
                }
                // Final fallback: it leaves the inventory if it is open, closes the leveling menu
                // if that is shown, and otherwise toggles the pause menu.
                if (Core.Inventory.open && !Core.Player.inLevelingMenu)
                {
                    Core.Player.getIntoInventory();
                }
                else if (Core.Player.inLevelingMenu)
                {
                    Core.UI.LevelingMenu.hide(true);
                }
                else
                {
                    Core.showHidePauseMenu();
                }
            }
        }
        // With inputs forbidden, the Escape press skips the current movie instead.
        if (Core.forbidInputs)
        {
            Core.Controller.skipCurrentMovie();
        }
    }

    /// <summary>
    /// Runs every frame. Escape is read first so that it can still skip movies while forbidInputs
    /// is set, and then forbidInputs and the main menu stop all other input processing.
    /// </summary>
    private void LateUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            this.onPressEsc();
        }
        if (Core.forbidInputs)
        {
            return;
        }
        if (Core.mainMenu)
        {
            return;
        }
        // This check runs before a new press can update clickedTime, so it measures the previous
        // click. With a press at t=10.0, the flag is cleared on the first frame after t=10.3.
        if (this.didInstantAction && ((Time.realtimeSinceStartup - this.clickedTime) > (this.longClickTime + 0.1f)))
        {
            this.didInstantAction = false;
        }
        if (cInput.GetKeyDown("PrimaryAction"))
        {
            this.clickedTime = Time.realtimeSinceStartup;
            this.clicked = true;
            this.lmbDown = true;
            if (this.onInstantClick != null)
            {
                this.onInstantClick();
            }
        }
        if (Input.GetKeyDown(KeyCode.O))
        {
            cGUI.ToggleGUI();
        }
        // Fires once a held press passes longClickTime. A press at t=10.0 that is still held on a
        // frame at t=10.21 gives 0.21 > 0.2, so onLongClick runs and clicked becomes false.
        if (this.clicked && ((Time.realtimeSinceStartup - this.clickedTime) > this.longClickTime))
        {
            this.clicked = false;
            this.onLongClick();
        }
        // On release, clicked is cleared. A release before longClickTime has passed therefore
        // never produces a long click.
        if (cInput.GetKeyUp("PrimaryAction"))
        {
            this.lmbDown = false;
            this.clicked = false;
            // A short click fires only if no instant action claimed this click. The flag is
            // cleared either way, so the next quick click fires normally.
            if ((Time.realtimeSinceStartup - this.clickedTime) < this.longClickTime)
            {
                if (!this.didInstantAction)
                {
                    this.onShortClick();
                }
                this.didInstantAction = false;
            }
            // Releasing the button inside the item menu runs the action of the highlighted icon.
            // The icon type strings are tested one after another rather than as an else-if chain.
            if (Core.Player.inItemMenu)
            {
                if (Core.ItemMenu.selectedIcon != null)
                {
                    // The Locked and UIInvSlot components may be missing. selectedItem stays null
                    // for world objects and is only set when the selection is an inventory slot.
                    Locked locked = Core.ItemMenu.selectedObject.GetComponent<Locked>();
                    UIInvSlot slot = Core.ItemMenu.selectedObject.GetComponent<UIInvSlot>();
                    InvItemClass selectedItem = null;
                    if (slot != null)
                    {
                        selectedItem = slot.slot.invItem;
                    }
                    // Door: an object with no Locked component, or with locked false, sends an
                    // onActivate trigger and then toggles the door. A locked door instead tries to
                    // open and sends onTryToOpenLocked.
                    if (Core.ItemMenu.selectedIcon.type == "Door")
                    {
                        Door doorScript = Door.getDoorScript(Core.Player.selectedObject);
                        if ((locked == null) || !locked.locked)
                        {
                            if (doorScript != null)
                            {
                                Core.sendTriggerInfo(Core.Player.selectedObject.gameObject, EventTrigger.Type.onActivate, false);
                                Core.Player.openCloseDoor(doorScript);
                            }
                        }
                        else
                        {
                            Core.Player.tryToOpenLockedObject();
                            Core.sendTriggerInfo(Core.Player.selectedObject.gameObject, EventTrigger.Type.onTryToOpenLocked, false);
                        }
                    }
                    // Hammer: with no inventory item selected it opens the construction menu for
                    // the selected world object. With an item selected it repairs that item if the
                    // item is repairable.
                    if (Core.ItemMenu.selectedIcon.type == "Hammer")
                    {
                        if (InvItemClass.isNull(selectedItem))
                        {
                            Core.ConstructionMenu.initialize(Core.Player.selectedObject);
                        }
                        else
                        {
                            if (selectedItem.baseClass.repairable)
                            {
                                InvItemClass repairKit = Core.Inventory.getRepairKitInPlayer();
                                if (repairKit != null)
                                {
                                    // A repair happens only below maxDurability and uses up
                                    // exactly one repair kit. An item already at full durability
                                    // keeps the kit and shows a message instead.
                                    if (selectedItem.durability < selectedItem.baseClass.maxDurability)
                                    {
                                        selectedItem.repair();
                                        repairKit.removeAmount(1);
                                    }
                                    else
                                    {
                                        Core.Player.displayMessage(Language.Get("Playermsg_itemAtFullDurability", "UI"));
                                    }
                                }
                                else
                                {
                                    Core.Player.displayMessage(Language.Get("Playermsg_noRepairKit", "UI"));
                                }
                            }
                        }
                    }
                    if (Core.ItemMenu.selectedIcon.type == "Talk")
                    {
                        if (!InvItemClass.isNull(selectedItem))
                        {
                            selectedItem.use();
                        }
                    }
                    if (Core.ItemMenu.selectedIcon.type == "Healing")
                    {
                        if (!InvItemClass.isNull(selectedItem))
                        {
                            selectedItem.use();
                        }
                    }
                    if (Core.ItemMenu.selectedIcon.type == "Light")
                    {
                        Core.sendTriggerInfo(Core.Player.selectedObject.gameObject, EventTrigger.Type.onActivate, false);
                        Core.ItemMenu.selectedObject.GetComponent<Item>().switchMe();
                    }
                    if (Core.ItemMenu.selectedIcon.type == "Container")
                    {
                        if (!Helpers.isLocked(locked))
                        {
                            Core.sendTriggerInfo(Core.Player.selectedObject.gameObject, EventTrigger.Type.onActivate, false);
                            Core.ItemMenu.selectedObject.GetComponent<Item>().openInventory();
                        }
                        else
                        {
                            Core.Player.tryToOpenLockedObject();
                            Core.sendTriggerInfo(Core.Player.selectedObject.gameObject, EventTrigger.Type.onTryToOpenLocked, false);
                        }
                    }
                    // Eye: for an examinable inventory item it shows the journal note whose key is
                    // the item's type. For a world object it calls the Examinable component on
                    // that object.
                    if (Core.ItemMenu.selectedIcon.type == "Eye")
                    {
                        if (!InvItemClass.isNull(selectedItem))
                        {
                            if (selectedItem.baseClass.examinable)
                            {
                                JournalNote.Note note = Core.journalDB.getNote(selectedItem.type);
                                Core.UI.journal.showNote(note);
                            }
                        }
                        else
                        {
                            Core.ItemMenu.selectedObject.GetComponent<Examinable>().examine();
                        }
                    }
                    if ((Core.ItemMenu.selectedIcon.type == "Key") || (Core.ItemMenu.selectedIcon.type == "Lockpick"))
                    {
                        if (locked != null)
                        {
                            Core.sendTriggerInfo(Core.Player.selectedObject.gameObject, EventTrigger.Type.onActivate, false);
                            // Key and Lockpick share this branch. A non-empty keyType means a key
                            // attempt, and an empty one means a lockpick attempt, whichever of the
                            // two icons was clicked.
                            if (locked.keyType != string.Empty)
                            {
                                locked.tryToOpenWithKey();
                            }
                            else
                            {
                                locked.tryToLockpick();
                            }
                        }
                    }
                    // A custom icon (ItemMenu offers a CustomCursorAction's) carries out its action.
                    CustomCursorAction customAction = Core.ItemMenu.selectedObject.GetComponent<CustomCursorAction>();
                    // This runs in addition to any built-in branch above whose type string equals
                    // cursorType.
                    if (customAction != null && Core.ItemMenu.selectedIcon.type == customAction.cursorType)
                    {
                        customAction.activate();
                    }

                    if (Core.ItemMenu.selectedIcon.type == "Hand")
                    {
                        if (!InvItemClass.isNull(selectedItem))
                        {
                            // Hand on an unknown recipe learns it and then removes the whole
                            // stack, because the removed amount equals the current amount. For a
                            // non-recipe item it first picks up any attached journal note and then
                            // uses the item if it is useable.
                            if (selectedItem.isRecipe)
                            {
                                if (!Core.Player.hasRecipe(selectedItem.type))
                                {
                                    selectedItem.learnRecipe();
                                    selectedItem.removeAmount(selectedItem.amount);
                                }
                                else
                                {
                                    Core.Player.displayMessage(Language.Get("Playermsg_alreadyKnowRecipe", "UI"));
                                }
                            }
                            else
                            {
                                JournalNoteReference noteReference = selectedItem.baseClass.GetComponent<JournalNoteReference>();
                                if (noteReference != null)
                                {
                                    noteReference.pickup(true, false);
                                }
                                if (selectedItem.baseClass.useable)
                                {
                                    selectedItem.use();
                                }
                            }
                        }
                        Item item = Core.ItemMenu.selectedObject.GetComponent<Item>();
                        if (item != null)
                        {
                            Core.sendTriggerInfo(Core.Player.selectedObject.gameObject, EventTrigger.Type.onActivate, false);
                            // A world Item that starts being dragged switches the cursor text to
                            // "stop dragging" and closes the menu. The return skips the deselect
                            // below and every later input check this frame, including map,
                            // journal, skills, debug keys and hotbar.
                            if (item.draggable)
                            {
                                item.dragMe();
                                if (item.beingDragged)
                                {
                                    Core.Player.cursor.doAction("Open", "Hand");
                                    Core.Player.cursor.actionText.text = Language.Get("StopDragging", "UI");
                                    Core.ItemMenu.close();
                                    return;
                                }
                            }
                        }
                    }
                }
                // Reached on every release inside the item menu, even with no selected icon: it
                // closes the menu, clears the selection and refreshes the current inventory slot
                // UI.
                Core.ItemMenu.close();
                Core.Player.deselectObject(false);
                Core.inventoryController.refreshCurrentUISlot();
            }
        }
        // Map and journal keys are ignored during dialogue or while the help screen is showing.
        // Each key closes the other panel and hides any open note before it toggles its own panel.
        if (!Core.Player.inDialogue && !Core.UI.helpScreen.activeInHierarchy)
        {
            if (cInput.GetKeyDown("Map"))
            {
                Core.UI.journal.close();
                Core.UI.journal.hideNote();
                // While dreaming, the player gets a message and the return ends this frame's
                // processing, so the hotbar keys below are skipped as well.
                if (Core.dreams.dreaming)
                {
                    Core.Player.displayMessage(Language.Get("Playermsg_cantDoThat", "UI"));
                    return;
                }
                // The map toggles only after world generation has finished, or when there is no
                // world generator at all.
                if ((Core.WorldGenerator != null && Core.WorldGenerator.finished) || Core.WorldGenerator == null)
                {
                    Core.Map.openClose();
                }
            }
            if (cInput.GetKeyDown("Journal"))
            {
                Core.Map.close();
                Core.UI.journal.hideNote();
                if (Core.dreams.dreaming)
                {
                    Core.Player.displayMessage(Language.Get("Playermsg_cantDoThat", "UI"));
                    return;
                }
                if ((Core.WorldGenerator != null && Core.WorldGenerator.finished && !Core.dreams.dreaming) || Core.WorldGenerator == null)
                {
                    Core.UI.journal.openClose();
                }
            }
        }
        // Skill1 activates the third eye only when the player is not in any menu.
        if (cInput.GetKeyDown("Skill1") && !Core.Player.inMenu())
        {
            Core.Player.skills.activateThirdEye();
        }

        // The following raw keys work only when debug keys are enabled, and they do not go through
        // cInput bindings.
        if (Core.debugKeys)
        {
            if (Input.GetKeyDown(KeyCode.BackQuote))
            {
                if (Core.saveManager.showSaveUI)
                {
                    Core.saveManager.showSaveUI = false;
                }
                else
                {
                    Core.saveManager.showSaveUI = true;
                }
            }
            // F4 forces a dream ending by setting dreaming and the outcome "default" before
            // calling initiateEndDreaming.
            if (Input.GetKeyDown(KeyCode.F4))
            {
                Core.dreams.dreaming = true;
                Core.dreams.outcome = "default";
                Core.dreams.initiateEndDreaming();
            }

            // F3 deals maxHealth + 1 damage, which is more than full health.
            if (Input.GetKeyDown(KeyCode.F3))
            {
                Core.Player.getHit(Core.Player.maxHealth + 1f, Vector2.zero, false);
            }
            // F5 toggles fast mode, with 30 as the threshold. A runSpeed of 15 becomes 40 with no
            // stamina drain and no death. Pressing again at 40 sets 15, whatever the speed was
            // before.
            if (Input.GetKeyDown(KeyCode.F5))
            {
                if (Core.Player.runSpeed < 30)
                {
                    Core.Player.runSpeed = 40;
                    Core.noStaminaDrain = true;
                    Core.canDie = false;
                }
                else
                {
                    Core.Player.runSpeed = 15;
                    Core.noStaminaDrain = false;
                    Core.canDie = true;
                }
            }


            //--- PAUSE & EDITOR -----
            if (Input.GetKeyDown(KeyCode.P))
            {
                // Shift+P calls Core.pauseEditor, and P on its own calls Core.pauseSwitch.
                if (Input.GetKey(KeyCode.LeftShift))
                    Core.pauseEditor();
                else
                    Core.pauseSwitch();
            }
            if (Input.GetKeyDown(KeyCode.PageDown))
            {
                Core.UI.hideVisibleUI();
            }
        }

        handleHotbar();
    }

    /// <summary>
    /// Maps Hotbar1–Hotbar9 to zero-based slot indices 0–8. Every key pressed in the same frame
    /// gets its own selectSlot call, in ascending order.
    /// </summary>
    private void handleHotbar()
    {
        if (cInput.GetKeyDown("Hotbar1"))
        {
            Core.Hotbar.selectSlot(0, false, false);
        }
        if (cInput.GetKeyDown("Hotbar2"))
        {
            Core.Hotbar.selectSlot(1, false, false);
        }
        if (cInput.GetKeyDown("Hotbar3"))
        {
            Core.Hotbar.selectSlot(2, false, false);
        }
        if (cInput.GetKeyDown("Hotbar4"))
        {
            Core.Hotbar.selectSlot(3, false, false);
        }
        if (cInput.GetKeyDown("Hotbar5"))
        {
            Core.Hotbar.selectSlot(4, false, false);
        }
        if (cInput.GetKeyDown("Hotbar6"))
        {
            Core.Hotbar.selectSlot(5, false, false);
        }
        if (cInput.GetKeyDown("Hotbar7"))
        {
            Core.Hotbar.selectSlot(6, false, false);
        }
        if (cInput.GetKeyDown("Hotbar8"))
        {
            Core.Hotbar.selectSlot(7, false, false);
        }
        if (cInput.GetKeyDown("Hotbar9"))
        {
            Core.Hotbar.selectSlot(8, false, false);
        }
    }
}
