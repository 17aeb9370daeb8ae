/*
 * Holds a recipe's output count and its ingredient requirements, and checks them against the
 * player's inventory. Call refresh before requirementsMet, because requirementsMet only reads each
 * requirement's stored met flag. A requirement can ask for a count of an item type, for one item
 * of that type with enough durability, or for both. When both are set, the durability check runs
 * last and decides the flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CraftingRecipe : MonoBehaviour {

    public int produceAmount;
    public List<CraftingRequirement> requirements;
    
	void Start () {
	
	}

    public void refresh() {

        for (int i = 0; i < requirements.Count; i++) {
            requirements[i].refresh();
        }
    }

    /// <summary>
    /// An empty requirement list counts as met.
    /// </summary>
    public bool requirementsMet() {

        for (int i = 0; i < requirements.Count; i++) {
            if (!requirements[i].met) {
                return false;
            }
        }

        return true;
    }
}


[System.Serializable]
public class CraftingRequirement {

    public InvItem item;
    public int amount;
    public float durabilityAmount;
    public bool met;

    /// <summary>
    /// With a null item, or with both amount and durabilityAmount at zero, met keeps whatever value
    /// it had before.
    /// </summary>
    public void refresh() {

        if (item != null) {

            if (amount > 0) {
                if (Core.Inventory.haveItemAmountInPlayer(item.type) >= amount) {
                    met = true;
                }
                else {
                    met = false;
                }
            }
            if (durabilityAmount > 0) {
                List<InvItemClass> allItems = Core.Inventory.getAllItemsInPlayer(item.type);
                InvItemClass highestDurability = null;
                if (allItems.Count == 0) {
                    met = false;
                }

                if (allItems.Count == 1) {
                    highestDurability = allItems[0];
                }

                else {
                    highestDurability = InvItemClass.getInvItemOfHighestDurability(allItems);
                }

                if (highestDurability != null) {
                    // durabilityAmount is a fraction of the maximum: with maxDurability 100 and
                    // durabilityAmount 0.25, the best item needs at least 25 durability.
                    if (highestDurability.durability >= highestDurability.baseClass.maxDurability*durabilityAmount) {
                        met = true;
                    }
                    else {
                        met = false;
                    }
                }
                else {
                    met = false;
                }
            }
        }
    }
}
