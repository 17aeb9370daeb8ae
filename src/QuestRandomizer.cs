/*
 * Runs a daily fetch quest. On player entry it picks an amount and item type and announces them.
 * checkContents marks the quest complete once the inventory holds enough. Each new day clears the
 * inventory, adds the reward if the quest was completed, and re-arms the activator.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestRandomizer : MonoBehaviour {
    public List<InvItem> allowedInvItemRequirements;
    public int itemAmount;
    public string itemType;
    public GameObject activator;
    public bool questComplete;

    public Inventory inventory;

    void Start() {
        Core.Controller.onNewDay += onNewDay;
    }

    void onPlayerEnter() {
        randomizeQuest();

        Core.displayMessage("Bring me {0} of {1} till the end of the day.".Replace("{0}", itemAmount.ToString()).Replace("{1}", itemType), transform);
    }

    void onNewDay() {
        // The inventory is cleared before the reward is added, so only the reward items remain.
        inventory.clear();
        if (questComplete == true) {
            inventory.getNextFreeSlot().createItem("weapon_rifle_01_boltAction", 1);
            inventory.getNextFreeSlot().createItem("ammo_single_mediumCal", 5);
            questComplete = false;
        }
        activator.GetComponent<GameEvents>().fired = false;
    }

    void randomizeQuest() {
        // The integer Random.Range excludes its maximum, so the amount is 2 or 3.
        itemAmount = Random.Range(2, 4);
        itemType = allowedInvItemRequirements[Random.Range(0, allowedInvItemRequirements.Count)].type;
    }

    /// <summary>
    /// Completion latches until the reward is handed out; until then, later checks do nothing.
    /// </summary>
    public void checkContents() {
        if (questComplete == false && inventory != null) {
            if (inventory.haveItemAmount(itemType) >= itemAmount) {
                questComplete = true;
            }
            if (questComplete == true) {
                Core.displayMessage("Good. Good. Return tomorrow to claim your reward.", transform);
            }
        }
    }
}
